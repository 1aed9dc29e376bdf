/*
 * Exposes the Win32 file-attribute calls imported from coredll, together with the attribute bit
 * values, and a helper that clears a file's read-only bit. The commands call MakeReadWrite before
 * they delete or overwrite files, and call the raw get/set pair to edit attributes directly.
 */
namespace MelbeMex.XmlCommandScripter
{
	using System.Runtime.InteropServices;

	public class FileHelper
	{
		public const uint FILE_ATTRIBUTE_READONLY  =  1;
		public const uint FILE_ATTRIBUTE_HIDDEN    =  2;
		public const uint FILE_ATTRIBUTE_SYSTEM    =  4;
		public const uint FILE_ATTRIBUTE_DIRECTORY=  16;
		public const uint FILE_ATTRIBUTE_ARCHIVE   =  32;
		public const uint FILE_ATTRIBUTE_DEVICE=  64;
		public const uint FILE_ATTRIBUTE_NORMAL =  128;
		public const uint FILE_ATTRIBUTE_TEMPORARY =  256;
		public const uint FILE_ATTRIBUTE_SPARSE_FILE =  512;
		public const uint FILE_ATTRIBUTE_REPARSE_POINT =  1024;
		public const uint FILE_ATTRIBUTE_COMPRESSED =  2048;
		public const uint FILE_ATTRIBUTE_OFFLINE =  4096;
		public const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED =  8192;
		public const uint FILE_ATTRIBUTE_ENCRYPTED =  16384;

		[DllImport("coredll")]
		public static extern bool SetFileAttributes(
			string lpFileName,	
			uint dwFileAttributes	
			);

		[DllImport("coredll")]
		public static extern uint GetFileAttributes(
			string lpFileName	
			);

		public static void MakeReadWrite(string path)
		{
			uint attribs = GetFileAttributes(path);
			// Writes only when the bit is set, and keeps every other bit. For example, 33
			// (read-only plus archive) becomes 32.
			if ((attribs & FILE_ATTRIBUTE_READONLY) != 0)
				SetFileAttributes(path, attribs & ~FILE_ATTRIBUTE_READONLY);
		
		}
	}
}
