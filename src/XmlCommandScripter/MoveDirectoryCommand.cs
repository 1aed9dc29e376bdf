/*
 * Moves a folder from one required, resolved path to another. The event is raised even in trial
 * mode, where nothing moves. The estimate stays at the base value of zero.
 */
namespace MelbeMex.XmlCommandScripter {
	using System.IO;

	public class MoveDirectoryCommand : XmlScriptableCommand
	{
		public MoveDirectoryCommand() : base(true)
		{
		}

		protected override void processExecute()
		{
			string from = From;
			string to = To;
			raiseScriptEvent("Moving Folder '{0}' to '{1}'", from, to);

			if (!Trial)
				Directory.Move(from, to);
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
				string from = getAttribute("from", null);
				if (from == null) throw new XmlScriptableCommandParameterException("from");
				return resolvePath(from);
			}
		}
	}
}
