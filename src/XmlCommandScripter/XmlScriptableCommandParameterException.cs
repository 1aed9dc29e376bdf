using System;

namespace MelbeMex.XmlCommandScripter
{
	/// <summary>
	/// Exception relating to running scripts
	/// </summary>
	public class XmlScriptableCommandParameterException : XmlCommandScriptException
	{
		/// <summary>
		/// Name of the attribute that was missing or invalid, so callers can report it.
		/// </summary>
		private string	_paramName;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="paramName"></param>
		public XmlScriptableCommandParameterException (string paramName) : base (string.Format ("Invalid or Missing '{0}' attribute", paramName))
		{
			_paramName	= paramName;
		}

		/// <summary>
		/// Access paramname
		/// </summary>
		public string ParamName
		{
			get { return _paramName; }
		}
	}
}
