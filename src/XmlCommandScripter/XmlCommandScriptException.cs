using System;

namespace MelbeMex.XmlCommandScripter
{
   /// <summary>
   /// Summary description for for xml scripter exceptions.
   /// </summary>
   public class XmlCommandScriptException : ApplicationException
   {
      public XmlCommandScriptException(string message)
         : base(message)
      {
      }

      /// <summary>
      /// Wraps the underlying failure as InnerException so the original cause stays available.
      /// </summary>
      public XmlCommandScriptException(string message, Exception innerException)
         : base(message, innerException)
      {
      }
   }
}
