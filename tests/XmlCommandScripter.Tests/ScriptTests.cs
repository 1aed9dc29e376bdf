namespace MelbeMex.XmlCommandScripter.Tests
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Compression;
	using System.Text;
	using OpenNETCF.Win32;
	using Xunit;

	/// <summary>
	/// Each test runs a small script through XmlCommandScript.Execute, as a calling program does,
	/// in a folder of its own, and checks what the script left on disk or in the registry.
	/// </summary>
	public class ScriptTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh, uniquely named
		/// folder under the system temp path.
		/// </summary>
		private readonly string _dir = Directory.CreateTempSubdirectory("xcs").FullName;

		public void Dispose()
		{
			// Recursive, so whatever a script created or moved under the folder goes with it.
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// A script of the given commands, with the test's folder as its current directory.
		/// </summary>
		private XmlCommandScript Script(string commands)
		{
			// The tag text is wrapped in a single script root and handed over as a UTF-8 stream,
			// not as a file path.
			XmlCommandScript script = new XmlCommandScript(new MemoryStream(Encoding.UTF8.GetBytes("<script>" + commands + "</script>")));
			script.Args["$CurrentDir"] = _dir;
			return script;
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(_dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		private static void MakeReadOnly(string path)
		{
			// Leaves only the read bits, dropping user write, to check that commands can still
			// replace or delete such files.
			File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.GroupRead);
		}

		private static bool IsWritable(string path)
		{
			return (File.GetUnixFileMode(path) & UnixFileMode.UserWrite) != 0;
		}

		private string Read(string name)
		{
			return File.ReadAllText(Path.Combine(_dir, name));
		}

		private bool Exists(string name)
		{
			return File.Exists(Path.Combine(_dir, name));
		}

		[Fact]
		public void SetDirectoryResolvesALaterRelativePath()
		{
			Write("sub/deeper/a.txt", "a");
			// The second setDirectory is relative, so it is expected to resolve against the first:
			// the move happens in sub/deeper.
			Script("<setDirectory path='" + _dir + "/sub'/><setDirectory path='deeper'/><moveFile from='a.txt' to='b.txt'/>").Execute();
			Assert.Equal("a", Read("sub/deeper/b.txt"));
			Assert.False(Exists("sub/deeper/a.txt"));
		}

		[Fact]
		public void SetValueIsExpandedInALaterAttribute()
		{
			Write("old/a.txt", "a");
			Script("<set name='target' value='new'/><moveDirectory from='old' to='%target%'/>").Execute();
			Assert.Equal("a", Read("new/a.txt"));
			Assert.False(Directory.Exists(Path.Combine(_dir, "old")));
		}

		[Fact]
		public void RunWaitsForTheProgramAndFailsOnAMissingOne()
		{
			string program = Write("write.sh", "#!/bin/sh\necho ran > \"$1\"\n");
			File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			// %$CurrentDir% expands to the absolute test folder, so the shell script writes
			// out.txt there; waitForExit must block until it has, or the read below could find
			// nothing.
			Script("<run path='write.sh' args='%$CurrentDir%/out.txt' waitForExit='true'/>").Execute();
			Assert.Equal("ran\n", Read("out.txt"));

			Assert.Throws<XmlCommandScriptException>(() => Script("<run path='missing.sh'/>").Execute());
		}

		[Fact]
		public void ImportRegistersATypeUnderANewTag()
		{
			Write("a.txt", "a");
			// Three ways of naming the type: a bare name, "type,assembly" and "type, assembly"
			// with a folder path. The moves chain a→b→c→d, so d.txt holds "a" only if every
			// imported tag ran.
			XmlCommandScript script = Script(
				"<import name='move' type='MelbeMex.XmlCommandScripter.MoveFileCommand'/>" +
				"<import name='shift' type='MelbeMex.XmlCommandScripter.MoveFileCommand,XmlCommandScripter' path='%lib%'/>" +
				"<import name='push' type='MelbeMex.XmlCommandScripter.MoveFileCommand, XmlCommandScripter' path='%lib%' failOnError='true'/>" +
				"<move from='a.txt' to='b.txt'/><shift from='b.txt' to='c.txt'/><push from='c.txt' to='d.txt'/>");
			// The trailing slash lets %lib% stand as a folder prefix.
			script.Args["lib"] = Path.GetDirectoryName(typeof(XmlCommandScript).Assembly.Location) + "/";
			script.Execute();
			Assert.Equal("a", Read("d.txt"));
		}

		[Fact]
		public void TrialLeavesTheFilesAsTheyWere()
		{
			Write("a.txt", "a");
			Write("d/b.txt", "b");
			XmlCommandScript script = Script("<moveFile from='a.txt' to='b.txt'/><deleteFiles path='d'/><copyFiles from='d' to='e'/>");
			// In trial mode none of the three commands may change the disk: no move, no delete,
			// and no copy target created.
			script.Args["$Trial"] = "true";
			script.Execute();
			Assert.True(Exists("a.txt"));
			Assert.True(Exists("d/b.txt"));
			Assert.False(Exists("b.txt"));
			Assert.False(Directory.Exists(Path.Combine(_dir, "e")));
		}

		private string MakeZip()
		{
			string zip = Path.Combine(_dir, "t.zip");
			using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
			{
				// Two entries under data/ end in .txt, one is a .log, and one sits outside data/,
				// so each filter and folder case is covered.
				foreach (string name in new[] { "data/a.txt", "data/sub/b.txt", "data/c.log", "other/d.txt" })
				{
					using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open()))
						writer.Write("new " + name);
				}
			}
			return zip;
		}

		[Fact]
		public void ExtractTakesAFolderOfTheArchiveThroughTheFilter()
		{
			MakeZip();
			// FastZip.RelativePath strips "data/": "data/a.txt" gives a.txt and "data/sub/b.txt"
			// gives sub/b.txt; c.log fails the regex and other/d.txt lies outside the prefix.
			Script("<extract zipFile='t.zip' to='out' from='data' filter='\\.txt$'/>").Execute();
			Assert.Equal("new data/a.txt", Read("out/a.txt"));
			Assert.Equal("new data/sub/b.txt", Read("out/sub/b.txt"));
			Assert.False(Exists("out/c.log"));
			Assert.False(Exists("out/d.txt"));
		}

		[Fact]
		public void ExtractReplacesAReadOnlyFileWithTheDefaultZipFile()
		{
			string zip = MakeZip();
			string old = Write("out/data/a.txt", "old");
			MakeReadOnly(old);
			XmlCommandScript script = Script("<extract to='out'/>");
			// No zipFile attribute, so the archive is expected to come from this argument; with no
			// "from" every entry is written, keeping its data/ or other/ folder.
			script.Args["$DefaultExtractZipFile"] = zip;
			script.Execute();
			Assert.Equal("new data/a.txt", Read("out/data/a.txt"));
			// The old file was read-only, yet it must end up replaced and writable.
			Assert.True(IsWritable(old));
			Assert.True(Exists("out/other/d.txt"));
		}

		[Fact]
		public void RegistryAddsValuesOfEachKindReadsThemThenRemovesTheKey()
		{
			Script(
				"<registry failOnError='true'><add key='HKEY_CURRENT_USER\\Software\\XcsTest'>" +
				"<set name='s'>text</set><set name='e' kind='expandString'>a;b</set><set name='d' kind='dWord'>1F</set><set name='b' kind='binary'>0A,FF</set>" +
				"<set name='m' kind='multiString'><value>x</value><value>y</value></set></add>" +
				"<add key='Software\\XcsTest'><set name='s'>lm</set></add></registry>").Execute();
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\XcsTest", false);
			Assert.Equal("text", key.GetValue("s"));
			Assert.Equal("a;b", key.GetValue("e"));
			// A key named without a root is expected to land under LocalMachine.
			Assert.Equal("lm", Registry.LocalMachine.OpenSubKey("Software\\XcsTest").GetValue("s"));
			// dWord text is read as hex: "1F" gives 31, and binary "0A,FF" gives the bytes 10 and
			// 255.
			Assert.Equal(31, key.GetValue("d"));
			Assert.Equal(new byte[] { 10, 255 }, key.GetValue("b"));
			Assert.Equal(new[] { "x", "y" }, key.GetValue("m"));

			XmlCommandScript script = Script(
				"<registry><read key='HKEY_CURRENT_USER\\Software\\XcsTest'><set name='s'/><set name='n'>none</set></read>" +
				"<read key='HKEY_CURRENT_USER\\Software\\XcsMissing'><set name='x'/></read></registry>");
			script.Execute();
			Assert.Equal("text", script.Args["s"]);
			Assert.Equal("none", script.Args["n"]);
			// A read default fills the argument only; nothing is written back to the key.
			Assert.Null(key.GetValue("n"));
			Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\XcsMissing"));

			Script("<registry><remove key='HKEY_CURRENT_USER\\Software\\XcsTest'/></registry>").Execute();
			// CreateSubKey recreates an empty key after the removal, so the null here shows the
			// old value went with the removed key.
			Assert.Null(Registry.CurrentUser.CreateSubKey("Software\\XcsTest", false).GetValue("s"));
		}

		[Fact]
		public void ErrorsFailTheScriptUnlessFailOnErrorIsFalse()
		{
			// An unknown tag fails the script, and the message names the tag.
			XmlCommandScriptException unknown = Assert.Throws<XmlCommandScriptException>(() => Script("<nothing/>").Execute());
			Assert.Contains("nothing", unknown.Message);
			// A missing required "to" surfaces as the inner exception of the script exception.
			XmlCommandScriptException missing = Assert.Throws<XmlCommandScriptException>(() => Script("<moveFile from='a.txt'/>").Execute());
			Assert.IsType<XmlScriptableCommandParameterException>(missing.InnerException);
			// "zz" is not hex, so the dWord fails and failOnError turns that into a script
			// failure.
			Assert.Throws<XmlCommandScriptException>(() => Script("<registry failOnError='true'><add key='HKEY_CURRENT_USER\\Software\\XcsBad'><set name='d' kind='dWord'>zz</set></add></registry>").Execute());

			// A failing import and a failing move with failOnError false must not stop the script:
			// the later set still runs.
			XmlCommandScript script = Script("<import name='x' type='No.Such.Command'/><moveFile from='missing.txt' to='b.txt' failOnError='false'/><set name='after' value='ran'/>");
			script.Execute();
			Assert.Equal("ran", script.Args["after"]);
		}

		[Fact]
		public void ProgressEventsEndAt100()
		{
			Write("d/a.txt", "a");
			Write("d/b.txt", "b");
			List<int> percents = new List<int>();
			XmlCommandScript script = Script("<set name='x' value='y'/><copyFiles from='d' to='e'/><deleteFiles path='d'/>");
			script.OnScriptEvent += (s, command, message, percent) => percents.Add(percent);
			script.Execute();
			Assert.Equal(100, percents[percents.Count - 1]);
			// Every reported percent stays at or below 100.
			Assert.Equal(percents.Count, percents.FindAll(p => p <= 100).Count);
		}

		[Fact]
		public void CopyFilesKeepsFoldersAndMakesCopiesWritable()
		{
			MakeReadOnly(Write("src/a.txt", "a"));
			Write("src/sub/b.txt", "b");
			Write("src/sub/c.log", "c");
			MakeReadOnly(Write("dst/a.txt", "old"));
			// The *.txt filter also applies inside sub, and the read-only file in dst must still
			// be overwritten.
			Script("<copyFiles from='src' to='dst' filter='*.txt'/>").Execute();
			Assert.Equal("a", Read("dst/a.txt"));
			Assert.True(IsWritable(Path.Combine(_dir, "dst/a.txt")));
			Assert.Equal("b", Read("dst/sub/b.txt"));
			Assert.False(Exists("dst/sub/c.log"));
		}

		[Fact]
		public void DeleteFilesTakesTheFilterAndStaysShallow()
		{
			MakeReadOnly(Write("d/a.txt", "a"));
			Write("d/b.log", "b");
			Write("d/sub/c.txt", "c");
			// With deep false the sub folder is left alone, while the read-only a.txt is still
			// deleted.
			Script("<deleteFiles path='d' filter='*.txt' deep='false'/>").Execute();
			Assert.False(Exists("d/a.txt"));
			Assert.True(Exists("d/b.log"));
			Assert.True(Exists("d/sub/c.txt"));
		}

		[Fact]
		public void DeleteDirectoryRemovesReadOnlyFiles()
		{
			MakeReadOnly(Write("d/sub/a.txt", "a"));
			Script("<deleteDirectory path='d'/>").Execute();
			Assert.False(Directory.Exists(Path.Combine(_dir, "d")));
		}

		[Fact]
		public void AttribFilesSetsAndClearsOnlyTheNamedFlags()
		{
			string path = Write("f/a.txt", "a");
			Script("<attribFiles path='f' readOnly='true' hidden='true'/>").Execute();
			Assert.False(IsWritable(path));
			// The attributes must be exactly read-only plus hidden, and clearing readOnly later
			// must leave hidden set.
			Assert.Equal(FileHelper.FILE_ATTRIBUTE_READONLY | FileHelper.FILE_ATTRIBUTE_HIDDEN, FileHelper.GetFileAttributes(path));

			Script("<attribFiles path='f' readOnly='false'/>").Execute();
			Assert.True(IsWritable(path));
			Assert.Equal(FileHelper.FILE_ATTRIBUTE_HIDDEN, FileHelper.GetFileAttributes(path));
		}

		[Fact]
		public void ARelativePathWithoutSetDirectoryIsInTheLibrarysFolder()
		{
			string lib = Path.GetDirectoryName(typeof(XmlCommandScript).Assembly.Location);
			string name = Path.GetFileName(_dir);
			// The file is named after the temp folder so separate runs don't collide in the shared
			// library folder.
			File.WriteAllText(Path.Combine(lib, name + ".a"), "a");
			string scriptFile = Write("script.xml", "<script><moveFile from='" + name + ".a' to='" + name + ".b'/></script>");
			try
			{
				// Built from a file path rather than Script, so $CurrentDir is never set and the
				// move is expected in the library's folder.
				new XmlCommandScript(scriptFile).Execute();
				Assert.True(File.Exists(Path.Combine(lib, name + ".b")));
			}
			finally
			{
				File.Delete(Path.Combine(lib, name + ".a"));
				File.Delete(Path.Combine(lib, name + ".b"));
			}
		}
	}
}
