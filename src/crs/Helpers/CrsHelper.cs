using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text.RegularExpressions;
using NLog;

namespace crs.Helpers
{
	/// <summary>Общие вспомогательные методы: журнал и коллекции.</summary>
	public static partial class CrsHelper
	{
		public static void WriteEntry(this ILogger logger, string message)
		{
			logger.Info(message);
		}

		public static void WriteException(this ILogger logger, Exception exception, string message = null)
		{
			logger.Error(exception, message ?? exception.Message);
		}

		public static void FlushLog()
		{
			LogManager.Flush();
		}

		public static HashSet<T> CrsToHashSet<T>(this IEnumerable<T> source)
		{
			return new HashSet<T>(source);
		}

		public static TValue CrsGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : defaultValue;
		}

		/// <summary>Сравнение с шаблоном по правилам оператора Like: * - любые символы, ? - один, # - цифра.</summary>
		public static bool CrsVbLike(string value, string pattern)
		{
			var regex = "^" + Regex.Replace(Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", "."), "#", @"\d") + "$";
			return value != null && Regex.IsMatch(value, regex);
		}

		/// <summary>Имя значения перечисления из DisplayAttribute (краткое или полное), иначе имя члена.</summary>
		public static string GetEnumDisplayName(this Enum value, bool shortName = false)
		{
			var display = GetEnumDisplayAttribute(value);
			if (display == null)
				return value.ToString();
			return (shortName ? display.GetShortName() : null) ?? display.GetName() ?? value.ToString();
		}

		/// <summary>DisplayAttribute значения перечисления; у синонимов (имен одного значения) - тот, что его несет.</summary>
		internal static DisplayAttribute GetEnumDisplayAttribute(Enum value)
		{
			return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(f => Equals(f.GetValue(null), value))
				.Select(f => f.GetCustomAttribute<DisplayAttribute>())
				.FirstOrDefault(f => f != null);
		}
	}
}
