/*
 * Turns an enum member name into its boxed value by scanning the enum's fields with reflection,
 * matching names with or without case. It throws InvalidCastException when the type is not an enum
 * or no name matches.
 */
namespace MelbeMex.Core
{
	using System;
	using System.Reflection;

	class EnumHelper
	{
		public static object Parse(Type enumType, string text, bool ignoreCase)
		{
			if (enumType.BaseType != typeof(Enum))
				throw new InvalidCastException(String.Format("Expected type of Enum {0}", enumType.FullName));

			// An enum's members are its public static fields, so only member names can match;
			// numeric text such as "1" never does.
			FieldInfo[] fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
			for(int i=0; i<fields.Length; i++)
			{
				FieldInfo fi = fields[i];
				if (String.Compare(fi.Name, text, ignoreCase) == 0)
					return fi.GetValue(null);
			}

			throw new InvalidCastException(String.Format("Unable to Parse Enum {0} into {1}", text, enumType.FullName));
		}
	}
}
