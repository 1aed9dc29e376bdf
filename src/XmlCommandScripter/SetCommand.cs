namespace MelbeMex.XmlCommandScripter
{
	/// <summary>
	/// Summary description for SetCommand.
	/// </summary>
	public class SetCommand : XmlScriptableCommand
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SetCommand() : base (false)
		{
		}

		/// <summary>
		/// Execute the script command
		/// </summary>
		protected override void processExecute()
		{
			// Overwrites any existing variable of the same name; a missing name or value throws
			// before anything is stored.
			_script.Args[Name] = Value;
		}

		/// <summary>
		/// Name of the variable that will recieve the value
		/// </summary>
		protected string Name
		{
			get 
			{
				// An absent attribute throws, but an empty one is accepted.
				string	name			= getAttribute("name", null);
				if (name == null)
					throw new XmlScriptableCommandParameterException("name");
				return name;
			}
		}

		/// <summary>
		/// The value resulting from the expression
		/// </summary>
		protected string Value
		{
			get 
			{
				// Stored as given; an empty value is allowed and only a missing attribute is
				// rejected.
				string	value			= getAttribute("value", null);
				if (value == null)
					throw new XmlScriptableCommandParameterException("value");
				return value;
			}
		}
	}
}
