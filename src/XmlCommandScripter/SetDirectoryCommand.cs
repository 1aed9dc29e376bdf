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
			// A relative path is resolved against the current directory before it is stored.
			string	path	= getAttribute("path", null);

			if (path == null)
				throw new XmlScriptableCommandParameterException("path");

			if (!Trial)
				_script.SetDirectory(resolvePath(path));

			// Reported in trial runs too, although the directory is then left unchanged.
			raiseScriptEvent ("Set Current Folder '{0}'", path);
		}
	}
}
