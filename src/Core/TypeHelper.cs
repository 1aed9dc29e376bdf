using System;
using System.Reflection;

namespace MelbeMex.Core
{
	/// <summary>
	/// Summary description for TypeHelper.
	/// </summary>
	internal class TypeHelper
	{
		/// <summary>
		/// Fired if a DLL needed is not found.  Gives the client an apportunity to provide its own loading, if the DLL is some 
		/// how linked to the client's application.
		/// </summary>
		public static event TypeHelperEvent UnableToLoadType;

		/// <summary>
		/// Only static methods
		/// </summary>
		private TypeHelper()
		{
		}

		/// <summary>
		/// Get a Type given the qualified type name
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		public static Type GetType (string typeName)
		{
			return GetType (typeName, "");
		}

		/// <summary>
		/// Gets a type, loading its DLL from the given location when the type name names one
		/// </summary>
		/// <param name="typeName"></param>
		/// <param name="location"></param>
		/// <returns></returns>
		public static Type GetType (string typeName, string location)
		{
			Type		type	= null;

			// Split the type name from the DLL name
			string[]	parts	= typeName.Split(new char[] {','});
			
			// Only the first two comma parts are used: "Ns.Type,MyLib" loads location +
			// "MyLib.dll" and looks up "Ns.Type"; any later parts are ignored.
			if (parts.Length > 1)
			{
				try
				{
					// Now That the DLL name is known, we can use the build-in function, which uses the CLR
					// to load DLLs
					Assembly	assembly	= Assembly.LoadFrom(location + parts[1].Trim() + ".dll");
					// A type that is absent from a loaded DLL returns null without firing
					// UnableToLoadType.
					if (assembly != null)
						type		= assembly.GetType(parts[0]);
				}
				catch (Exception)
				{
					// Allow user code to attempt to load the types, then look the type up again.
					if (UnableToLoadType != null)
					{
						UnableToLoadType(typeName);
						type	= Type.GetType(typeName);
					}
				}
			} 
			else
				type	= Type.GetType(typeName);

			// Null when the type could not be found, even after UnableToLoadType has fired.
			return type;
		}

		public static new bool Equals (object a, object b)
		{
			// Reference equality first, so two nulls are equal and a.Equals is never called on
			// null.
			if (a == b)
				return true;

			if (a == null)
				return false;
			
			if (b == null)
				return false;

			return a.Equals(b);
		}
		
		/// <summary>
		/// Gets a new Instance
		/// </summary>
		/// <param name="typeName"></param>
		/// <returns></returns>
		public static object CreateInstance (string typeName)
		{
			Type	type	= GetType (typeName);

			if (type == null)
				throw new TypeLoadException ("Unable to create Instance of '" + typeName + "'");
			
			// Requires a public parameterless constructor.
			return Activator.CreateInstance(type);
		}
	}

	/// <summary>
	/// Delegate used to resolve problems loading assemblies
	/// </summary>
	public delegate void TypeHelperEvent (string typeName);
}
