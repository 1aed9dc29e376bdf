using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Reflection;

using MelbeMex.Core;

namespace MelbeMex.XmlCommandScripter
{
	/// <summary>
	/// Delegate for Script Events
	/// </summary>
	public delegate void ScriptEvent(XmlCommandScript commandScript, XmlScriptableCommand command, string message, int percent);

	/// <summary>
	/// A command script that uses XML to define the script
	/// </summary>
	public class XmlCommandScript
	{
		/// <summary>
		/// Fired to notify subscribers the progress of the script
		/// </summary>
		public event ScriptEvent OnScriptEvent;
		
		/// <summary>
		/// Arguments passed to script commands
		/// </summary>
		private Hashtable	_args					= new Hashtable ();

		/// <summary>
		/// Maps an XML tag to the command type that handles it.
		/// </summary>
		private Hashtable _registeredCommandTypes	= new Hashtable ();

		/// <summary>
		/// Hide the Constructor
		/// </summary>
		private XmlCommandScript()
		{
			// Built-in tags, such as "setDirectory" and "copyFiles"; AddCommandType called later
			// with the same tag replaces these.
			AddCommandType(typeof (SetDirectoryCommand));
			AddCommandType(typeof (CopyFilesCommand));
			AddCommandType(typeof (ExtractCommand));
			AddCommandType(typeof (DeleteFilesCommand));
			AddCommandType(typeof (RunCommand));
			AddCommandType(typeof (MoveDirectoryCommand));
			AddCommandType(typeof (DeleteDirectoryCommand));
			AddCommandType(typeof (MoveFileCommand));
			AddCommandType(typeof (SetCommand));
			AddCommandType(typeof (ImportCommand));
			AddCommandType(typeof (RegistryCommand));
			AddCommandType(typeof (AttribFilesCommand));
		}

		/// <summary>
		/// Register a type to be used to process a particular script command
		/// </summary>
		/// <param name="type"></param>
		public void AddCommandType(Type type)
		{
			// "RunCommand" becomes "run": the suffix is removed and the first letter lowered. A
			// type named exactly "Command" leaves an empty name and Substring throws.
			string name	= type.Name;
			if (name.EndsWith("Command"))
				name = name.Remove(name.Length - "Command".Length, "Command".Length);
			// lowercase the first lettering
			name = name.Substring(0, 1).ToLower() + name.Substring(1, name.Length - 1);
			AddCommandType(name, type);
		}

		/// <summary>
		/// Register a type to be used to process a particular script command - xml tag
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="type"></param>
		public void AddCommandType(string tag, Type type)
		{
			// Indexer assignment, so a duplicate tag replaces the earlier type rather than
			// throwing.
			_registeredCommandTypes[tag] = type;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="path"></param>
		public XmlCommandScript(string path) : this()
		{
			_scriptDoc = new XmlDocument();
			// No resolver, so external DTDs and entities are not fetched while loading.
			_scriptDoc.XmlResolver = null;
			_scriptDoc.Load(path);
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="stream"></param>
		public XmlCommandScript(Stream stream) : this()
		{
			_scriptDoc = new XmlDocument();
			_scriptDoc.XmlResolver = null;
			_scriptDoc.Load(stream);
		}

		/// <summary>
		/// The arguments used to process a command.  This is in a form of a hastable that may have any keys.
		/// Certain keys are used though to charge how some commands are processed.
		/// 
		/// Certain commands may use certain keys too.
		/// 
		/// Generic ones:
		/// 
		/// $Trial			Bool - Indicates whether certain processes as run
		/// $CurrentDir		Directory used to locate
		/// 
		/// </summary>
		public Hashtable Args
		{
			get { return _args; }
			set { _args = value; }
		}

		/// <summary>
		/// The current directory used to find files.  Stored in Args hash using the key "$CurrentDir"
		/// </summary>
		private string GetDirectory()
		{
			// A value of another type set through Args makes this cast throw.
			string	dir	= (string)Args["$CurrentDir"];
			if (dir == null)
			{
				// Default dir to the executable's dir
				dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
				// If library is loaded from another dll
				if (dir.StartsWith ("file:"))
					dir	= dir.Remove(0, dir.StartsWith (@"file:\") ? 6 : 5);
				// The default is cached, so later calls do not recompute it.
				Args["$CurrentDir"]	= dir;
			}

			return dir;
		}

		/// <summary>
		///  Tells the script to use this directory as the current directory
		/// </summary>
		/// <param name="path"></param>
		public void SetDirectory(string path)
		{
			Args["$CurrentDir"]	= path;
		}

		/// <summary>
		/// Resolves the path relative to the current directory used by the script
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public string ResolvePath (string path)
		{
			if (System.IO.Path.IsPathRooted(path))
				return path;
		
			// Rooted paths are returned untouched; relative ones use the current directory, e.g.
			// "a.txt" with "\\Temp" gives "\\Temp\\a.txt".
			return System.IO.Path.Combine(GetDirectory(), path);		
		}
	
		/// <summary>
		///  Indicates whether the process will work or just ignore the command.
		/// </summary>
		public bool Trial
		{
			get 
			{
				try
				{
					// Anything unparsable or missing counts as false.
					return (bool.Parse((string)Args["$Trial"]));
				}
				catch
				{
					return false;
				}
			}
			// Stored as a string because the getter parses a string.
			set { Args["$Trial"] = value.ToString(); }
		}

		/// <summary>
		/// Execute the Script
		/// </summary>
		public void Execute()
		{
			// Syncronise data
			SynchroniseArgs();

			// Commands
			_commandsToDo	= _scriptDoc.DocumentElement.ChildNodes.Count;
			// Only direct children are counted, so commands returned by a command also advance
			// _commandsDone and the percentage can pass 100.
			processNodes(_scriptDoc.DocumentElement.ChildNodes);
		}

		/// <summary>
		/// process a node list
		/// </summary>
		/// <param name="childNodes"></param>
		private void processNodes(XmlNodeList childNodes)
		{
			foreach (XmlNode commandNode in childNodes)
				parseAndExecuteNode(commandNode);
		}

		private void SynchroniseArgs()
		{
			// Generic stuff used by commands.

			// Also force values to be in the correct cache
			Trial		= Trial;
		}

		/// <summary>
		/// work out what command to execute and then attempt it
		/// </summary>
		/// <param name="commandNode"></param>
		private void parseAndExecuteNode(XmlNode commandNode)
		{
			if (commandNode.NodeType == XmlNodeType.Element)
			{
				// Tags are matched case sensitively.
				Type type	= _registeredCommandTypes[commandNode.Name] as Type;

				if (type == null)
					throw new XmlCommandScriptException (string.Format("Unrecognised Command {0}", commandNode.Name));

				XmlScriptableCommand command	= (XmlScriptableCommand) Activator.CreateInstance(type);
				command.Initialise (this, commandNode);
				command.OnScriptEvent	+= new ScriptCommandEvent(command_OnScriptEvent);
				
				// Get a value that determines how many command parts there are.  This is done to allow the progress to be animated
				// a bit smoother for lengthly commands where lots of parts are being done.
				_commandPartsToDo	= command.EstimateItemsToDo();
				// Reset for each command, so a nested command restarts the part count of its
				// parent.
				_commandPartsDone	= 0;

				// Child nodes returned by a command are run before it is counted as done.
				XmlNodeList	childNodes	= command.Execute();
				if (childNodes != null)
					processNodes(childNodes);
				
				// Non-element nodes such as comments and whitespace are counted too, because the
				// total counts all child nodes.
				_commandsDone++;
				
				if (OnScriptEvent != null)
					OnScriptEvent(this, command, "", (_commandsDone * 100) / _commandsToDo);
			}
			else
				_commandsDone++;
		}

		/// <summary>
		/// Tidies up the event from the command script launcher
		/// </summary>
		/// <param name="command"></param>
		/// <param name="message"></param>
		private void command_OnScriptEvent(XmlScriptableCommand command, string message)
		{
			// An empty root makes _commandsToDo zero, but then no command runs to reach this
			// division.
			int percent			= ((_commandsDone) * 100) / _commandsToDo;

			if (_commandPartsToDo > 0)
			{
				// Each event counts one part; e.g. 2 of 4 commands done and 3 of 6 parts gives 50
				// + 50/4 = 62.
				int subpercent			= (_commandPartsDone++ * 100) / _commandPartsToDo;
				if (subpercent > 100)
					subpercent = 100;
				// The sub-share is at most 100 / _commandsToDo, the width of one command.
				percent += subpercent / _commandsToDo;
			}

			if (OnScriptEvent != null)
				OnScriptEvent(this, command, message, percent);
		}

		int _commandsToDo	= 0;
		int _commandsDone	= 0;
		int _commandPartsToDo	= 0;
		int _commandPartsDone	= 0;

		XmlDocument		_scriptDoc;
	}
}
