using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace crs.Helpers
{
	public static partial class CrsHelper
	{
		/// <summary>Значение по ключу; нет ключа - значение по умолчанию типа.</summary>
		public static TValue CrsGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			return dictionary.CrsGetValueOrDefault(key, default(TValue));
		}

		/// <summary>Тип данных значения перечисления из DataTypeAttribute; без атрибута - defaultValue.</summary>
		public static DataType? GetEnumDataType(this Enum value, DataType? defaultValue = null)
		{
			var attribute = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(f => Equals(f.GetValue(null), value))
				.Select(f => f.GetCustomAttribute<DataTypeAttribute>())
				.FirstOrDefault(f => f != null);
			return attribute != null ? attribute.DataType : defaultValue;
		}
	}
}
