/*
 * Helpers for spreadsheet reports. It splits the letter part from a cell reference, converts a
 * 1-based column number to letters, and holds fixed label tables indexed by number or keyed by
 * company id.
 */
using System;
using System.Collections.Generic;

namespace crs.reports {
	static class Help {

		/// <summary>
		/// Collects letters up to the first digit and skips other characters, so "AB12" gives "AB".
		/// A null string throws when the loop starts.
		/// </summary>
		public static string GetStringPart(string str) {
			var res = "";
			foreach (var c in str) {
				if (Char.IsLetter(c)) {
					res += c.ToString();
				} else if (Char.IsDigit(c)) {
					break;
				}
			}
			return res;
		}

		/// <summary>
		/// Uses bijective base 26, whose digits run from 1 to 26 (A to Z) with no zero. A remainder
		/// of 0 therefore becomes Z and borrows one from the next place. For example, 28 gives B
		/// then A, so "AB"; 52 gives Z, then (52-26)/26 = 1 gives A, so "AZ". Zero or a negative
		/// number returns an empty string.
		/// </summary>
		public static string GetColumnByNumber(int num) {
			if (num > 0) {
				string columnName = "";
				while (num > 26) {
					var modulo = num % 26;
					if (modulo == 0) {
						modulo = 26;
					}
					var letter = (char)(modulo + 64);
					num = (num - modulo) / 26;
					columnName = letter.ToString() + columnName;
				}
				if (num <= 26) {
					var letter = (char)(num + 64);
					columnName = letter.ToString() + columnName;
				}
				return columnName;
			}
			return "";
		}

		public const String NoName = "(нет информации)";

		/// <summary>
		/// Index 0 is a placeholder, so month numbers 1 to 12 index the array directly. The four
		/// month arrays differ only in word form and capitalisation.
		/// </summary>
		public static String[] MonthNames = new String[] {
			"Неизвестно", "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь",
			"Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь"};

		public static String[] InMonthNames = new String[] {
			"Неизвестно", "Январе", "Феврале", "Марте", "Апреле", "Мае", "Июне",
			"Июле", "Августе", "Сентябре", "Октябре", "Ноябре", "Декабре"};

		public static String[] ByMonthNames = new String[] {
			"Неизвестно", "Января", "Февраля", "Марта", "Апреля", "Мая", "Июня",
			"Июля", "Августа", "Сентября", "Октября", "Ноября", "Декабря"};

		public static String[] monthnames = new String[] {
			"Неизвестно", "январь", "февраль", "март", "апрель", "май", "июнь",
			"июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"};

		/// <summary>
		/// These description tables are indexed from 0 by a numeric code, and a code past the end
		/// throws.
		/// </summary>
		public static String[] ProfileTypeDescr = new String[] {
			"ГС", "ННС", "Газовые"
		};

		public static String[] GeoTargetDescr = new String[] {
			"-", "Бажен", "Юра", "Палеозой"
		};

		public static String[] CategoryTypeDescr = new String[] {
			"Прочие",
			"Нефтяные",
			"Газовые",
			"Водозаборные",
			"Нагнетающие"
		};

		public static String[] DrillTypeDescr = new String[] { "ЭБ", "ЗБС", "ПРБ" };

		/// <summary>
		/// Company ids mapped to display labels; using the indexer with an id not listed throws.
		/// </summary>
		public static readonly Dictionary<Guid, string> Dzos = new Dictionary<Guid, string> { { Crs.Db.Integration.Smb.company.PeldaniaМуравленко, "PELDEREN-МН" }, { Crs.Db.Integration.Smb.company.PeldaniaRenvanex, "PELDEREN-ННГ" }, { Crs.Db.Integration.Smb.company.PeldaniaХантос, "PELDEREN-Valdefen" }, 
			{ Crs.Db.Integration.Smb.company.PeldaniaВосток, "PELDEREN-Восток" }, { Crs.Db.Integration.Smb.company.PeldaniaОренбург, "PELDEREN-Оренбург" } };
		public static readonly Dictionary<Guid, string> Dkps = new Dictionary<Guid, string> { { Crs.Db.Integration.Smb.company.PeldaniaНовыйПорт, "PELDEREN-Новый порт" } };
	}
}
