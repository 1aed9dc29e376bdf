/*
 * Extracts entries from a zip archive into a required target folder through SharpZipLib's FastZip,
 * overwriting existing files. The archive comes from the zipFile attribute or, failing that, the
 * $DefaultExtractZipFile script arg. The filter and from values go to FastZip unresolved and may
 * be null. FastZip's events are hooked so that each file, folder and failure is reported as a
 * script event, and an existing target named by ProcessTarget has its read-only bit cleared. The
 * estimate asks FastZip to count the matching entries.
 */
namespace MelbeMex.XmlCommandScripter 
{
	using System;
	using System.IO;
	using ICSharpCode.SharpZipLib.Zip;
	using ICSharpCode.SharpZipLib.Core;

	public class ExtractCommand : XmlScriptableCommand
	{
		public ExtractCommand() : base(true)
		{
		}

		protected override void processExecute()
		{
			string zipfile = ZipFile;
			string from = From;
			string to = To;
			string fileMask = FileFilter;
			FastZipEvents events = new FastZipEvents();
			events.DirectoryFailure += new DirectoryFailureDelegate(DirectoryFailure);
			events.FileFailure += new FileFailureDelegate(FileFailure);
			events.ProcessDirectory += new ProcessDirectoryDelegate(ProcessDirectory);
			events.ProcessFile += new ProcessFileDelegate(ProcessFile);
			events.ProcessTarget += new ProcessFileDelegate(ProcessTarget);
			FastZip fz = new FastZip(events);
			fz.ExtractZip(zipfile, to, FastZip.Overwrite.Always, null, fileMask, from);		
		}
		private string FileFilter
		{
			get
			{
				return getAttribute("filter", null);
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
				// Unlike to and zipFile, this value is passed on without path resolution.
				return getAttribute("from", null);
			}
		}

		private string ZipFile
		{
			get
			{
				string zip = getAttribute("zipFile", null);
				if (zip == null)
				{
					// This fallback is used only when the attribute is absent; if the arg is null
					// as well, the parameter exception follows.
					zip = getArg("$DefaultExtractZipFile");
				}

				if (zip == null) throw new XmlScriptableCommandParameterException("zipFile");
				return resolvePath(zip);
			}
		}


		protected override int processEstimateItemsToDo()
		{
			string zipfile = ZipFile;
			string from = From;
			string fileMask = FileFilter;
			FastZip fz = new FastZip();
			return fz.CountItems(zipfile, fileMask, from);
		}

		private void ProcessFile(object sender, ScanEventArgs e)
		{
			raiseScriptEvent("Extracting File '{0}'", e.Name);
		}

		private void ProcessTarget(Object sender, ScanEventArgs e)
		{
			// Only a file that already exists is touched.
			if (File.Exists(e.Name))
				FileHelper.MakeReadWrite(e.Name);
		}
		private void ProcessDirectory(object sender, DirectoryEventArgs e)
		{
			raiseScriptEvent("Extracting Directory '{0}'", e.Name);
		}

		private void FileFailure(object sender, ScanFailureEventArgs e)
		{
			raiseScriptEvent("Failed to Extract File '{0}'", e.Name);
		}

		private void DirectoryFailure(object sender, ScanFailureEventArgs e)
		{
			raiseScriptEvent("Failed to Extract Directory '{0}'", e.Name);
		}

	}
}
