/*
 * Registers a command type with the running script. The type attribute names the type, which
 * TypeHelper loads using an optional path. The name attribute, when present, gives the element
 * name to register it under. The base is built with false, so failures are dropped unless
 * failOnError is set.
 */
namespace MelbeMex.XmlCommandScripter{
	using System;

	public class ImportCommand : XmlScriptableCommand
	{

		public ImportCommand() : base(false)
		{
		}


		protected override void processExecute()
		{
			string name = Name;
			Type type = Type;
			if (name == null)
				_script.AddCommandType(type);
			else
				_script.AddCommandType(name, type);
		}

		protected string Name
		{
			get
			{
				return getAttribute("name", null);
			}
		}

		protected Type Type
		{
			get
			{
				string typeName = getAttribute("type", null);
				if (typeName == null)
					throw new XmlScriptableCommandParameterException("type");

				// When absent, the path is an empty string and is passed to TypeHelper unchanged.
				string path = getAttribute("path", "");
				
				Type t = MelbeMex.Core.TypeHelper.GetType(typeName, path);
				if (t == null)
					throw new XmlCommandScriptException("Unable to load Type " + typeName);

				return t;
			}
		}

		protected string Value
		{
			get
			{
				string s = getAttribute("value", null);
				if (s == null) throw new XmlScriptableCommandParameterException("value");
				return s;
			}
		}
	}
}
