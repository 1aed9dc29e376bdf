/*
 * Visits the files that match a filter in a folder and then, when deep, in each subfolder
 * depth-first. Each file path goes with a caller-supplied context to an optional callback, and the
 * method returns how many files matched. A null callback turns the walk into a count.
 */
namespace MelbeMex.XmlCommandScripter
{
	using System.IO;

	public class RecursiveFileOperation
	{
		public RecursiveFileOperation()
		{
		}

		public int Perform(string path, string fileFilter, bool deep, FileEvent fileEvent)
		{
			return Perform(path, fileFilter, deep, null, fileEvent);
		}
		public int Perform(string path, string fileFilter, bool deep, object context, FileEvent fileEvent)
		{
			int c = 0;
			string[] files = Directory.GetFiles(path, fileFilter);
			foreach(string f in files)
			{
				if (fileEvent != null)
					fileEvent(f, context);
				c++;
			}

			if (deep)
			{
				string[] dirs = Directory.GetDirectories(path);
				foreach(string dir in dirs)
					c += Perform(dir, fileFilter, deep, context, fileEvent);
			}

			return c;
		}

		public delegate void FileEvent(string path, object context);
	}
}
