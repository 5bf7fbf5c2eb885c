/*
 * Checks the operative report: one full build over three months for two companies, then the
 * quarter column merge and the finished-well and lost-time collectors on their own. Profile, Well
 * and Incident insert profile types, wells with actual and planned drilling dates, optional plan
 * NPV shares and lost-time incidents, recording ids in lists. Each database test calls CleanUp in
 * finally to delete them. Report cells are read as text and parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.reports;
using crs.reports.FactReports;
using crs.reports.FactReports.OperationReportDateChecker;
using crs.reports.FactReports.OperativeReportPrimitives;
using Crs.Db;
using LinqToDB;
using Xunit;

namespace crs.Tests
{
	[Collection("db")]
	public class OperativeReportTests
	{
		/// <summary>
		/// Ids the insert helpers collect for CleanUp; the class has no Dispose, so each test calls
		/// CleanUp itself.
		/// </summary>
		readonly List<Guid> _wells = new List<Guid>();
		readonly List<Guid> _profiles = new List<Guid>();

		Guid Profile(CrsContext ctx, string value)
		{
			var id = Guid.NewGuid();
			ctx.Insert(new CRS_ref_profile_type { dbid = id, value = value });
			_profiles.Add(id);
			return id;
		}

		/// <summary>
		/// planNpv, when given, adds a CRS_ref_well row keyed by the GTM id with the planned
		/// lost-time share in percent: 10 shows as the plan NPV of 10 and cuts 20 planned days to
		/// 18.
		/// </summary>
		Guid Well(CrsContext ctx, string dzo, Guid company, Guid profile, string begin, string end, string planBegin, string planEnd, float? planNpv = null)
		{
			// Null text maps to a null date, for wells still drilling or with no plan.
			DateTime? D(string s) => s == null ? (DateTime?)null : DateTime.Parse(s, CultureInfo.InvariantCulture);
			var id = Guid.NewGuid();
			ctx.Insert(new CRS_smb_well
			{
				uidSmbGtm = id, dzoName = dzo, uidSmbCompany = company, uidProfileType = profile,
				drillBeginActual = D(begin), drillEndActual = D(end), drillBeginPlanned = D(planBegin), drillEndPlanned = D(planEnd),
			});
			if (planNpv != null)
				ctx.Insert(new CRS_ref_well { uidWSWell = id, planNPV = planNpv });
			_wells.Add(id);
			return id;
		}

		/// <summary>An incident of lost time on the well's phase (the phase id is the well's GTM id).</summary>
		static void Incident(CrsContext ctx, Guid well, string begin, string end)
		{
			// One id serves as complex, stage and incident id, so CleanUp can delete all three by
			// the complex ids it finds for the wells.
			var stage = Guid.NewGuid();
			ctx.Insert(new wsr_complex { dbid = stage, uidWellPhase = well });
			ctx.Insert(new wsr_stage { dbid = stage, uidComplex = stage });
			ctx.Insert(new wsr_losttime_incident
			{
				dbid = stage, uidStage = stage, uidReason = Guid.NewGuid(),
				timeBegin = DateTime.Parse(begin, CultureInfo.InvariantCulture), timeEnd = DateTime.Parse(end, CultureInfo.InvariantCulture),
			});
		}

		void CleanUp()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// Complex ids are read first, while the complexes still exist; incidents and
				// stages go before the complexes.
				var stages = ctx.GetTable<wsr_complex>().Where(f => _wells.Contains(f.uidWellPhase)).Select(f => f.dbid).ToArray();
				ctx.wsr_losttime_incident.Where(f => stages.Contains(f.dbid)).Delete();
				ctx.GetTable<wsr_stage>().Where(f => stages.Contains(f.dbid)).Delete();
				ctx.GetTable<wsr_complex>().Where(f => stages.Contains(f.dbid)).Delete();
				ctx.CRS_ref_well.Where(f => _wells.Contains(f.uidWSWell)).Delete();
				ctx.CRS_smb_well.Where(f => _wells.Contains(f.uidSmbGtm)).Delete();
				ctx.GetTable<CRS_ref_profile_type>().Where(f => _profiles.Contains(f.dbid)).Delete();
			}
		}

		/// <summary>
		/// A missing cell throws KeyNotFoundException and fails the test.
		/// </summary>
		static double Num(Dictionary<string, string> cells, string cell) => double.Parse(cells[cell], CultureInfo.InvariantCulture);

		[Fact]
		public void BuildWritesTheTotalAndASheetPerDzoWithNpvDrillingTimeFinishedWellsAndRigsByMonth()
		{
			Guid a = Guid.NewGuid(), b = Guid.NewGuid();
			try
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					Guid nns = Profile(ctx, "ННС"), gs = Profile(ctx, "ГС");
					// W1 plans 3 to 23 January with a 10 % plan NPV; W2 plans 1 February to 2
					// March with 20 %; W3 has no plan NPV.
					var w1 = Well(ctx, "ДЗО А", a, nns, "2024-01-05", "2024-01-25", "2024-01-03", "2024-01-23", 10);
					Well(ctx, "ДЗО А", a, gs, "2024-02-01", "2024-02-21", "2024-02-01", "2024-03-02", 20);
					var w3 = Well(ctx, "ДЗО Б", b, nns, "2024-01-10", "2024-03-10", "2024-01-10", "2024-02-28");
					// Still drilling: the report takes only wells with an actual drilling end.
					Well(ctx, "ДЗО Б", b, nns, "2024-01-15", null, "2024-01-15", "2024-03-20");
					// 24 h lost for W1 in January, 48 h for W3 in February.
					Incident(ctx, w1, "2024-01-10", "2024-01-11");
					Incident(ctx, w3, "2024-02-01", "2024-02-03");
				}
				// Both companies over the first quarter of 2024.
				var info = CrsReportHelper.CreateCrsReport(new ReportData
				{
					ReportID = CrsReportHelper.OperativeReportGuid, DateFrom = new DateTime(2024, 1, 1), InclusiveDateTo = new DateTime(2024, 3, 31),
					ObjectsType = v_company_structure.company, Objects = new[] { a, b },
				}, "tester");

				var total = Xlsx.Cells(info.Body, 1, out var totalName);
				var dzoA = Xlsx.Cells(info.Body, 2, out var nameA);
				var dzoB = Xlsx.Cells(info.Body, 3, out var nameB);
				// Sheet 1 is the total, then one sheet per DZO.
				Assert.Equal(new[] { "Сводный итог", "ДЗО А", "ДЗО Б" }, new[] { totalName, nameA, nameB });
				// Blocks of four columns: January, February, its 2-month total, March, 3-month total, 1st quarter.
				Assert.Equal(new[] { "01.01.2024", "01.02.2024", "2 мес", "01.03.2024", "3 мес", "1 кв" },
					new[] { "B2", "F2", "J2", "N2", "R2", "V2" }.Select(f => total[f]));

				// NPV share, ННС (row 6), plan then fact: W1 in January drilled 480 h, 24 h lost; W3 in February 696 h, 48 h lost.
				Assert.Equal(new[] { 10, 5.0 }, new[] { Num(dzoA, "B6"), Num(dzoA, "C6") });
				// In each block the first column is plan and the second fact; G is February's
				// fact: 48 of 696 h is about 6.897 %.
				Assert.Equal(48 / 696.0 * 100, Num(dzoB, "G6"), 4);
				// January fact over both DZOs: W1's 480 h plus W3's 528 h from 10 January on, with
				// 24 h lost.
				Assert.Equal(24 / (480 + 528.0) * 100, Num(total, "C6"), 4);
				// The 2-month fact adds January's 1008 h and February's 696 h against 72 h lost.
				Assert.Equal(72 / (1008 + 696.0) * 100, Num(total, "K6"), 4);
				// Drilling days without lost time (rows 12 ННС, 13 ГС): plan W1 20 d less 10 %, W2 30 d less 20 %.
				Assert.Equal(new[] { 18, 19.0 }, new[] { Num(dzoA, "B12"), Num(dzoA, "C12") });
				// W1's fact of 19 is its 20 actual days less 1 lost day; W2's plan is 30 days less
				// 20 % = 24, its fact 20 days with no loss.
				Assert.Equal(new[] { 24, 20.0 }, new[] { Num(dzoA, "F13"), Num(dzoA, "G13") });
				// 58 is W3's 60 days, 10 January to 10 March, less 2 lost days, shown in the
				// January column, the month W3 began.
				Assert.Equal(58, Num(dzoB, "C12"));
				// Finished wells (rows 17, 18): W1 in January, W2 in February (planned in March), W3 in March.
				Assert.Equal(new[] { 1, 1.0 }, new[] { Num(dzoA, "B17"), Num(dzoA, "C17") });
				// W2 was planned to end on 2 March, so February's plan count is 0.
				Assert.Equal(new[] { 0, 1.0 }, new[] { Num(dzoA, "F18"), Num(dzoA, "G18") });
				// O is March's fact column, the month W3 ended.
				Assert.Equal(1, Num(dzoB, "O17"));
				// Rigs (row 22): W1 and W3 drill together in January; the 2-month total averages 2 and 1.
				Assert.Equal(new[] { 2, 2, 1.5 }, new[] { Num(total, "B22"), Num(total, "C22"), Num(total, "K22") });
				// DZO Б has only W3 drilling in January.
				Assert.Equal(1, Num(dzoB, "C22"));
			}
			finally
			{
				CleanUp();
			}
		}

		[Fact]
		public void QuarterColumnTakesOnlyTheMonthsOfItsOwnYear()
		{
			// A March month column for the given year holding one finished NNS fact.
			OperativeReportDataColumn Month(int year, float finished)
			{
				var column = new OperativeReportDataColumn(new DateTime(year, 3, 1), OperativeReportColumnType.Common);
				var group = new OperativeReportMarkGroup(OperativeReportMarkGroupType.FinishedWells);
				group.Rows.Add(OperativeReportDataRowGroups.NNS, new OperativeReportDataCol { Fact = finished });
				column.MarkGroups.Add(group);
				return column;
			}

			// Two March columns a year apart; the checker adds the quarter columns.
			var columns = new QuarterDateChecker().CheckAndUpdate(new List<OperativeReportDataColumn> { Month(2023, 2), Month(2024, 3) });

			var quarters = columns.Where(f => f.ColumnType == OperativeReportColumnType.Quarter).ToArray();
			// Each quarter takes only its own year's March: 2 and 3, not 5.
			Assert.Equal(new float?[] { 2, 3 }, quarters.Select(q => q.MarkGroups
				.Single(g => g.Type == OperativeReportMarkGroupType.FinishedWells).Rows[OperativeReportDataRowGroups.NNS].Fact));
		}

		[Fact]
		public void FinishedWellsCountFromTheFirstDayUpToButNotIncludingTheFinalDate()
		{
			var company = Guid.NewGuid();
			try
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					var nns = Profile(ctx, "ННС");
					// Its actual end of 1 January, the first day, counts, and its plan end of 31
					// January 23:00 falls inside.
					Well(ctx, "ДЗО", company, nns, "2023-12-01", "2024-01-01", "2023-12-01", "2024-01-31T23:00:00");
					// Ends on 1 February, the exclusive final date, so neither its actual nor its
					// plan end counts.
					Well(ctx, "ДЗО", company, nns, "2024-01-05", "2024-02-01", "2024-01-05", "2024-02-01");
					var wells = ctx.CRS_smb_well.Where(f => f.uidSmbCompany == company);

					var data = new FinishedWellDataCollector().GetData(wells, new DateTime(2024, 1, 1), new DateTime(2024, 2, 1));

					// One entry each, dated the first of January.
					Assert.Equal(new[] { new DateTime(2024, 1, 1) }, data.Fact.Select(f => f.Begin.Value));
					Assert.Equal(new[] { new DateTime(2024, 1, 1) }, data.Plan.Select(f => f.Begin.Value));
				}
			}
			finally
			{
				CleanUp();
			}
		}

		[Fact]
		public void LostTimeAndWorkAreSplitAtTheMonthBoundary()
		{
			var company = Guid.NewGuid();
			try
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					// A ГС well drilling 31 January to 2 February with no plan dates.
					var well = Well(ctx, "ДЗО", company, Profile(ctx, "ГС"), "2024-01-31", "2024-02-02", null, null);
					// 12 h of lost time on 31 January and 6 h on 1 February.
					Incident(ctx, well, "2024-01-31T12:00:00", "2024-02-01T06:00:00");
					var wells = ctx.CRS_smb_well.Where(f => f.uidSmbCompany == company);

					var data = new NpvDataCollector().GetData(ctx, wells, new DateTime(2024, 1, 1), new DateTime(2024, 3, 1));

					// The incident is split at midnight into 12 h and 6 h.
					Assert.Equal(new[] { 12f, 6f }, data.Fact.OrderBy(f => f.Begin).Select(f => f.Value));
					// FactBase equals each month's drilled hours less its lost ones: 24 − 12 = 12
					// in January, 24 − 6 = 18 in February.
					Assert.Equal(new[] { 12f, 18f }, data.FactBase.OrderBy(f => f.Begin).Select(f => f.Value));
				}
			}
			finally
			{
				CleanUp();
			}
		}
	}
}
