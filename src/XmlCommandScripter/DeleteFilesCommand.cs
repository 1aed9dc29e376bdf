/*
 * Deletes the files that match a filter (default *.*) under a required path, including subfolders
 * unless deep is false. Each file raises an event and, outside trial mode, has read-only cleared
 * so File.Delete does not refuse it. The estimate walks the same files with no callback and
 * returns their count.
 */
namespace MelbeMex.XmlCommandScripter {
	using System.IO;

	public class DeleteFilesCommand : XmlScriptableCommand
	{
		public DeleteFilesCommand() : base(true)
		{
		}

		protected override void processExecute()
		{
			string path = Path;
			string fileFilter = FileFilter;
			bool deep = Deep;

			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			fileOp.Perform(path, fileFilter, deep, new RecursiveFileOperation.FileEvent(DeleteFile));
		}

		protected override int processEstimateItemsToDo()
		{
			string path = Path;
			string fileFilter = FileFilter;
			bool deep = Deep;

			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			return fileOp.Perform(path, fileFilter, deep, null);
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

		private string Path
		{
			get
			{
				string path = getAttribute("path", null);
				// Execute catches this parameter exception and wraps or drops it depending on
				// failOnError.
				if (path == null) throw new XmlScriptableCommandParameterException("path");
				return resolvePath(path);
			}
		}
	
		private void DeleteFile(string path, object context)
		{
			raiseScriptEvent("Deleting File '{0}'", path);

			if (!Trial)
			{
				FileHelper.MakeReadWrite(path);
				File.Delete(path);
			}
		}
	}
}
