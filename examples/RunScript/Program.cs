/*
 * Loads the XML script named by the first argument, fills its Args from later name=value pairs,
 * prints each script event, and exits 2 without arguments, 1 on a script error, else 0.
 */
namespace MelbeMex.XmlCommandScripter.Examples
{
	using System;

	/// <summary>
	/// Runs a script file: RunScript &lt;script.xml&gt; [name=value ...]. Each name=value goes into
	/// the script's Args, such as $Trial=true or $CurrentDir=/some/folder.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("Usage: RunScript <script.xml> [name=value ...]");
				return 2;
			}

			try
			{
				XmlCommandScript script = new XmlCommandScript(args[0]);
				for (int i = 1; i < args.Length; i++)
				{
					int equals = args[i].IndexOf('=');
					// Skips arguments with no '=' or an empty name; only the first '=' splits, so
					// a=b=c sets a to b=c.
					if (equals > 0)
						script.Args[args[i].Substring(0, equals)] = args[i].Substring(equals + 1);
				}
				script.OnScriptEvent += new ScriptEvent(PrintEvent);
				script.Execute();
			}
			catch (XmlCommandScriptException ex)
			{
				Console.Error.WriteLine(ex.InnerException == null ? ex.Message : ex.Message + " " + ex.InnerException.Message);
				return 1;
			}
			return 0;
		}

		static void PrintEvent(XmlCommandScript commandScript, XmlScriptableCommand command, string message, int percent)
		{
			Console.WriteLine("{0,3}% {1}", percent, message);
		}
	}
}
