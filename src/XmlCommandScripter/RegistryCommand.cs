namespace MelbeMex.XmlCommandScripter 
{

	using System;
	using System.Xml;
	using OpenNETCF.Win32;

	/// <summary>
	/// Applies remove and add children to the registry, and reads values into the script's Args
	/// with read children. Other child names are skipped.
	/// </summary>
	public class RegistryCommand : XmlScriptableCommand
	{
		public RegistryCommand() : base(false)
		{
		}

		protected override void processExecute()
		{
			foreach(XmlNode node in _node.ChildNodes)
			{

				RegistryTask task = null;
				switch(node.Name)
				{
					case "remove":
						task = new RemoveKeyTask();
						break;
					case "add":
						task = new AddKeyTask();
						break;
					case "read":
						task = new ReadKeyTask();
						break;
				}
				if (task != null)
				{
					string key = null;
					XmlAttribute att = node.Attributes["key"];
					if (att != null)
						key = att.Value;

					// A missing key aborts the whole command, unlike task errors, which are
					// swallowed below unless failOnError is set.
					if (key == null)
						throw new XmlScriptableCommandParameterException("key");

					// Without failOnError, an error in a single task is discarded so that the
					// following tasks still run.
					try
					{
						task.Initialise(key);
						task.Execute(this, node);
					}
					catch(Exception)
					{
						if (getAttribute("failOnError", false))
							throw;
					}
				}
			}
		}


		private abstract class RegistryTask
		{
			protected string _fullKey;
			protected RegistryKey _root;
			protected string _sub;

			public RegistryTask() { }

			/// <summary>
			/// The text before the first backslash picks the hive. A key that does not start with
			/// a hive name is a subkey of HKEY_LOCAL_MACHINE. A hive name alone leaves _sub null.
			/// </summary>
			public virtual void Initialise(string key)
			{
				_fullKey = key;

				// For example, "HKEY_CURRENT_USER\Software\X" gives hive CurrentUser and subkey
				// "Software\X". "Software\X" gives HKEY_LOCAL_MACHINE with subkey "Software\X".
				string rootName = key;
				int nameEnd = key.IndexOf("\\");
				if (nameEnd != -1)
				{
					rootName = key.Substring(0, nameEnd);
					_sub = key.Substring(nameEnd+1);
				}

				_root = Registry.LocalMachine;
				switch(rootName.ToUpper())
				{
					case "HKEY_LOCAL_MACHINE":
						_root = Registry.LocalMachine;
						break;
					case "HKEY_CURRENT_USER":
						_root = Registry.CurrentUser;
						break;

					case "HKEY_USERS":
						_root = Registry.Users;
						break;
					case "HKEY_CLASSES_ROOT":
						_root = Registry.ClassesRoot;
						break;
					default:
						_sub = key;
						break;
				}
			}


			public abstract void Execute(RegistryCommand command, XmlNode node);
		}

		private class RemoveKeyTask : RegistryTask
		{
			public RemoveKeyTask() {}

			public override void Execute(RegistryCommand command, XmlNode node)
			{
				command.raiseScriptEvent("Deleting SubKey '{0}'", _fullKey);
				if (!command.Trial)
					_root.DeleteSubKeyTree(_sub);
			}
		}

		private class AddKeyTask : RegistryTask
		{
			public AddKeyTask() {}

			public override void Execute(RegistryCommand command, XmlNode node)
			{
				// Opens the key or creates it, but not in trial mode, where the values are only
				// reported. Outside trial mode, a null result skips all values.
				RegistryKey key = command.Trial ? null : _root.CreateSubKey(_sub, false);
				if (key == null && !command.Trial)
					return;

				foreach(XmlNode valueNode in node.ChildNodes)
				{
					if ((valueNode.NodeType == XmlNodeType.Element && valueNode.Name == "set"))
						setValueNode(command, valueNode, key);
				}
				if (key != null)
					key.Close();
			}


			private void setValueNode(RegistryCommand command, XmlNode valueNode, RegistryKey key)
			{
				// The kind name is matched ignoring case and defaults to String. The name defaults
				// to "", which is the key's default value.
				RegistryValueKind kind = (RegistryValueKind)MelbeMex.Core.EnumHelper.Parse(typeof(RegistryValueKind), MelbeMex.Core.XmlHelper.GetAttribute(valueNode, "kind", RegistryValueKind.String.ToString()), true);
				string name = MelbeMex.Core.XmlHelper.GetAttribute(valueNode, "name", "");

				object o = null;
				switch(kind)
				{
					case RegistryValueKind.Binary:
						o = ConvertToBinary(valueNode.InnerText);
						break;
					case RegistryValueKind.DWord:
						o = ConvertToDWORD(valueNode.InnerText);
						break;
					case RegistryValueKind.MultiString:
						o = ConvertToMultiString(valueNode);
						break;
					case RegistryValueKind.ExpandString:
					default:
						o = valueNode.InnerText;
						break;
				}

				command.raiseScriptEvent("Adding SubKey '{0}' Value '{1}'", _fullKey, name);

				if (!command.Trial)
					key.SetValue(name, o, kind);
			
			}

			private object ConvertToMultiString(XmlNode node)
			{
				System.Collections.ArrayList al = new System.Collections.ArrayList();
				foreach(XmlNode e in node.ChildNodes)
				{
					if ((e.NodeType == XmlNodeType.Element && e.Name == "value"))
					{
						al.Add(e.InnerText);
					}
				}
				return (string[])al.ToArray(typeof(string));

			}

			/// <summary>
			/// The text is read as hex without a prefix. For example, "1F" gives 31.
			/// </summary>
			private object ConvertToDWORD(string text)
			{
				return int.Parse(text, System.Globalization.NumberStyles.HexNumber, null);
			}

			/// <summary>
			/// Comma-separated hex bytes. For example, "0A,FF" gives {10, 255}. Empty text fails to
			/// parse.
			/// </summary>
			private object ConvertToBinary(string text)
			{
				string[] s = text.Split(',');
				byte[] b = new byte[s.Length];
				for(int i=0; i<b.Length; i++)
					b[i] = byte.Parse(s[i], System.Globalization.NumberStyles.HexNumber, null);
				return b;
			}
		}


		/// <summary>
		/// Reads the value named by each set child into the script's Args under that name, with
		/// the child's text, taken by its kind, when there is no such value. Nothing is created
		/// or written.
		/// </summary>
		private class ReadKeyTask : RegistryTask
		{
			public ReadKeyTask() {}

			public override void Execute(RegistryCommand command, XmlNode node)
			{
				RegistryKey key = _root.OpenSubKey(_sub);
				if (key == null)
					return;

				foreach(XmlNode valueNode in node.ChildNodes)
				{
					if ((valueNode.NodeType == XmlNodeType.Element && valueNode.Name == "set"))
						setValueNode(command, valueNode, key);
				}
				key.Close();
			}


			private void setValueNode(RegistryCommand command, XmlNode valueNode, RegistryKey key)
			{
				RegistryValueKind kind = (RegistryValueKind)MelbeMex.Core.EnumHelper.Parse(typeof(RegistryValueKind), MelbeMex.Core.XmlHelper.GetAttribute(valueNode, "kind", RegistryValueKind.String.ToString()), true);
				string name = MelbeMex.Core.XmlHelper.GetAttribute(valueNode, "name", "");

				object o = null;
				switch(kind)
				{
					case RegistryValueKind.Binary:
						o = ConvertToBinary(valueNode.InnerText);
						break;
					case RegistryValueKind.DWord:
						o = ConvertToDWORD(valueNode.InnerText);
						break;
					case RegistryValueKind.MultiString:
						o = ConvertToMultiString(valueNode);
						break;
					case RegistryValueKind.ExpandString:
					default:
						o = valueNode.InnerText;
						break;
				}

				command.raiseScriptEvent("Reading SubKey '{0}' Value '{1}'", _fullKey, name);

				command._script.Args[name] = key.GetValue(name, o);
			
			}

			private object ConvertToMultiString(XmlNode node)
			{
				System.Collections.ArrayList al = new System.Collections.ArrayList();
				foreach(XmlNode e in node.ChildNodes)
				{
					if ((e.NodeType == XmlNodeType.Element && e.Name == "value"))
					{
						al.Add(e.InnerText);
					}
				}
				return (string[])al.ToArray(typeof(string));

			}

			private object ConvertToDWORD(string text)
			{
				return int.Parse(text, System.Globalization.NumberStyles.HexNumber, null);
			}

			private object ConvertToBinary(string text)
			{
				string[] s = text.Split(',');
				byte[] b = new byte[s.Length];
				for(int i=0; i<b.Length; i++)
					b[i] = byte.Parse(s[i], System.Globalization.NumberStyles.HexNumber, null);
				return b;
			}
		}
	}
}
