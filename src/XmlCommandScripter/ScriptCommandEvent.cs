using System;

using MelbeMex.Core;

namespace MelbeMex.XmlCommandScripter
{
	/// <summary>
	/// Delegate for Command Events
	/// </summary>
	public delegate void ScriptCommandEvent(XmlScriptableCommand command, string message);
}
