/*
 * Sets or clears the read-only, archive and hidden attributes on each file that matches a filter
 * (default *.*) under a required path, going into subfolders unless deep is false. Each of the
 * readOnly, archive and hidden attributes that is present picks its bit: true puts the bit in
 * OrFlags, false puts it in AndFlags, and an absent one leaves the bit alone. The estimate walks
 * the same files without a callback, and in trial mode each file only raises its event.
 */
namespace MelbeMex.XmlCommandScripter 
{
	using System.IO;

	public class AttribFilesCommand : XmlScriptableCommand
	{
		public AttribFilesCommand() : base(true)
		{
		}

		protected override void processExecute()
		{
			string path = Path;
			string fileFilter = FileFilter;
			bool deep = Deep;

			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			fileOp.Perform(path, fileFilter, deep, 
						new RecursiveFileOperation.FileEvent(AttribFile));
		}

		protected override int processEstimateItemsToDo()
		{
			string path = Path;
			string fileFilter = FileFilter;
			bool deep = Deep;

			RecursiveFileOperation fileOp = new RecursiveFileOperation();
			// A null callback makes Perform only count the matching files.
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
				if (path == null) throw new XmlScriptableCommandParameterException("path");
				return resolvePath(path);
			}
		}

		/// <summary>
		/// Bits to clear. Reading with a null default only tests whether the attribute is present;
		/// the bool read then decides. For example, readOnly="false" hidden="true" gives 1
		/// (read-only).
		/// </summary>
		public uint AndFlags
		{
			get
			{
				uint flags = 0;
				if (getAttribute("readOnly", null) != null)
				{
					if (!getAttribute("readOnly", true))
						flags |= FileHelper.FILE_ATTRIBUTE_READONLY;
				}
				if (getAttribute("archive", null) != null)
				{
					if (!getAttribute("archive", true))
						flags |= FileHelper.FILE_ATTRIBUTE_ARCHIVE;
				}
				if (getAttribute("hidden", null) != null)
				{
					if (!getAttribute("hidden", true))
						flags |= FileHelper.FILE_ATTRIBUTE_HIDDEN;
				}
				return flags;
			}
		}


		/// <summary>
		/// Bits to set, chosen the same way as AndFlags. For example, readOnly="false"
		/// hidden="true" gives 2 (hidden).
		/// </summary>
		public uint OrFlags
		{
			get
			{
				uint flags = 0;
				if (getAttribute("readOnly", null) != null)
				{
					if (getAttribute("readOnly", false))
						flags |= FileHelper.FILE_ATTRIBUTE_READONLY;
				}
				if (getAttribute("archive", null) != null)
				{
					if (getAttribute("archive", false))
						flags |= FileHelper.FILE_ATTRIBUTE_ARCHIVE;
				}
				if (getAttribute("hidden", null) != null)
				{
					if (getAttribute("hidden", false))
						flags |= FileHelper.FILE_ATTRIBUTE_HIDDEN;
				}
				return flags;
			}
		}

		private void AttribFile(string path, object context)
		{
			raiseScriptEvent("Attrib File '{0}'", path);

			if (!Trial)
			{
				uint fileAttributes = FileHelper.GetFileAttributes(path);
				// A bit can be in only one of the two masks, so clearing before setting changes no
				// attribute's result. Both masks are read again from the attributes for every
				// file.
				fileAttributes &= ~AndFlags;
				fileAttributes |= OrFlags;
				FileHelper.SetFileAttributes(path, fileAttributes);
			}
		}
	
	}
}
