// Stand-in for the old ICSharpCode.SharpZipLib FastZip API that ExtractCommand calls: no version
// served today has these members, so this holds just them and hands the zip reading to the
// framework's System.IO.Compression.
namespace ICSharpCode.SharpZipLib.Core
{
	using System;

	/// <summary>
	/// A file or entry being handled, by its name.
	/// </summary>
	public class ScanEventArgs : EventArgs
	{
		public ScanEventArgs(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// A folder being created, by its path.
	/// </summary>
	public class DirectoryEventArgs : ScanEventArgs
	{
		public DirectoryEventArgs(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// A file or folder that could not be written, by its name.
	/// </summary>
	public class ScanFailureEventArgs : ScanEventArgs
	{
		public ScanFailureEventArgs(string name) : base(name)
		{
		}
	}

	public delegate void ProcessFileDelegate(object sender, ScanEventArgs e);
	public delegate void ProcessDirectoryDelegate(object sender, DirectoryEventArgs e);
	public delegate void FileFailureDelegate(object sender, ScanFailureEventArgs e);
	public delegate void DirectoryFailureDelegate(object sender, ScanFailureEventArgs e);
}

namespace ICSharpCode.SharpZipLib.Zip
{
	using System;
	using System.IO;
	using System.IO.Compression;
	using System.Text.RegularExpressions;
	using ICSharpCode.SharpZipLib.Core;

	/// <summary>
	/// The handlers FastZip calls while it extracts.
	/// </summary>
	public class FastZipEvents
	{
		/// <summary>
		/// Called with an entry's name before it is written.
		/// </summary>
		public ProcessFileDelegate ProcessFile;

		/// <summary>
		/// Called with the path on disk that an entry is about to be written to.
		/// </summary>
		public ProcessFileDelegate ProcessTarget;

		/// <summary>
		/// Called for each folder created.
		/// </summary>
		public ProcessDirectoryDelegate ProcessDirectory;

		public FileFailureDelegate FileFailure;
		public DirectoryFailureDelegate DirectoryFailure;
	}

	/// <summary>
	/// Extracts a zip archive, or a folder of it, into a folder on disk.
	/// </summary>
	public class FastZip
	{
		public enum Overwrite
		{
			Always
		}

		private readonly FastZipEvents _events;

		public FastZip() : this(new FastZipEvents())
		{
		}

		public FastZip(FastZipEvents events)
		{
			_events = events;
		}

		/// <summary>
		/// Writes each file entry under "from" (a folder of the archive; null takes the whole
		/// archive) whose file name matches fileFilter (a regular expression; null takes every
		/// file) into targetDirectory, with its path relative to "from". A file already there is
		/// replaced. A failing entry is reported and the rest are still written. The caller passes
		/// no directory filter, so none is applied.
		/// </summary>
		public void ExtractZip(string zipFileName, string targetDirectory, Overwrite overwrite, string directoryFilter, string fileFilter, string from)
		{
			using (ZipArchive archive = ZipFile.OpenRead(zipFileName))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					string relative = RelativePath(entry.FullName, fileFilter, from);
					if (relative == null)
						continue;

					string target = Path.Combine(targetDirectory, relative);
					if (entry.Name.Length == 0)
					{
						CreateDirectory(target);
						continue;
					}
					if (!CreateDirectory(Path.GetDirectoryName(target)))
						continue;

					try
					{
						_events.ProcessTarget?.Invoke(this, new ScanEventArgs(target));
						_events.ProcessFile?.Invoke(this, new ScanEventArgs(entry.FullName));
						entry.ExtractToFile(target, overwrite == Overwrite.Always);
					}
					catch (Exception)
					{
						_events.FileFailure?.Invoke(this, new ScanFailureEventArgs(entry.FullName));
					}
				}
			}
		}

		/// <summary>
		/// How many files ExtractZip writes for the same filter and "from".
		/// </summary>
		public int CountItems(string zipFileName, string fileFilter, string from)
		{
			int count = 0;
			using (ZipArchive archive = ZipFile.OpenRead(zipFileName))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (entry.Name.Length > 0 && RelativePath(entry.FullName, fileFilter, from) != null)
						count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Creates the folder when it is missing, reporting it; false when that fails.
		/// </summary>
		private bool CreateDirectory(string path)
		{
			if (Directory.Exists(path))
				return true;
			try
			{
				Directory.CreateDirectory(path);
				_events.ProcessDirectory?.Invoke(this, new DirectoryEventArgs(path));
				return true;
			}
			catch (Exception)
			{
				_events.DirectoryFailure?.Invoke(this, new ScanFailureEventArgs(path));
				return false;
			}
		}

		/// <summary>
		/// The entry's path below "from", or null when the entry is outside it or the filter leaves
		/// it out.
		/// </summary>
		private static string RelativePath(string entryName, string fileFilter, string from)
		{
			string name = entryName.Replace('\\', '/');
			string prefix = (from ?? "").Replace('\\', '/').Trim('/');
			if (prefix.Length > 0)
				prefix += "/";
			if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || name.Length == prefix.Length)
				return null;

			string relative = name.Substring(prefix.Length);
			string fileName = relative.Substring(relative.LastIndexOf('/') + 1);
			if (fileName.Length > 0 && fileFilter != null && !Regex.IsMatch(fileName, fileFilter, RegexOptions.IgnoreCase))
				return null;
			return relative.Replace('/', Path.DirectorySeparatorChar);
		}
	}
}
