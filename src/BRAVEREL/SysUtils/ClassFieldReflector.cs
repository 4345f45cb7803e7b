using System;
using System.Collections.Generic;
using System.Reflection;

namespace Braverel.SysUtils
{
	/// <summary>
	/// Reads the static and const fields of a type, public or not, by name.
	/// </summary>
	public static class ClassFieldReflector
	{
		private const BindingFlags StaticFields = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// The value of a static or const field, or null when the type has no such field.
		/// </summary>
		public static object GetValue(Type type_, string field_)
		{
			FieldInfo field = type_.GetField(field_, StaticFields);
			return field == null ? null : field.GetValue(null);
		}

		/// <summary>
		/// The name and value of every static and const field, each name once.
		/// </summary>
		public static Dictionary<string, object> GetAllValues(Type type_)
		{
			var values = new Dictionary<string, object>();
			foreach (FieldInfo field in type_.GetFields(StaticFields))
			{
				values[field.Name] = field.GetValue(null);
			}
			return values;
		}
	}
}
