/*
 * Base of every script command. The script calls Initialise with itself and the command's element;
 * getAttribute, Trial and Execute then use both. Attributes are read with %arg% expansion and
 * parsed as string, bool or int, and progress goes out through OnScriptEvent. Execute runs
 * processExecute and then processChildNodes. When failOnError, from the attribute or the
 * constructor default, is false, any failure becomes a null result.
 */
namespace MelbeMex.XmlCommandScripter
{
	using System;
	using System.Xml;

	public abstract class XmlScriptableCommand
	{
		public event ScriptCommandEvent OnScriptEvent;
		protected XmlCommandScript _script;
		protected XmlNode _node;
		private bool _failOnError = true;
		public XmlScriptableCommand(bool failOnError)
		{
			_failOnError = failOnError;
		}

		public void Initialise(XmlCommandScript script, XmlNode node)
		{
			_script = script;
			_node = node;
		}

		protected void raiseScriptEvent(string message)
		{
			if (OnScriptEvent != null)
				OnScriptEvent(this, message);
		}
		protected void raiseScriptEvent(string format, params object[] args)
		{
			if (OnScriptEvent != null)
				OnScriptEvent(this, String.Format(format, args));
		}


		protected string getArg(string argName)
		{
			return (string)_script.Args[argName];
		}


		protected bool Trial { get { return _script.Trial; } }

		protected string resolvePath(string path)
		{
			return _script.ResolvePath(path); 
		}

		protected string getAttribute(string name, string defaultValue)
		{
			string text = defaultValue;
			XmlAttribute att = _node.Attributes[name];
			if (att != null)
				text = att.Value;
			// Defaults are expanded too, so a default may itself contain %name% references.
			return expandArgs(text);
		}

		private string expandArgs(string v)
		{
			if (v == null)
				return null;

			foreach(string s in _script.Args.Keys)
			{
				// For example, with Args["Root"] = "C:\x", "%Root%\y" becomes "C:\x\y". Keys are
				// replaced in enumeration order, so a value containing another %name% may or may
				// not be expanded.
				v = v.Replace("%" + s + "%", _script.Args[s].ToString());
			}
			return v;
		}
		protected bool getAttribute(string name, bool defaultValue)
		{
			// bool.Parse accepts "true" or "false" in any case and throws on other text such as
			// "yes".
			return bool.Parse(getAttribute(name, defaultValue.ToString()));
		}

		protected int getAttribute(string name, int defaultValue)
		{
			return int.Parse(getAttribute(name, defaultValue.ToString()));
		}

		public virtual XmlNodeList Execute()
		{
			// This is read outside the try, so an unparsable failOnError value throws out of
			// Execute whatever the setting.
			bool failOnError = getAttribute("failOnError", _failOnError);
			try
			{
				processExecute();
				return processChildNodes();
			}
			catch (XmlScriptableCommandParameterException parEx) 
			{
				// Parameter errors are wrapped with the element name, the missing parameter and
				// the element's inner XML.
				if (failOnError)
					throw new XmlCommandScriptException(
						String.Format("{0} Failed. {1} {2}", 
						_node.Name, parEx.Message, _node.InnerXml), parEx);
			}
			catch(XmlCommandScriptException)
			{
				if (failOnError)
					throw;
			}
			catch(Exception ex)
			{
				if (failOnError)
					throw new XmlCommandScriptException(
						String.Format("{0} Failed. {1}", 
						_node.Name, _node.InnerXml), ex);
			}
			return null;
		}

		protected virtual XmlNodeList processChildNodes()
		{
			return null;
		}

		public virtual int EstimateItemsToDo()
		{
			try
			{
				return processEstimateItemsToDo();
			}
			catch(Exception)
			{
				// Any failure counts as zero items, so a bad attribute never stops estimation.
				return 0;
			}
		}

		protected virtual int processEstimateItemsToDo()
		{
			return 0;
		}

		protected abstract void processExecute();

	}
}
