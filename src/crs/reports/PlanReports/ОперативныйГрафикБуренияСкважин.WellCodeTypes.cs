/*
 * Turns well-kind ids into text from _refWellKindDictionary and numbers the distinct kinds found
 * in a plan's wells, so each kind gets a description and a position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.model.Reports;
using Oracle.ManagedDataAccess.Client;

namespace crs.reports.PlanReports
{
	internal sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
	{
		private string GetWellCodeTypeDescription(Guid? wellKind, bool fullDescr = true)
		{
			// A missing kind gives an empty string; so does an id absent from the dictionary.
			if (!wellKind.HasValue)
			{
				return "";
			}

			if (_refWellKindDictionary.ContainsKey(wellKind.Value))
			{
				if (fullDescr)
				{
					return _refWellKindDictionary[wellKind.Value].value;
				}
				return _refWellKindDictionary[wellKind.Value].abbrValue;
			}

			return "";
		}

		/// <summary>
		/// Missing or unknown kinds all collapse into the single key Guid.Empty.
		/// </summary>
		private IDictionary<Guid, Tuple<string, int>> GetDictionaryWellCodeType(crs.Api.PlanWellInfo[] wells)
		{
			var infos = wells.Select(f =>
			{
				if (!f.DpWellKind.HasValue)
					return Guid.Empty;
				if (!_refWellKindDictionary.ContainsKey(f.DpWellKind.Value))
					return Guid.Empty;

				// The Горизонтальная kind is merged into горизонтальная so both share one entry.
				if (f.DpWellKind.Value== ref_well_kind.Горизонтальная)
				{
					return ref_well_kind.горизонтальная;
				}

				return f.DpWellKind.Value;
			}).Distinct();
			
			// The index is each kind's position in first-appearance order, because Distinct keeps
			// the first occurrence.
			return infos
				.Select((f, i) => new Tuple<Guid, Tuple<string, int>>(f,new Tuple<string, int>(GetWellCodeTypeDescription(f),i))) 
				.ToDictionary(f => f.Item1, v => v.Item2);
		}
	}
}
