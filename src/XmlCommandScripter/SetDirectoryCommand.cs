namespace MelbeMex.XmlCommandScripter
{
	/// <summary>
	/// Command to set the current directory used by the script.
	/// </summary>
	public class SetDirectoryCommand : XmlScriptableCommand
	{
		public SetDirectoryCommand() : base (true)
		{
		}

		protected override void processExecute()
		{
			// The path is stored as written, not resolved, so a relative value is combined with
			// the directory later in ResolvePath.
			string	path	= getAttribute("path", (string)null);

			if (path == null)
				throw new XmlScriptableCommandParameterException("path");

			if (!Trial)
				_script.SetDirectory(path);

			// Reported in trial runs too, although the directory is then left unchanged.
			raiseScriptEvent ("Set Current Folder '{0}'", path);
		}
	}
}
