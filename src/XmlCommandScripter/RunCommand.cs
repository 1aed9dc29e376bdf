namespace MelbeMex.XmlCommandScripter
{
	/// <summary>
	///  Command to run a file such as an external program or an MSI installer.
	/// </summary>
	public class RunCommand : XmlScriptableCommand
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public RunCommand() : base (true)
		{
		}

		/// <summary>
		/// Execute the script command
		/// </summary>
		protected override void processExecute()
		{
			// Read once into locals because each property re-reads the attribute, and Path can
			// throw when the attribute is absent.
			string path		= Path;
			string args		= Args;
			bool	wait	= WaitForExit;
			
			raiseScriptEvent("Running '{0} {1}'", path, args);

			// The existence check runs even in a trial, so a trial still fails on a missing file.
			if (!System.IO.File.Exists(path))
				throw new XmlCommandScriptException(string.Format ("Run Failed.  File not Found {0}", path ));

			System.Diagnostics.Process process;
			process = new System.Diagnostics.Process();
			process.StartInfo	= new System.Diagnostics.ProcessStartInfo(path, args );

			// In a trial the process is built but never started, so nothing runs.
			if (!Trial)
			{
				process.Start();
				if (wait)
					process.WaitForExit();
			}
			process.Close();
		}

		/// <summary>
		/// Indicates whether the script should be paused while the executed process runs
		/// </summary>
		private bool	WaitForExit		{ get { return (getAttribute("waitForExit", true));						}	}

		/// <summary>
		/// Arguments for the command line
		/// </summary>
		private string	Args			{ get { return (getAttribute("args", null));					}	}

		/// <summary>
		/// The path to the command or file
		/// </summary>
		private string	Path			
		{ 
			get 
			{
				string	path			= getAttribute("path", null);
				if (path == null)
					throw new XmlScriptableCommandParameterException("path");
				return resolvePath(path);
			}
		}
	}
}
