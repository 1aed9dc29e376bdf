/*
 * Deletes a folder and everything in it. Read-only is first cleared on every file beneath it so
 * the recursive Directory.Delete is not blocked. In trial mode only the event is raised. The
 * estimate counts every file plus one for the folder itself.
 */
namespace MelbeMex.XmlCommandScripter {
	using System.IO;

	public class DeleteDirectoryCommand : XmlScriptableCommand
	{
		public DeleteDirectoryCommand() : base(true)
		{
		}

		protected override void processExecute()
		{
			string path = Path;
			raiseScriptEvent("Deleting Folder '{0}'", path);
			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			if (!Trial)
			{
				fileOp.Perform(path, "*.*", true,  new RecursiveFileOperation.FileEvent(MakeReadWrite));
				Directory.Delete(path, true);
			}
		}

		protected override int processEstimateItemsToDo()
		{
			string path = Path;
			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			int d = fileOp.Perform(path, "*.*", true, null);
			// For example, a folder holding 3 files gives an estimate of 4.
			return d+1;
		}

		private void MakeReadWrite(string path, object context)
		{
			FileHelper.MakeReadWrite(path);
		}

		private string Path
		{
			get
			{
				string path = getAttribute("path", null);
				if (path == null) throw new XmlScriptableCommandParameterException("path");
				return resolvePath(path);
			}
		}

	}
}
