/*
 * Copies well data from the database read through oisCtx into the one written through crsCtx.
 * LoadNewOisWells opens both connections and runs RefreshOisWells, RefreshOisWellLayers and
 * RefreshOisGosplan in that order, each inside CrsHelper.SafeExecute. The three steps share the
 * two connections, the identity and the updatedRows counter, and each step adds its row count to
 * that counter. RefreshOisWells first builds wellbore rows using one state query per wellbore,
 * then loads well rows and fills them from three in-memory lookups. The layer step replaces its
 * whole table, and the plan step sends its rows through FastInsertOrUpdateBatch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text;

using BLToolkit.Data;
using CodeJam;

using crs.Common;
using crs.Helpers;

using Crs.Db;
using Crs.Db.Integration.Smb;

using LinqToDB;
using LinqToDB.Data;

using NLog;

using Oracle.ManagedDataAccess.Client;

using static Crs.Db.CeresModule;

namespace smb2crs
{
	public static partial class Smb2CrsHelper
    {
        /// <summary>
        /// Runs in two passes. The first builds a TblOisWellbore for each qualifying wellbore and
        /// sends the batch. The second reads every well as TblOisWell, fills its exploration, vnr
        /// and enter dates from three lookups, and sends that batch.
        /// </summary>
        private static void RefreshOisWells(DbManager oisCtx, DataConnection crsCtx, IIdentity identity, ref int updatedRows)
		{
			// These are the state codes whose earliest record, ordered by dz_1, supplies a
			// wellbore's exploration start and end. The second pass queries the same six codes in
			// SQL.
			var cOswoenie = new[] { "SS0003", "SS0004", "SS0024", "SS0025", "SS0026", "SS0027" };

			// Returns one row per wellbore with a non-zero ZB2_1, limited to wells that have a
			// FOND row with the given D2_1.
			var sql = @"SELECT 
    s.sk_1, 
	GetNE(s.ms_1) ln, 
	(s.KS_1 || s.LK_1) cn, 
    --br.SK_STV_1,
    br.ZB2_1,
    br.DZ_1,
    --br.TZ_1,
    br.D2_1,
    --br.T2_1,
    br.DN_1,
    br.DB_1,
    br.PRBUR_1,
    br.S1_1
    --br.*
FROM 
    SPSKV s, spskv_bore br, FOND XR
WHERE 
    XR.SK_1 = S.SK_1 
    AND XR.D2_1 = 99999999 
    AND br.SK_1 = S.SK_1 
    AND br.ZB2_1 <> 0
    --AND s.sk_1 = 3130120800
";

			// The whole result is held in memory, and the loop below issues one SOST query for
			// each row.
			var totalSkvRows = oisCtx.SetCommand(sql).ExecuteDataTable().Rows;

			var totalSkvToArchive = new List<TblOisWellbore>();
			foreach (DataRow skvRow in totalSkvRows)
			{
				var wellId = skvRow["sk_1"].ToString();
				var wellLocality = skvRow["ln"].ToString();
				var wellClusterId = skvRow["cn"].ToString();
				var wellboreDateNeft = skvRow["dz_1"].ToString();

				// An empty or non-numeric DZ_1 gives no start date, so the row is skipped before its
				// states are queried.
				var skWellboreUseBegin = ParseOisDate(int.TryParse(wellboreDateNeft, out var wellboreDateNeftValue) ? wellboreDateNeftValue : (int?)null);

				if (skWellboreUseBegin == null)
				{
					continue;
				}

				// The parameters bind wellId and the raw DZ_1 text, so only states dated on or
				// after the wellbore start are returned.
				var sql1 = @"SELECT 
    st.* 
FROM 
    SOST st 
WHERE 
    st.sk_1 = :wellId 
    AND st.ss_1 IN 
    (
        'SS0001', -- в работе
        'SS0003', -- в ожидании освоения
        'SS0004', -- в освоении
        'SS0024', -- ожидание освоения текущего года
        'SS0025', -- освоение текущего года
        'SS0026', -- ожидание освоения прошлых лет
        'SS0027'  -- освоение прошлых лет
    )
    AND st.dz_1 >= :dateNeft";

				var wellCond1 = oisCtx.SetCommand(sql1,
						oisCtx.Parameter(":wellId", wellId),
						oisCtx.Parameter(":dateNeft", wellboreDateNeft))
					.ExecuteDataTable().AsEnumerable().ToArray();

				// This takes the earliest development state by dz_1. Example: rows SS0004 dated
				// 2015-03-01 and SS0003 dated 2014-01-10 give the SS0003 row, and its dz_1 and
				// d2_1 become the exploration start and end. int.Parse expects every matched row
				// to have numeric dz_1 and d2_1, and this query runs outside the try block below.
				var skExploitationBegin = wellCond1.Where(f => cOswoenie.Contains(f["ss_1"].ToString()))
					.Select(f => new { dz_1 = ParseOisDate(int.Parse(f["dz_1"].ToString())), d2_1 = ParseOisDate(int.Parse(f["d2_1"].ToString())) })
					.OrderBy(f => f.dz_1)
					.FirstOrDefault();

				// The earliest SS0001 state date becomes exploitationTimeBegin. With no such
				// state, FirstOrDefault yields null and the field is left null.
				var skWellboreUseBeginMin = wellCond1.Where(f => f["ss_1"].ToString() == "SS0001")
					.Select(f => ParseOisDate(int.Parse(f["dz_1"].ToString())))
					.OrderBy(f => f)
					.FirstOrDefault();

				// If ZB2_1, DN_1 or DB_1 is not an integer, int.Parse throws before Add, so that
				// wellbore is left out of the batch.
				try
				{
					var tblOisWellbore = new TblOisWellbore
					{
						wellId = wellId,
						wellboreNum = int.Parse(skvRow["ZB2_1"].ToString()),
						wellboreUseTimeBegin = skWellboreUseBegin.Value,
						wellboreDrillTimeBegin = ParseOisDate(int.Parse(skvRow["DN_1"].ToString())),
						wellboreDrillTimeEnd = ParseOisDate(int.Parse(skvRow["DB_1"].ToString())),
						exploitationTimeBegin = skWellboreUseBeginMin
					};

					if (skExploitationBegin != null)
					{
						tblOisWellbore.explorationTimeBegin = skExploitationBegin.dz_1;
						tblOisWellbore.explorationTimeEnd = skExploitationBegin.d2_1;
					}

					totalSkvToArchive.Add(tblOisWellbore);

					var wellboreDate2 = skvRow["D2_1"];
					// A DataRow returns DBNull rather than null for an empty column, so both are
					// treated as an open wellbore without an end date.
					if (wellboreDate2 != null && wellboreDate2 != DBNull.Value)
					{
						tblOisWellbore.wellboreUseTimeEnd = ParseOisDate(int.Parse(wellboreDate2.ToString()));
					}

					tblOisWellbore.wellGeoNum = skvRow["S1_1"].ToString();
				}
				catch (Exception ex3)
				{
				}
			}

			// This adds the number of wellbore objects built, not a count reported by the batch
			// call.
			updatedRows += totalSkvToArchive.Count;
			// The well id, wellbore number and use start together form the key selector passed for
			// the wellbore batch.
			FastInsertOrUpdateBatch(crsCtx, totalSkvToArchive,
				f => new { f.wellId, f.wellboreNum, f.wellboreUseTimeBegin },
				identity,
				false);

			// Returns one row per matching well. The SQL aliases match TblOisWell properties,
			// which is how ExecuteList maps them.
			sql = @"SELECT 
	s.sk_1 wellId, 
	(s.KS_1 || s.LK_1) clusterId, 
	s.ms_1 localityId, 
	GetNE(s.ms_1) localityName, 
	(s.KS_1 || s.LK_1) clusterName, 
	s.s1_1 wellName, 
    s.om_1 dzoId, 
    GetNE(s.om_1) dzoName, 

	s.pr_1 Predpriyatie, 
    s.om_1 Obedinenie, 
	--s.pr_1 Predpriyatie, 
	s.zx_1 Tseh, 
	s.KS_1 KustNomer, 
	s.LK_1 KustLitera, 
	s.ra_1 Rayon, 
	s.dn_1 NachaloBurenia,
	s.db_1 OkonchanieBurenia, 
	S.st2_1 LizenzionnyiyUchastok, 
    S.DZ_1 DataVvodaVOsnovnyeFondy,
	xr.XR_1 HarakterRaboty, 
    GetNE(xr.XR_1),
	xr.dz_1 DataNachalaRabotyPoHarakteru
FROM 
	SPSKV s, FOND XR
WHERE 
	XR.SK_1=S.SK_1 AND XR.D2_1=99999999
";

			// The well list is loaded in full. The three lookups below are also built in memory,
			// so the loop makes no further queries.
			var totalDataTable = oisCtx.SetCommand(sql).ExecuteList<TblOisWell>();

			Log.WriteEntry("oisWells");

			sql = @"
SELECT 
    sk_1, 
    dz_1, 
    d2_1 
FROM 
    sost 
WHERE 
    1 = 1
    AND ss_1 IN ('SS0024', 'SS0025', 'SS0026', 'SS0027', 'SS0003', 'SS0004')
    AND dz_1 > 20130101";

			// Keys are sk_1 formatted with the invariant culture, so they match the string wellId
			// used to index the lookup. A well with no rows gets an empty group, and
			// FirstOrDefault then returns null.
			var wellsInOswoenie = oisCtx.SetCommand(sql).ExecuteDataTable().Rows.Cast<DataRow>()
				.ToLookup(f => f.Field<long>("sk_1").ToString(CultureInfo.InvariantCulture), f => new { dz_1 = ParseOisDate(f.Field<int?>("dz_1")), d2_1 = ParseOisDate(f.Field<int?>("d2_1")) });

			Log.WriteEntry("wellsInOswoenie");

			sql = @"SELECT 
    sk_1, 
    dz_1, 
    d2_1 
FROM 
    sost 
WHERE 
    1 = 1
    AND ss_1='SS0002' 
    AND r3_1='SS0101' 
    AND dz_1 > 20130101
ORDER BY 
    sk_1, 
    dz_1";

			// Keyed the same way as wellsInOswoenie, over SS0002 states with r3_1 equal to SS0101.
			// The loop sorts each group again, so it does not depend on the SQL order.
			var wellsInVnr = oisCtx.SetCommand(sql).ExecuteDataTable().Rows.Cast<DataRow>()
				.ToLookup(
					f => f.Field<long>("sk_1").ToString(CultureInfo.InvariantCulture),
					f => new { dz_1 = ParseOisDate(f.Field<int?>("dz_1")), d2_1 = ParseOisDate(f.Field<int?>("d2_1")) });
			Log.WriteEntry("wellsInVnr");

			sql = "SELECT sk_1, vn_1, vx_1 FROM fond WHERE VX_1 <> 0 ORDER BY sk_1, dz_1";
			// For each well, this keeps the vn_1 and vx_1 pair from every FOND row with a non-zero
			// VX_1.
			var enteredWells = oisCtx.SetCommand(sql).ExecuteDataTable().Rows.Cast<DataRow>()
				.ToLookup(f => f.Field<long>("sk_1").ToString(CultureInfo.InvariantCulture), f => new { vn_1 = ParseOisDate(f.Field<int?>("vn_1")), vx_1 = ParseOisDate(f.Field<int?>("vx_1")) });
			Log.WriteEntry("enteredWells");

			var existingWellbores = crsCtx.GetTable<TblOisWellbore>().Where(f => f.exploitationTimeBegin != null)
				.ToLookup(f => f.wellId);

			foreach (var oisWell in totalDataTable)
			{
				// Each enrichment runs in its own SafeExecute with TraceEventType.Error and no
				// error builder. A failure in one still lets the other two run for that well, and
				// the loop moves on to later wells.
				CrsHelper.SafeExecute(() =>
				{
					// The earliest development state after the SQL cutoff sets
					// explorationTimeBegin and explorationTimeEnd. A well with no such state keeps
					// whatever ExecuteList mapped.
					var skExploitationBegin = wellsInOswoenie[oisWell.wellId]
						.OrderBy(f => f.dz_1)
						.FirstOrDefault();

					if (skExploitationBegin != null)
					{
						oisWell.explorationTimeBegin = skExploitationBegin.dz_1;
						oisWell.explorationTimeEnd = skExploitationBegin.d2_1;
					}
				}, TraceEventType.Error, null);

				CrsHelper.SafeExecute(() =>
				{
					// The earliest matching SS0002 state sets vnrTimeBegin and vnrTimeEnd.
					var skChangeWellboreToProd = wellsInVnr[oisWell.wellId]
						.OrderBy(f => f.dz_1)
						.FirstOrDefault();

					if (skChangeWellboreToProd != null)
					{
						oisWell.vnrTimeBegin = skChangeWellboreToProd.dz_1;
						oisWell.vnrTimeEnd = skChangeWellboreToProd.d2_1;
					}
				}, TraceEventType.Error, null);

				CrsHelper.SafeExecute(() =>
				{
					// Non-null vn_1 dates are preferred, and vx_1 is used only when every vn_1 is
					// null. Example: vn_1 values null and 2016-05-01 give 2016-05-01. If all vn_1
					// are null and vx_1 holds 2017-02-01, that date is used. If neither column has
					// a date, enterDate is not assigned.
					var skEnterWell = enteredWells[oisWell.wellId].Select(f => f.vn_1).Where(f => f.HasValue).OrderBy(f => f)
						.FirstOrDefault();

					if (skEnterWell == null)
					{
						skEnterWell = enteredWells[oisWell.wellId].Select(f => f.vx_1).Where(f => f.HasValue).OrderBy(f => f)
							.FirstOrDefault();
					}

					if (skEnterWell.HasValue)
					{
						oisWell.enterDate = skEnterWell;
					}
				}, TraceEventType.Error, null);
			}

			// This batch is keyed on wellId alone, unlike the wellbore batch. The count added is
			// the number of wells read.
			FastInsertOrUpdateBatch(crsCtx, totalDataTable, f => f.wellId, identity, false);
			updatedRows += totalDataTable.Count;
		}

		/// <summary>
		/// Загрузка данных по пластам
		/// </summary>
		/// <param name="oisCtx">Подключение к OIS</param>
		/// <param name="crsCtx">Подключение к WELLSITE</param>
		/// <param name="identity">Данные о текущем пользователе</param>
		/// <param name="updatedRows">Счётчик обновлённых строчек</param>
		private static void RefreshOisWellLayers(DbManager oisCtx, DataConnection crsCtx, IIdentity identity, ref int updatedRows)
        {
            // DISTINCT removes repeated well and layer pairs before insert, so each pair becomes
            // one row.
            var totalWellLayers = oisCtx.SetCommand(@"SELECT DISTINCT 
    sk_1 wellId, 
    pl_1 plastId,
    getne(pl_1) plastName 
FROM 
    plast 
ORDER BY 
    sk_1").ExecuteList<TblOisWellPlast>();

            // One timestamp is taken once and passed to InitNew for every inserted row.
            var now = DateTime.Now;
            crsCtx.BeginTransaction();

            // Every existing row is deleted before the inserts, so each run is a full replace. The
            // delete and all inserts are committed together by the same transaction.
            crsCtx.GetTable<TblOisWellPlast>().Delete();
            foreach (TblOisWellPlast e in totalWellLayers)
            {
                // Each row gets a fresh Guid as dbid, so the ids change on every run.
                e.dbid = Guid.NewGuid();
                e.InitNew(now, identity);
                crsCtx.Insert(e);
            }
            crsCtx.CommitTransaction();

            updatedRows += totalWellLayers.Count;
        }

		private static void RefreshOisGosplan(DbManager oisCtx, DataConnection crsCtx, IIdentity identity, ref int updatedRows)
		{
			// Only plan years 2013 and later are read. Most measures are rounded to four decimal
			// places in SQL before they are mapped to TblOisGosplan.
			var totalOisGosplan = oisCtx.SetCommand(@"SELECT 
    OM_1
        ,PR_1
      , MS_1   
      , PL_1  
      , GG_1  
      , DD_1  
      , ROUND(DN_1, 4) as DN_1
      , ROUND(DNP_1, 4) as DNP_1
      , ROUND(DNN_1, 4) as DNN_1
      , ROUND(DNM_1, 4) as DNM_1
      , CHANGE_DATE  
      , CNT_NEW_DOB  
      , CNT_NEW_DOB_OPER  
      , CNT_NEW_DOB_EXPL  
      , ROUND(AVG_DN_NEW, 4) as AVG_DN_NEW
      , ROUND(AVG_TR_NEW , 4) as AVG_TR_NEW 
      , ROUND(CALC_TR_NEW, 4) as CALC_TR_NEW
      , ROUND(CNT_DOB_END_YEAR, 4) as CNT_DOB_END_YEAR 
      , ROUND(CNT_INJ_END_YEAR, 4) as CNT_INJ_END_YEAR
      , CNT_WRK_DOB_END_YEAR  
      , CNT_MECH_SKV  
      , FOND_INJ_END_YEAR  
      , FOND_WRK_INJ_END_YEAR  
      , ROUND(AVG_WRK_QJ, 4) as AVG_WRK_QJ
      , ROUND(AVG_WRK_CHNG_QJ, 4) as AVG_WRK_CHNG_QJ  
      , ROUND(AVG_QJ_NEW, 4) as AVG_QJ_NEW  
      , ROUND(AVG_SO_WRK, 4) as AVG_SO_WRK  
      , ROUND(AVG_SO_CHNG, 4) as AVG_SO_CHNG  
      , ROUND(AVG_SO_NEW, 4) as AVG_SO_NEW  
      , ROUND(AVG_QN_WRK, 4) as AVG_QN_WRK  
      , ROUND(AVG_QN_CHNG, 4) as AVG_QN_CHNG  
      , ROUND(AVG_QV_INJ, 4) as AVG_QV_INJ  
      , ROUND(QJ, 4) as QJ  
      , ROUND(QJ_CHNG, 4) as QJ_CHNG  
      , ROUND(QJ_NEW, 4) as QJ_NEW  
      , ROUND(QJ_MECH, 4) as QJ_MECH  
      , ROUND(QJ_NR, 4) as QJ_NR  
      , ROUND(QN_NR, 4) as QN_NR  
      , ROUND(RA_INJ, 4) as RA_INJ  
      , ROUND(RA_INJ_NR, 4) as RA_INJ_NR  
      , ROUND(COMP_INJ, 4) as COMP_INJ  
      , ROUND(COMP_INJ_NR, 4) as COMP_INJ_NR  
      , ROUND(CNT_EXPL, 4) as CNT_EXPL  
      , ROUND(K_EXPL_N, 4) as K_EXPL_N  
      , ROUND(K_EXPL_INJ, 4) as K_EXPL_INJ  
      , ROUND(K_USED_N, 4) as K_USED_N  
      , ROUND(K_USED_INJ, 4) as K_USED_INJ  
      , ROUND(QJ_PL_YEAR, 4) as QJ_PL_YEAR  
      , ROUND(QJ_PL_NR, 4) as QJ_PL_NR  
      , ROUND(QG_YEAR, 4) as QG_YEAR  
      , ROUND(QG_NR, 4) as QG_NR  
      , ROUND(GF, 4) as GF  
      , ROUND(TR_NEW, 4) as TR_NEW  
      , ROUND(TR_CHNG, 4) as TR_CHNG  
      , ROUND(TR_INJ, 4) as TR_INJ  
      , ROUND(QN_CHNG_OLD, 4) as QN_CHNG_OLD  
      , ROUND(QN_CHNG, 4) as QN_CHNG  
      , ROUND(POW_NEW, 4) as POW_NEW  
      , ROUND(SHIFT_MECH, 4) as SHIFT_MECH  
      , ROUND(TR_NEW_CHNG, 4) as TR_NEW_CHNG  
      , ROUND(CNT_NEW_YEAR, 4) as CNT_NEW_YEAR  
      , ROUND(CNT_NEW_OUT, 4) as CNT_NEW_OUT  
      , ROUND(QN_DOWN, 4) as QN_DOWN  
      , ROUND(QN_DOWN_SO, 4) as QN_DOWN_SO  
      , ROUND(QN_DOWN_QJ, 4) as QN_DOWN_QJ  
      , ROUND(QN_DOWN_FOND, 4) as QN_DOWN_FOND  
      , ROUND(CNT_EXPL_IN, 4) as CNT_EXPL_IN  
      , ROUND(CNT_EXPL_OUT, 4) as CNT_EXPL_OUT  
      , ROUND(CNT_DOB_OUT, 4) as CNT_DOB_OUT  
      , ROUND(CALC_QN_NEW, 4) as CALC_QN_NEW  
      , ROUND(CALC_QN_CHNG, 4) as CALC_QN_CHNG  
      , ROUND(CHNG_QN_CHNG, 4) as CHNG_QN_CHNG  
      , ROUND(PER_CHNG_QN, 4) as PER_CHNG_QN  
      , CNT_INJ_OUT  
      , CNT_DOB_INJ_OUT  
      , CNT_INJ_IN   
      , ROUND(BEG_REC_RES, 4) as BEG_REC_RES  
      , ROUND(BEG_BAL_RES, 4) as BEG_BAL_RES  
      , ROUND(KOEFF_NI, 4) as KOEFF_NI  
      , ROUND(SEL_APP_ZAP, 4) as SEL_APP_ZAP  
      , ROUND(RATE_SEL_APP_ZAP, 4) as RATE_SEL_APP_ZAP  
      , ROUND(RATE_CUR_APP_ZAP, 4) as RATE_CUR_APP_ZAP  
      , ROUND(AVG_DEPTH_HOLE, 4) as AVG_DEPTH_HOLE  
      , ROUND(DRILL_EXPL, 4) as DRILL_EXPL  
      , ROUND(DRILL_EXPL_OIL, 4) as DRILL_EXPL_OIL  
      , ROUND(DRILL_EXPL_OTHERS, 4) as DRILL_EXPL_OTHERS  
      , ROUND(CNT_DOB, 4) as CNT_DOB  
      , ROUND(PROST_CHNG, 4) as PROST_CHNG  
      , ROUND(CNT_N_PROST, 4) as CNT_N_PROST  
      , ROUND(CNT_N_BD, 4) as CNT_N_BD  
      , ROUND(CNT_N_OSV, 4) as CNT_N_OSV  
      , ROUND(CNT_N_KONS, 4) as CNT_N_KONS  
      , ROUND(CNT_NAG_D, 4) as CNT_NAG_D  
      , ROUND(CNT_NAG_PROST, 4) as CNT_NAG_PROST  
      , ROUND(CNT_NAG_BD, 4) as CNT_NAG_BD  
      , ROUND(CNT_NAG_OSV, 4) as CNT_NAG_OSV  
      , ROUND(CNT_NAG_KONS, 4) as CNT_NAG_KONS  
      , ROUND(CNT_GAZ_D, 4) as CNT_GAZ_D  
      , ROUND(CNT_GAZ_PROST, 4) as CNT_GAZ_PROST  
      , ROUND(CNT_GAZ_BD, 4) as CNT_GAZ_BD  
      , ROUND(CNT_GAZ_OSV, 4) as CNT_GAZ_OSV  
      , ROUND(CNT_GAZ_KONS, 4) as CNT_GAZ_KONS  
      , ROUND(CNT_VOD, 4) as CNT_VOD  
      , ROUND(CNT_POGL, 4) as CNT_POGL  
      , ROUND(CNT_LIKV, 4) as CNT_LIKV  
      , ROUND(CNT_KONTR, 4) as CNT_KONTR  
      , ROUND(CNT_KONS, 4) as CNT_KONS  
      , ST2_1 
FROM 
    usoi_int_n01.gosplan 
WHERE 
    GG_1 >= 2013
    --AND dd_1 = 12 
    --AND pl_1 = 'PL0000'
").ExecuteList<TblOisGosplan>();

			var now = DateTime.Now;
			// The batch runs inside a transaction on crsCtx and is committed after the call
			// returns.
			crsCtx.BeginTransaction();
			// These six columns (OM_1, PR_1, MS_1, PL_1, GG_1, DD_1) form the key selector for the
			// plan batch.
			FastInsertOrUpdateBatch(crsCtx, totalOisGosplan, f => new { f.OM_1, f.PR_1, f.MS_1, f.PL_1, f.GG_1, f.DD_1 }, identity, false);
			crsCtx.CommitTransaction();

			updatedRows += totalOisGosplan.Count;
		}

		/// <summary>
		/// Returns true once the three steps have run and their outcome has been logged, even when
		/// a step reported failure. It returns false only when something outside the SafeExecute
		/// calls throws, such as opening a connection.
		/// </summary>
		public static bool LoadNewOisWells(object state)
        {
            var identity = WindowsIdentity.GetCurrent();

            var integrationLogBuilder = new IntegrationLogBuilder(OisServiceAppId, "OIS Production");
            // The builder is flushed once before any work and again in finally, after Success or
            // Fail has been called.
            CrsDataHelper.FlushIntegrationLog(integrationLogBuilder);
            try
            {
                using (var crsCtx = CrsDataHelper.CreateWellsiteContext(null))
                using (var oisCtx = CreateOisConnection())
                {
                    var errors = new StringBuilder();
                    int updatedRows = 0;
                    // The && operator short-circuits, so a step whose SafeExecute returns false
                    // stops the later steps. updatedRows then holds only what the earlier steps
                    // added. All three steps share one errors builder, and its text is written to
                    // the event log below.
                    bool result = CrsHelper.SafeExecute(() => RefreshOisWells(oisCtx, crsCtx, identity, ref updatedRows), TraceEventType.Verbose, errors)
                        && CrsHelper.SafeExecute(() => RefreshOisWellLayers(oisCtx, crsCtx, identity, ref updatedRows), TraceEventType.Verbose, errors)
                        && CrsHelper.SafeExecute(() => RefreshOisGosplan(oisCtx, crsCtx, identity, ref updatedRows), TraceEventType.Verbose, errors);

                    string resultMessage = result ? "[Интеграция] с OIS Production выполнена успешно." : "[Интеграция] с OIS Production выполнена с ошибками.";
                    crs.Helpers.CrsDataHelper.LogEvent(identity, CeresModule.SvcId, CeresModule.SvcName, resultMessage, errors.ToString());

                    // Only a fully successful run reports updatedRows. On failure, the messages
                    // from CrsDataHelper.GetAllMessages are recorded instead.
                    if (result)
                        integrationLogBuilder.Success(updatedRows);
                    else
                        integrationLogBuilder.Fail(CrsDataHelper.GetAllMessages());

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception text appears twice: once in the message and again as the details
                // argument.
                CrsDataHelper.LogEvent(identity, CeresModule.SvcId, CeresModule.SvcName, "[Интеграция] с OIS Production выполнена с ошибками." + Environment.NewLine + ex, ex.ToString());
                CrsHelper.WriteException(Log, ex, ex.ToString());
                integrationLogBuilder.Fail(CrsDataHelper.GetAllMessages());
            }
            finally
            {
                CrsDataHelper.FlushIntegrationLog(integrationLogBuilder);
            }

            return false;
        }
    }
}
