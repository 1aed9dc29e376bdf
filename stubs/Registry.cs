// Stand-in for OpenNETCF.Win32's registry, the Windows CE device's registry, which can't be had
// here: the keys and values are kept in memory, found by their backslash path, names ignoring case.
namespace OpenNETCF.Win32
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The kinds of value, with the Win32 numbers.
	/// </summary>
	public enum RegistryValueKind
	{
		String = 1,
		ExpandString = 2,
		Binary = 3,
		DWord = 4,
		MultiString = 7
	}

	/// <summary>
	/// The root keys.
	/// </summary>
	public static class Registry
	{
		public static readonly RegistryKey LocalMachine = new RegistryKey();
		public static readonly RegistryKey CurrentUser = new RegistryKey();
		public static readonly RegistryKey Users = new RegistryKey();
		public static readonly RegistryKey ClassesRoot = new RegistryKey();
	}

	/// <summary>
	/// A key, with its subkeys and values.
	/// </summary>
	public class RegistryKey
	{
		private readonly Dictionary<string, RegistryKey> _subKeys = new Dictionary<string, RegistryKey>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Opens the subkey, creating it and the keys above it as needed. A volatile key is kept
		/// like any other, since nothing here outlives the process.
		/// </summary>
		public RegistryKey CreateSubKey(string subkey, bool createVolatile)
		{
			return Find(subkey, true);
		}

		/// <summary>
		/// Opens the subkey, or gives null when there is none.
		/// </summary>
		public RegistryKey OpenSubKey(string name)
		{
			return Find(name, false);
		}

		/// <summary>
		/// Nothing is held open by a key kept in memory.
		/// </summary>
		public void Close()
		{
		}

		/// <summary>
		/// Removes the subkey and all under it.
		/// </summary>
		public void DeleteSubKeyTree(string subkey)
		{
			int last = subkey.LastIndexOf('\\');
			RegistryKey parent = last < 0 ? this : Find(subkey.Substring(0, last), false);
			if (parent == null || !parent._subKeys.Remove(subkey.Substring(last + 1)))
				throw new ArgumentException("Cannot delete a subkey tree that does not exist: " + subkey);
		}

		public void SetValue(string name, object value, RegistryValueKind valueKind)
		{
			_values[name] = value;
		}

		/// <summary>
		/// The value stored under the name, or the default when there is none.
		/// </summary>
		public object GetValue(string name, object defaultValue = null)
		{
			object value;
			return _values.TryGetValue(name, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Walks the backslash path down from this key; a missing key is created, or gives null.
		/// </summary>
		private RegistryKey Find(string subkey, bool create)
		{
			RegistryKey key = this;
			foreach (string name in subkey.Split('\\'))
			{
				RegistryKey next;
				if (!key._subKeys.TryGetValue(name, out next))
				{
					if (!create)
						return null;
					key._subKeys[name] = next = new RegistryKey();
				}
				key = next;
			}
			return key;
		}
	}
}
