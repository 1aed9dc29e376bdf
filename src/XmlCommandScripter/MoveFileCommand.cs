/*
 * Moves a single file from the required from path to the required to path, both resolved by the
 * script. In trial mode it only raises the event. The estimate stays at the base value of zero.
 */
namespace MelbeMex.XmlCommandScripter {
	using System.IO;

	public class MoveFileCommand : XmlScriptableCommand
	{
		public MoveFileCommand() : base(true)
		{
		}

		protected override void processExecute()
		{
			string file = From;
			string to = To;
			raiseScriptEvent("Moving File '{0}' to '{1}'", file, to);

			if (!Trial)
				File.Move(file, to);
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
