using System;

namespace MelbeMex.Core
{
	/// <summary>
	/// Helper methods
	/// </summary>
	internal class XmlHelper
	{
		/// <summary>
		/// Hides the constructor
		/// </summary>
		private XmlHelper()
		{
		}

		/// <summary>
		/// Get the value of an attribute
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		public static string GetAttribute(System.Xml.XmlNode node, string attributeName, string defaultValue)
		{
			// Attributes is null for non-element nodes, so node must be an element.
			System.Xml.XmlAttribute attribute		= node.Attributes[attributeName];
			if (attribute == null)
				return defaultValue;
		
			return attribute.Value;
		}

		/// <summary>
		/// Get the value of an attribute
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attributeName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static int GetAttribute(System.Xml.XmlNode node, string attributeName, int defaultValue)
		{
			System.Xml.XmlAttribute attribute		= node.Attributes[attributeName];
			if (attribute == null)
				return defaultValue;
		
			try
			{
				// A non-numeric or overflowing value falls back to the default rather than
				// failing.
				return int.Parse(attribute.Value);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Gets a value
		/// </summary>
		/// <param name="node"></param>
		/// <param name="attributeName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static bool GetAttribute(System.Xml.XmlNode node, string attributeName, bool defaultValue)
		{
			System.Xml.XmlAttribute attribute		= node.Attributes[attributeName];
			if (attribute == null)
				return defaultValue;
		
			try
			{
				// Only "true" or "false", in any case, parse; anything else, such as "1" or "yes",
				// yields the default.
				return bool.Parse(attribute.Value);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}
	}
}
