/*
 * Runs the integration jobs against real databases and checks what they write: OIS wells,
 * wellbores, formations and plan rows copied from a PostgreSQL source, SMB facts derived from
 * wellsite activity rows, ERA dates, fracturing and perforation data read from a local Python
 * script, the integration log, and the unlinking of wells from orders. InsertedRows inserts rows
 * and deletes them again on dispose. EraStandIn runs era.py on the configured ERA port with one
 * JSON file per well and stops it afterwards. The OIS tests seed and remove source rows with raw
 * SQL. Rows a job writes that no helper tracks, such as penetration rows and log entries, are
 * deleted explicitly, the log ones by time since _start.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using crs.Helpers;
using Crs.Db;
using LinqToDB;
using LinqToDB.Data;
using smb2crs;
using Xunit;

namespace crs.Tests
{
	/// <summary>InsertedRows a test inserts, deleted again on dispose.</summary>
	sealed class InsertedRows : IDisposable
	{
		/// <summary>
		/// One delete action per inserted row, replayed last-first by Dispose.
		/// </summary>
		readonly List<Action> _undo = new List<Action>();
		/// <summary>
		/// Public so tests query through the same context that inserted the rows; Dispose closes it
		/// only after the deletes.
		/// </summary>
		public readonly CrsContext Db = CrsDataHelper.CreateWellsiteContext();

		public T Add<T>(T row) where T : class
		{
			Db.Insert(row);
			_undo.Add(() => Db.Delete(row));
			return row;
		}

		public void Dispose()
		{
			// Walking backwards undoes the inserts last-first, so a row added after another is
			// deleted before it.
			for (var i = _undo.Count - 1; i >= 0; i--)
				_undo[i]();
			Db.Dispose();
		}
	}

	/// <summary>The ERA stand-in (stubs/era/era.py) serving the given wells' JSON from a temporary folder.</summary>
	sealed class EraStandIn : IDisposable
	{
		readonly Process _process;
		/// <summary>
		/// A fresh folder under the temp path per instance, removed with its files by Dispose.
		/// </summary>
		readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public EraStandIn(int port, IDictionary<Guid, string> wells)
		{
			Directory.CreateDirectory(_folder);
			// Each file is named by the well's upper-case GUID plus .json; the script is given
			// only the folder.
			foreach (var w in wells)
				File.WriteAllText(Path.Combine(_folder, w.Key.ToString().ToUpper() + ".json"), w.Value);
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test binaries' folder until a parent contains stubs/era/era.py.
			while (!File.Exists(Path.Combine(dir, "stubs/era/era.py")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			// The script takes the port and the folder as arguments; stdout is redirected so the
			// next line can wait on it.
			_process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs/era/era.py")}\" {port} \"{_folder}\"") { UseShellExecute = false, RedirectStandardOutput = true });
			// Blocks until the script writes its first line.
			_process.StandardOutput.ReadLine();
			// Then tries to connect up to 50 times, sleeping 100 ms after each refusal, and
			// returns as soon as the port accepts; after about five seconds it stops trying
			// without an error.
			for (var i = 0; i < 50; i++, Thread.Sleep(100))
				try { using (new TcpClient("127.0.0.1", port)) return; } catch (SocketException) { }
		}

		/// <summary>
		/// The port of the EraUrl app setting, so the script listens on the address configured for
		/// ERA.
		/// </summary>
		public static int ConfiguredPort => new Uri(ConfigurationManager.AppSettings["EraUrl"]).Port;

		public void Dispose()
		{
			// Waits for the killed process to exit before deleting the folder it reads.
			_process.Kill();
			_process.WaitForExit();
			Directory.Delete(_folder, true);
		}
	}

	[Collection("db")]
	public class IntegrationJobsTests : IDisposable
	{
		/// <summary>
		/// Dispose and the log assertions treat rows timed at or after this mark as the test's own;
		/// xUnit builds a new instance, and so a new mark, for each test.
		/// </summary>
		readonly DateTime _start = DateTime.Now.AddSeconds(-1);

		/// <summary>Removes the journal rows the jobs wrote (integration log, event log).</summary>
		public void Dispose()
		{
			// Integration log rows are matched by start time only; event log rows also by the
			// service's module id.
			using (var db = CrsDataHelper.CreateWellsiteContext())
				db.GetTable<CRS_integration_log>().Delete(f => f.timeBegin >= _start);
			using (var db = CrsDataHelper.CreateUdpsysContext())
				db.udp_Log.Delete(f => f.timeEvent >= _start && f.uidModule == CeresModule.SvcId);
		}

		/// <summary>
		/// Runs raw SQL on the PostgreSQL database named by the OisProduction connection string, in
		/// a connection disposed right after.
		/// </summary>
		static void Ois(string sql)
		{
			using (var db = new DataConnection(new DataOptions().UsePostgreSQL(ConfigurationManager.ConnectionStrings["OisProduction"].ConnectionString)))
				db.Execute(sql);
		}

		/// <summary>
		/// Source rows for wells 9000000001 and 9000000002, with codes starting with T so DeleteOis
		/// can find them. Dates are yyyymmdd integers, with 0 and 99999999 meaning no date and
		/// 20231350 an impossible one; gosplan has one 2023 row and one 2012 row.
		/// </summary>
		const string OisRows = @"
insert into ne values ('TMS1','Тестовое'),('TOM1','ДО Тест'),('TPL1','Пласт Т');
insert into spskv (sk_1, ms_1, ks_1, lk_1, s1_1, om_1, dn_1, db_1) values (9000000001,'TMS1','7','Б','701','TOM1',20230105,20230301), (9000000002,'TMS1','7','Б','702','TOM1',0,0);
insert into spskv_bore values (9000000001,1,20230301,99999999,20230105,0,'1','701'), (9000000001,2,20231350,99999999,0,0,'1','701');
insert into fond values (9000000001,'TXR',20230401,99999999,20230410,20230411), (9000000002,'TXR',20230501,99999999,0,20230502);
insert into sost values (9000000001,'SS0004','',20230305,99999999), (9000000001,'SS0001','',20230401,99999999), (9000000001,'SS0002','SS0101',20230321,20230331);
insert into plast values (9000000001,'TPL1');
insert into usoi_int_n01.gosplan (om_1,pr_1,ms_1,pl_1,gg_1,dd_1,dn_1,cnt_new_dob) values ('TOM1','TPR1','TMS1','TPL1',2023,12,12.345678,3), ('TOM1','TPR1','TMS1','TPL1',2012,12,1,1);";

		/// <summary>
		/// Removes the seeded source rows and the wellsite rows loaded from them, keyed by ids
		/// above 9000000000 and the TOM1 code.
		/// </summary>
		static void DeleteOis()
		{
			Ois(@"delete from ne where code like 'T%'; delete from spskv where sk_1 > 9000000000; delete from spskv_bore where sk_1 > 9000000000;
delete from fond where sk_1 > 9000000000; delete from sost where sk_1 > 9000000000; delete from plast where sk_1 > 9000000000;
delete from usoi_int_n01.gosplan where om_1 = 'TOM1';");
			using (var db = CrsDataHelper.CreateWellsiteContext())
			{
				// The text prefix 900000000 matches both seeded well ids as stored in the wellsite
				// tables.
				db.CRS_ois_well.Delete(f => f.wellId.StartsWith("900000000"));
				db.CRS_ois_wellbore.Delete(f => f.wellId.StartsWith("900000000"));
				db.GetTable<CRS_ois_well_plast>().Delete(f => f.wellId.StartsWith("900000000"));
				db.GetTable<CRS_ois_gosplan>().Delete(f => f.OM_1 == "TOM1");
			}
		}

		[Fact]
		public void OisLoadMakesWellsWellboresFormationsAndPlanRows()
		{
			Ois(OisRows);
			try
			{
				// The load reports success by returning true.
				Assert.True(Smb2CrsHelper.LoadNewOisWells(null));
				using (var db = CrsDataHelper.CreateWellsiteContext())
				{
					var well = db.CRS_ois_well.Single(f => f.wellId == "9000000001");
					// The cluster joins the parts '7' and 'Б'; locality and DZO names come from
					// the ne rows TMS1 and TOM1.
					Assert.Equal(("7Б", "Тестовое", "701", "ДО Тест"), (well.clusterName, well.localityName, well.wellName, well.dzoName));
					// The drilling start stays the raw yyyymmdd integer.
					Assert.Equal(20230105, well.NachaloBurenia);
					// development, ВНР and entry from the states and the stock; an open end (99999999) is no date
					Assert.Equal(new DateTime(2023, 3, 5), well.explorationTimeBegin);
					Assert.Null(well.explorationTimeEnd);
					// The VNR span is the SS0002 state's 21 to 31 March.
					Assert.Equal((new DateTime(2023, 3, 21), new DateTime(2023, 3, 31)), (well.vnrTimeBegin.Value, well.vnrTimeEnd.Value));
					// 10 April comes from well 1's fond row; well 2 has 0 in the same place.
					Assert.Equal(new DateTime(2023, 4, 10), well.enterDate);
					// without VN_1 the entry is VX_1
					Assert.Equal(new DateTime(2023, 5, 2), db.CRS_ois_well.Single(f => f.wellId == "9000000002").enterDate);

					// the wellbore with an impossible start (20231350) is left out; 0 and 99999999 are no dates
					var bore = db.CRS_ois_wellbore.Single(f => f.wellId == "9000000001");
					// Single also proves the bore starting 20231350 was not loaded.
					Assert.Equal((1, new DateTime(2023, 3, 1)), (bore.wellboreNum, bore.wellboreUseTimeBegin));
					Assert.Equal(new DateTime(2023, 1, 5), bore.wellboreDrillTimeBegin);
					Assert.Null(bore.wellboreDrillTimeEnd);
					Assert.Null(bore.wellboreUseTimeEnd);
					// 1 April is the date both well 1's fond row and its SS0001 state carry.
					Assert.Equal(new DateTime(2023, 4, 1), bore.exploitationTimeBegin);

					Assert.Equal("Пласт Т", db.GetTable<CRS_ois_well_plast>().Single(f => f.wellId == "9000000001").plastName);
					// only the plan from 2013 on
					var plan = db.GetTable<CRS_ois_gosplan>().Single(f => f.OM_1 == "TOM1");
					// DN_1 is rounded to four decimals: 12.345678 becomes 12.3457.
					Assert.Equal((2023, 12.3457m, 3), (plan.GG_1, plan.DN_1.Value, plan.CNT_NEW_DOB.Value));
					// Exactly one log row for the OIS service since _start, marked successful.
					Assert.True(db.GetTable<CRS_integration_log>().Single(f => f.timeBegin >= _start && f.uidApp == CeresModule.OisServiceAppId).isSuccess);
				}
			}
			finally
			{
				DeleteOis();
			}
		}

		[Fact]
		public void OisLoadSkipsAWellboreWithoutAStartAndTakesAnEmptyEndForAnOpenOne()
		{
			// Adds a bore for well 2 with a NULL start and clears d2_1 on both bores of well 1.
			Ois(OisRows + "insert into spskv_bore values (9000000002,1,NULL,99999999,0,0,'1','702'); update spskv_bore set d2_1 = NULL where sk_1 = 9000000001;");
			try
			{
				Assert.True(Smb2CrsHelper.LoadNewOisWells(null));
				using (var db = CrsDataHelper.CreateWellsiteContext())
				{
					var bore = db.CRS_ois_wellbore.Single(f => f.wellId == "9000000001");
					// Well 1's remaining bore still loads and keeps its geo number.
					Assert.Equal("701", bore.wellGeoNum);
					Assert.Null(bore.wellboreUseTimeEnd);
					// Well 2's only bore has no start and is not loaded.
					Assert.False(db.CRS_ois_wellbore.Any(f => f.wellId == "9000000002"));
				}
			}
			finally
			{
				DeleteOis();
			}
		}

		[Fact]
		public void OisReloadUpdatesChangedRowsOnly()
		{
			Ois(OisRows);
			try
			{
				Smb2CrsHelper.LoadNewOisWells(null);
				// Reads a well's timeEditing through a new context on each call, so each read sees
				// the state after the latest load.
				Func<string, DateTime> edited = id =>
				{
					using (var db = CrsDataHelper.CreateWellsiteContext())
						return db.CRS_ois_well.Single(f => f.wellId == id).timeEditing;
				};
				// Marks taken after the first load; the reload must move the first and keep the
				// second.
				DateTime first1 = edited("9000000001"), first2 = edited("9000000002");
				// Only well 1's source row changes between the two loads.
				Ois("update spskv set s1_1 = '701a' where sk_1 = 9000000001");
				Smb2CrsHelper.LoadNewOisWells(null);
				using (var db = CrsDataHelper.CreateWellsiteContext())
					Assert.Equal("701a", db.CRS_ois_well.Single(f => f.wellId == "9000000001").wellName);
				// A later timeEditing shows well 1 was rewritten; an equal one shows well 2 was
				// left alone.
				Assert.True(edited("9000000001") > first1);
				Assert.Equal(first2, edited("9000000002"));
			}
			finally
			{
				DeleteOis();
			}
		}

		[Fact]
		public void SmbLoadFillsTheFactsOfTheWells()
		{
			// Builds a wellsite graph for one GTM: a complex with rig assembly, a main and a pilot
			// bore with drilling work on each, a kickoff on the pilot work, equipment, a mud kind,
			// an SPP posting and an OIS well linked by production id.
			using (var rows = new InsertedRows())
			{
				Guid gtm = Guid.NewGuid(), complex = Guid.NewGuid(), stage = Guid.NewGuid(), mainTrack = Guid.NewGuid(), pilotTrack = Guid.NewGuid();
				Guid mainBore = Guid.NewGuid(), pilotBore = Guid.NewGuid(), drillStage = Guid.NewGuid(), fact = Guid.NewGuid(), activity = Guid.NewGuid();
				Guid drillActivity = Guid.NewGuid(), work1 = Guid.NewGuid(), work2 = Guid.NewGuid(), kickoff = Guid.NewGuid(), equipment = Guid.NewGuid();
				Guid equipmentWork = Guid.NewGuid(), fluid = Guid.NewGuid(), mudKind = Guid.NewGuid();
				// Found through the well's uidProduction, T-SMB; supplies the exploitation begin
				// and the debit.
				rows.Add(new CRS_ois_well { wellId = "T-SMB", enterDate = new DateTime(2023, 4, 1), oilDebitActual = 12.5 });
				rows.Add(new CRS_smb_well { uidSmbGtm = gtm, uidSmbWell = Guid.NewGuid(), uidProduction = "T-SMB", drillBeginActual = new DateTime(2023, 1, 1) });
				// The complex runs 20 to 28 December 2022, before drilling begins on 1 January
				// 2023.
				rows.Add(new wsr_complex { dbid = complex, uidWellPhase = gtm, timeBegin = new DateTime(2022, 12, 20), timeEnd = new DateTime(2022, 12, 28) });
				rows.Add(new wsr_stage { dbid = stage, uidComplex = complex });
				rows.Add(new wsr_rig_position { dbid = Guid.NewGuid(), uidKind = REF_rig_position_kind.МОНТАЖ_БУ, uidComplex = complex });
				rows.Add(new wsr_welltrack { dbid = mainTrack, uidKind = Guid.NewGuid() });
				rows.Add(new wsr_welltrack { dbid = pilotTrack, uidKind = REF_wellbore_kind.ПИЛОТНЫЙ });
				rows.Add(new wsr_wellbore { dbid = mainBore, uidWelltrack = mainTrack });
				// The pilot welltrack is of the ПИЛОТНЫЙ kind, the main one of a random kind; only
				// the pilot bore has a liquidation reason.
				rows.Add(new wsr_wellbore { dbid = pilotBore, uidWelltrack = pilotTrack, uidLiquidationReason = Guid.NewGuid() });
				rows.Add(new wsr_drill_stage { dbid = drillStage, uidStage = stage, uidWelltrack = mainBore });
				rows.Add(new wsr_drill_stage_fact { dbid = fact, uidDrillStage = drillStage });
				rows.Add(new wsr_activity { dbid = activity, timeEnd = new DateTime(2023, 1, 20) });
				rows.Add(new wsr_drill_activity { dbid = drillActivity, uidActivity = activity, uidDrillStageFact = fact });
				// Main work ends at 1500.456; pilot work spans 1100 to 1200.6.
				rows.Add(new wsr_drill_base_work { dbid = work1, uidDrillActivity = drillActivity, uidWellbore = mainBore, penetration = 500.5f, mdStart = 1000, mdFinal = 1500.456 });
				rows.Add(new wsr_drill_base_work { dbid = work2, uidDrillActivity = drillActivity, uidWellbore = pilotBore, penetration = 100.25f, mdStart = 1100, mdFinal = 1200.6 });
				// The Бурение_ЗБС action is attached to the pilot work through the time balance
				// row below.
				rows.Add(new REF_action_specific { dbid = kickoff, uidAction = ref_rational_action.Бурение_ЗБС, uidDetail = Guid.Parse("19BBE453-F338-406A-9FD3-1B5E37E495D2") });
				rows.Add(new wsr_drill_time_balance { dbid = Guid.NewGuid(), uidDrillBaseWork = work2, uidActionSpecific = kickoff });
				rows.Add(new wsr_equipment { dbid = equipment, uidClass = REF_equipment_class.РОТОРНАЯ_УПРАВЛЯЕМАЯ_СИСТЕМА });
				rows.Add(new wsr_equipment_work { dbid = equipmentWork, uidWellPhase = gtm, uidEquipment = equipment });
				rows.Add(new wsr_bha_component { dbid = Guid.NewGuid(), uidEquipmentWork = equipmentWork });
				rows.Add(new wsr_work_fluid { dbid = fluid, uidComplex = complex });
				rows.Add(new wsr_mud_fluid { dbid = Guid.NewGuid(), uidWorkFluid = fluid, uidKind = mudKind });
				rows.Add(new CRS_sap_spp { dbid = Guid.NewGuid(), uidSmbGtm = gtm, uidSpp = "T-SPP" });
				// A posting with the ВмрМонтаж subcategory on the well's SPP element supplies the
				// VMR contractor name.
				rows.Add(new TblSapTransaction { dbid = Guid.NewGuid(), WorkBreakdownStructure = "T-SPP", ContractorName = "Монтажник", calculatedSubCategory = TblSapCalculationSet.ВмрМонтаж, TransactionDate = DateTime.Today });
				try
				{
					Assert.True(Smb2CrsHelper.Load(null));
					// The asserts below trace: 1500.456 rounds to 1500.46 and 1200.6 to 1201, the
					// kickoff depth is the pilot work's mdStart of 1100, and the VMR span ends on
					// 1 January 2023, the drilling begin, not on the complex end of 28 December.
					var well = rows.Db.CRS_smb_well.Single(f => f.uidSmbGtm == gtm);
					// depth of the main bore, the pilot's depth and penetration, the kickoff top
					Assert.Equal((1500.46, 1201.0, 100.25, 1100.0), (well.measuredDepthActual.Value, well.pilotDepthActual.Value, well.pilotPenetrationActual.Value, well.stadyKickoffDepth.Value));
					// rig assembly ends no earlier than drilling begins
					Assert.Equal((new DateTime(2022, 12, 20), new DateTime(2023, 1, 1)), (well.vmrBeginActual.Value, well.vmrEndActual.Value));
					// useRUS follows from the РОТОРНАЯ_УПРАВЛЯЕМАЯ_СИСТЕМА equipment worked on
					// this GTM.
					Assert.True(well.useRUS);
					Assert.False(well.useSVP);
					// mudTypes holds the mud kind id as text.
					Assert.Equal((mudKind.ToString(), "Монтажник"), (well.mudTypes, well.vmrCompanyName));
					// OIS: the well's own dates after drilling
					Assert.Equal((new DateTime(2023, 4, 1), 12.5), (well.exploitationBeginActual.Value, well.debitMassActual.Value));
					// Ordered by total, the pilot's 100.25 comes first.
					var penetration = rows.Db.CRS_smb_well_penetration.Where(f => f.uidSmbGtm == gtm).OrderBy(f => f.total).ToArray();
					// the pilot bore is liquidated for another reason: its penetration is not effective
					Assert.Equal(new float?[] { 100.25f, 500.5f }, penetration.Select(f => f.total));
					Assert.Equal(new float?[] { 0f, 500.5f }, penetration.Select(f => f.effective));
					// Only the pilot row has a drill reason set.
					Assert.Equal(new[] { true, false }, penetration.Select(f => f.drillReason != Guid.Empty));
				}
				finally
				{
					// The load creates these rows, not InsertedRows, so they are deleted here,
					// before the tracked rows go.
					rows.Db.CRS_smb_well_penetration.Delete(f => f.uidSmbGtm == gtm);
				}
			}
		}

		/// <summary>
		/// Filled with Replace, not string.Format, which would throw on the JSON's own braces. The
		/// asserts trace from it: plan VNR 22 February plus 10 days ends 3 March 2024; proppant 40
		/// + 60 = 100 planned and 30.5 + 30 + 45 = 105.5 actual, the trailing semicolon adding
		/// nothing; perforation 10 + 10 (the reversed pair still counts 10) + 0 for the interval
		/// with no end = 20.
		/// </summary>
		const string EraJson = @"{ ""uidSMB"": ""{0}"",
  ""planDevelopBegin"": ""2024-02-05T00:00:00"", ""factDevelopBegin"": ""2024-02-06T00:00:00"", ""factDevelopEnd"": ""2024-02-21T00:00:00"",
  ""planVnrBegin"": ""2024-02-22T00:00:00"", ""planVnrDuration"": 10, ""factVnrBegin"": ""2024-02-23T00:00:00"", ""factVnrEnd"": ""2024-03-04T00:00:00"",
  ""planDateWellStart"": ""2024-03-05T00:00:00"", ""factDateWellStart"": ""2024-03-06T00:00:00"",
  ""grpCountFact"": 3, ""grpTPlan"": ""40/60"", ""grpTFact"": ""30.5/30/45;"",
  ""factPerforations"": [ { ""fromValue"": 2500, ""toValue"": 2510 }, { ""fromValue"": 2530, ""toValue"": 2520 }, { ""fromValue"": 2600 } ] }";

		/// <summary>
		/// A well row for the ERA jobs, with drilling ended 30 days before today and grpCount 1,
		/// the value a well ERA has no data for keeps.
		/// </summary>
		static CRS_smb_well EraWell(Guid id) => new CRS_smb_well { uidSmbGtm = id, drillEndActual = DateTime.Today.AddDays(-30), grpCount = 1 };

		[Fact]
		public void EraLoadWritesDatesFracturingAndPerforation()
		{
			// Only the known well gets a JSON file.
			Guid known = Guid.NewGuid(), unknown = Guid.NewGuid();
			using (var rows = new InsertedRows())
			using (new EraStandIn(EraStandIn.ConfiguredPort, new Dictionary<Guid, string> { [known] = EraJson.Replace("{0}", known.ToString()) }))
			{
				rows.Add(EraWell(known));
				rows.Add(EraWell(unknown));
				// through crs.exe on a machine of another culture: the code turns "30.5" into "30,5" and parses it
				// in the culture crs.exe sets, ru-RU
				CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
				// Runs the era-load command through the program's entry point, forced.
				Program.Main(new[] { "era-load", "--force" });
				var well = rows.Db.CRS_smb_well.Single(f => f.uidSmbGtm == known);
				Assert.Equal((new DateTime(2024, 2, 5), new DateTime(2024, 2, 6), new DateTime(2024, 2, 21)),
					(well.explorationBeginPlanned.Value, well.explorationBeginActual.Value, well.explorationEndActual.Value));
				Assert.Equal((new DateTime(2024, 2, 22), new DateTime(2024, 3, 3), new DateTime(2024, 2, 23), new DateTime(2024, 3, 4)),
					(well.vnrBeginPlanned.Value, well.vnrEndPlanned.Value, well.vnrBeginActual.Value, well.vnrEndActual.Value));
				Assert.Equal((new DateTime(2024, 3, 5), new DateTime(2024, 3, 6)), (well.exploitationBeginPlanned.Value, well.exploitationBeginActual.Value));
				// ERA's grpCount of 3 replaces the well's 1.
				Assert.Equal((3, 100.0, 105.5, 20.0), (well.grpCount.Value, well.proppantVolumePlanned.Value, well.proppantVolumeActual.Value, well.perforationIntervalActual.Value));
				// ERA does not know this well: it stays as it was
				Assert.Equal(1, rows.Db.CRS_smb_well.Single(f => f.uidSmbGtm == unknown).grpCount);
			}
		}

		[Fact]
		public void DataIntegrationPlansTheVnrEndAfterItsBegin()
		{
			var id = Guid.NewGuid();
			using (var rows = new InsertedRows())
			using (new EraStandIn(EraStandIn.ConfiguredPort, new Dictionary<Guid, string> { [id] = EraJson.Replace("{0}", id.ToString()) }))
			{
				rows.Add(EraWell(id));
				// Runs the combined integration as user tester while the script serves the well.
				Smb2CrsHelper.ProcessDataIntegration(null, new System.Security.Principal.GenericIdentity("tester"));
				var well = rows.Db.CRS_smb_well.Single(f => f.uidSmbGtm == id);
				// 22 February plus the planned duration of 10 days ends on 3 March.
				Assert.Equal((new DateTime(2024, 2, 22), new DateTime(2024, 3, 3)), (well.vnrBeginPlanned.Value, well.vnrEndPlanned.Value));
				Assert.Equal(new DateTime(2024, 3, 6), well.exploitationBeginActual);
			}
		}

		[Fact]
		public void IntegrationLogRecordsSuccessAndFailure()
		{
			var id = Guid.NewGuid();
			// The same config serves both runs.
			var config = Smb2CrsHelper.LoadEraIntegrationConfig(null);
			using (var rows = new InsertedRows())
			{
				rows.Add(EraWell(id));
				// the service is not there yet
				Smb2CrsHelper.ForceLoadEraInfo(config);
				// The second run, with the script listening, succeeds and changes the one well.
				using (new EraStandIn(EraStandIn.ConfiguredPort, new Dictionary<Guid, string> { [id] = EraJson.Replace("{0}", id.ToString()) }))
					Smb2CrsHelper.ForceLoadEraInfo(config);
				var logs = rows.Db.GetTable<CRS_integration_log>().Where(f => f.timeBegin >= _start && f.uidApp == CeresModule.EraServiceAppId)
					.OrderBy(f => f.timeBegin).ToArray();
				// One log row per run, oldest first: the failed run, then the successful one.
				Assert.Equal(2, logs.Length);
				Assert.False(logs[0].isSuccess.Value);
				Assert.Contains("выполнена с ошибками", logs[0].messages);
				Assert.Equal((true, 1), (logs[1].isSuccess.Value, logs[1].changesCount.Value));
			}
		}

		[Fact]
		public void CleanupUnlinksWellsOutsideAnyOrder()
		{
			// inOrder's cluster gets an order object row; outside's random cluster does not.
			Guid inOrder = Guid.NewGuid(), outside = Guid.NewGuid(), cluster = Guid.NewGuid(), order = Guid.NewGuid();
			using (var rows = new InsertedRows())
			{
				rows.Add(new CRS_smb_well { uidSmbGtm = inOrder, uidSmbCluster = cluster, uidNarZakazWell = order });
				rows.Add(new CRS_smb_well { uidSmbGtm = outside, uidSmbCluster = Guid.NewGuid(), uidNarZakazWell = order });
				// Inserted directly, not through InsertedRows, so the finally deletes it by
				// cluster.
				rows.Db.Insert(new TblNarZakaz2Object { uidObject = cluster });
				try
				{
					// Afterwards only the well whose cluster has an order object row keeps its
					// order link.
					Smb2CrsHelper.CleanupData();
					Assert.Equal(order, rows.Db.CRS_smb_well.Single(f => f.uidSmbGtm == inOrder).uidNarZakazWell);
					Assert.Null(rows.Db.CRS_smb_well.Single(f => f.uidSmbGtm == outside).uidNarZakazWell);
				}
				finally
				{
					rows.Db.GetTable<TblNarZakaz2Object>().Delete(f => f.uidObject == cluster);
				}
			}
		}
	}
}
