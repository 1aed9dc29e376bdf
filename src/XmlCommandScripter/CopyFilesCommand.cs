/*
 * Copies files that match a filter from a source folder to a required target folder. Each copy
 * keeps its path relative to the source, and an existing target is replaced. Subfolders are
 * included unless deep is false, and missing target folders are created. Copies are made writable
 * unless makeReadWrite is false. The estimate counts the source files. With no from attribute, the
 * source is whatever the script resolves an empty path to.
 */
namespace MelbeMex.XmlCommandScripter {
	using System;
	using System.IO;

	public class CopyFilesCommand : XmlScriptableCommand
	{
		public CopyFilesCommand() : base(true)
		{
		}

		protected override void processExecute()
		{
			string from = From;
			string to = To;
			string fileFilter = FileFilter;
			bool deep = Deep;

			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			fileOp.Perform(from, fileFilter, deep, to, new RecursiveFileOperation.FileEvent(CopyFile));
		}

		protected override int processEstimateItemsToDo()
		{
			string from = From;
			string fileFilter = FileFilter;
			bool deep = Deep;

			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			return fileOp.Perform(from, fileFilter, deep, null);
		}

		private bool Deep 
		{ 
			get 
			{
				return getAttribute("deep", true);
			}
		}

		private string FileFilter
		{
			get
			{
				return getAttribute("filter", "*.*");
			}
		}

		private string To
		{
			get
			{
				string to = getAttribute("to", null);
				if (to == null) throw new XmlScriptableCommandParameterException("to");
				return resolvePath(to);
			}
		}

		private string From
		{
			get
			{
				string from = getAttribute("from", null);
				if (from == null) from = String.Empty;
				return resolvePath(from);
			}
		}

		private bool MakeReadWrite { get { return getAttribute("makeReadWrite", true); } }
		
		private void CopyFile(string path, object context)
		{
			string destPath = Path.GetFileName(path);
			string from = From;
			// The relative part starts one character past from, which skips the separator. For
			// example, from C:\a and path C:\a\b\x.txt give To\b\x.txt. A path outside from keeps
			// only its bare file name.
			if (path.StartsWith(from))
				destPath = Path.Combine(To, path.Substring(from.Length+1));
			raiseScriptEvent("Copying File '{0}' to '{1}'", path, destPath);

			if (!Trial)
			{
				string dir = Path.GetDirectoryName(destPath);
				if (!Directory.Exists(dir))
					Directory.CreateDirectory(dir);
				// Delete readonly files
				if (File.Exists(destPath))
				{
					// File.Delete refuses a read-only file, and File.Copy without overwrite fails
					// on an existing one, so the target is cleared and removed first.
					FileHelper.MakeReadWrite(destPath);
					File.Delete(destPath);
				}
				File.Copy(path, destPath);
				if (MakeReadWrite)
					FileHelper.MakeReadWrite(destPath);
			}
		}
	}
}
