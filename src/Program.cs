/*
 * Runs as a command-line front end. Main looks up the first argument in a case-insensitive command
 * table, sets the ru-RU culture and a Warn-level console log, then passes the whole argument array
 * to the handler, so handlers read their own arguments from index 1. A missing argument surfaces
 * as IndexOutOfRangeException and prints the command's usage; any other exception prints its
 * innermost message. Report commands parse ids, dates and object lists for CrsReportHelper and
 * write files or console lines. Integration commands go through RunJob, which folds logged errors
 * and integration-log results into the exit code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using crs.Api;
using crs.Helpers;
using crs.reports;
using Crs.Db;
using LinqToDB;
using Newtonsoft.Json;
using smb2crs;

namespace crs
{
	/// <summary>
	/// crs.exe: typed commands, each calling one public entry point of the reports and
	/// data-integration module.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Keys match ignoring case, so BUILD and build find the same entry. Item1 is the usage
		/// text shown by PrintUsage and by the missing-argument error; Item2 returns the process
		/// exit code.
		/// </summary>
		static readonly Dictionary<string, Tuple<string, Func<string[], int>>> Commands =
			new Dictionary<string, Tuple<string, Func<string[], int>>>(StringComparer.OrdinalIgnoreCase)
			{
				["reports"] = Tuple.Create("[USER]", (Func<string[], int>)Reports),
				["queue"] = Tuple.Create("REPORT_ID FROM TO OBJECTS_TYPE OBJECT_IDS [USER] [ARGS]", (Func<string[], int>)Queue),
				["status"] = Tuple.Create("REQUEST_ID", (Func<string[], int>)Status),
				["build"] = Tuple.Create("REPORT_ID FROM TO OBJECTS_TYPE OBJECT_IDS OUT_FILE [USER] [ARGS]", (Func<string[], int>)Build),
				["build-queued"] = Tuple.Create("", (Func<string[], int>)BuildQueued),
				["well-card"] = Tuple.Create("GTM_ID OUT_FILE [USER]", (Func<string[], int>)WellCard),
				["contractor-card"] = Tuple.Create("CONTRACTOR_ID FROM TO OUT_FILE [USER]", (Func<string[], int>)ContractorCard),
				["chart"] = Tuple.Create("LEVEL PERIOD_MODE OBJECT_MODE PARAMETERS_JSON OUT_FILE", (Func<string[], int>)Chart),
				["agreements"] = Tuple.Create("AGREEMENTS_JSON OUT_FILE", (Func<string[], int>)Agreements),
				["drill-project"] = Tuple.Create("PLAN_ID OUT_FILE [USER]", (Func<string[], int>)DrillProject),
				["excel-name"] = Tuple.Create("LEVEL DRILL_TYPE WELL_STATE END_DATE PERIOD_MODE OBJECT_MODE [OBJECT_ID] [MODULE] [PARAMETER_NAME]", (Func<string[], int>)ExcelName),
				["smb-load"] = Tuple.Create("[TIMEOUT_SECONDS]", (Func<string[], int>)SmbLoad),
				["ois-load"] = Tuple.Create("", (Func<string[], int>)OisLoad),
				["era-load"] = Tuple.Create("[--force]", (Func<string[], int>)EraLoad),
				["cleanup"] = Tuple.Create("", (Func<string[], int>)Cleanup),
				["precreate-reports"] = Tuple.Create("", (Func<string[], int>)PrecreateReports),
				["integrate"] = Tuple.Create("", (Func<string[], int>)Integrate),
			};

		/// <summary>
		/// Exit codes: 0 on success or with no arguments, 2 for an unknown command, and 1 when a
		/// handler fails or throws.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				PrintUsage();
				return 0;
			}
			if (!Commands.TryGetValue(args[0], out var command))
			{
				Console.Error.WriteLine($"Неизвестная команда: {args[0]}");
				PrintUsage();
				return 2;
			}
			// The code parses and writes numbers as in the ru-RU culture of its server (a decimal comma).
			Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("ru-RU");
			// This Warn level applies to report commands; RunJob replaces it with its own
			// Info-level configuration.
			NLog.LogManager.Configuration = ConsoleLog(NLog.LogLevel.Warn);
			try
			{
				// The handler gets args with the command name still at index 0.
				return command.Item2(args);
			}
			catch (IndexOutOfRangeException)
			{
				// For example, "crs status" with no REQUEST_ID throws at args[1] and lands here
				// with status's usage.
				Console.Error.WriteLine("Не хватает аргументов: crs " + args[0] + " " + command.Item1);
				return 1;
			}
			catch (Exception e)
			{
				// Input errors and what a job refuses (an unknown well, plan or report, a missing
				// file) come out as one line; the job's own failures are in its log.
				Console.Error.WriteLine(e.GetBaseException().Message);
				return 1;
			}
		}

		static void PrintUsage()
		{
			Console.WriteLine("Использование: crs <команда> [аргументы]");
			foreach (var c in Commands)
				Console.WriteLine($"  crs {c.Key} {c.Value.Item1}");
		}

		/// <summary>
		/// The optional USER argument sits at index; when args is that short or shorter, the
		/// process account name is used instead.
		/// </summary>
		static IIdentity User(string[] args, int index) =>
			new GenericIdentity(args.Length > index ? args[index] : Environment.UserName);

		/// <summary>
		/// Dates must match yyyy-MM-dd exactly and are parsed invariantly despite the ru-RU
		/// culture; day.month.year input throws FormatException.
		/// </summary>
		static DateTime Date(string s) => DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture);

		/// <summary>Отчет по аргументам REPORT_ID FROM TO OBJECTS_TYPE OBJECT_IDS (OBJECT_IDS через ';').</summary>
		static ReportData Request(string[] args) => new ReportData
		{
			ReportID = Guid.Parse(args[1]),
			DateFrom = Date(args[2]),
			InclusiveDateTo = Date(args[3]),
			ObjectsType = Guid.Parse(args[4]),
			Objects = args[5].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToArray(),
		};

		static int Reports(string[] args)
		{
			// Lists the reports the given user may open, one per line as id, tab, title.
			foreach (var r in CrsReportHelper.GetAllowedReports(User(args, 1)))
				Console.WriteLine($"{r.ReportId}\t{r.Title}");
			return 0;
		}

		static int Queue(string[] args)
		{
			var request = Request(args);
			// ARGS is read only when there are eight or more arguments, so USER must be given for
			// ARGS to be reached.
			request.Args = args.Length > 7 ? args[7] : null;
			var report = CrsReportHelper.BeginCreateReport(User(args, 6), request);
			// Prints the queued request's id, which the status command takes.
			Console.WriteLine(report.Dbid);
			return 0;
		}

		static int Status(string[] args)
		{
			// GetReport returns null for an unknown id, which is reported as not found with exit
			// 1.
			var report = CrsReportHelper.GetReport(Guid.Parse(args[1]));
			if (report == null)
			{
				Console.Error.WriteLine($"Запрос {args[1]} не найден");
				return 1;
			}
			Console.WriteLine($"Отчет: {report.ReportID}");
			Console.WriteLine($"Период: {report.DateFrom:yyyy-MM-dd} - {report.InclusiveDateTo:yyyy-MM-dd}");
			Console.WriteLine($"Объекты ({report.ObjectsType}): {string.Join(";", report.Objects)}");
			Console.WriteLine($"Имя: {report.ReportName}");
			Console.WriteLine($"Готов: {(report.IsReady ? "да" : "нет")}");
			return 0;
		}

		static int Build(string[] args)
		{
			var report = Request(args);
			var outFile = args[6];
			// Argument positions here are OUT_FILE at 6, USER at 7 and ARGS at 8, one later than
			// in queue because OUT_FILE comes first.
			report.Args = args.Length > 8 ? args[8] : null;
			crs.model.Reports.ReportInfo info;
			try
			{
				// ArgumentOutOfRangeException counts as "no builder" only when
				// ReportBuilderTypeMap lacks the report id; otherwise it propagates to Main.
				info = CrsReportHelper.CreateCrsReport(report, User(args, 7).Name);
			}
			catch (ArgumentOutOfRangeException) when (!CrsReportHelper.ReportBuilderTypeMap.ContainsKey(report.ReportID))
			{
				Console.Error.WriteLine($"Нет построителя отчета {report.ReportID}");
				return 1;
			}
			catch (MissingMethodException)
			{
				Console.Error.WriteLine($"Построитель отчета {report.ReportID} не создается: в его файлах нет того, что он пишет");
				return 1;
			}
			// A null Body is the builder's failure signal; OUT_FILE is then not written.
			if (info.Body == null)
			{
				Console.Error.WriteLine("Отчет не построен (подробности в журнале)");
				return 1;
			}
			File.WriteAllBytes(outFile, info.Body);
			Console.WriteLine($"{outFile}: {info.Body.Length} байт, {info.Format}");
			return 0;
		}

		/// <summary>Строит каждый запрос из очереди (CRS_report без времени окончания) и сохраняет отчет в его строке.</summary>
		static int BuildQueued(string[] args)
		{
			// Pending rows are read in full first, then built one at a time, each recorded by its
			// own update.
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				var queued = ctx.CRS_report.Where(f => f.timeCreationEnd == null)
					.Select(f => new { f.dbid, f.creatorName, f.reportArgs }).ToArray();
				foreach (var q in queued)
				{
					var begin = DateTime.Now;
					var report = CrsReportHelper.GetReport(q.dbid);
					report.Args = q.reportArgs;
					// A null Body still sets timeCreationEnd, so the row leaves the queue with no
					// bytes; an exception ends the loop, and that row and all later ones stay
					// pending.
					var info = CrsReportHelper.CreateCrsReport(report, q.creatorName);
					ctx.CRS_report.Where(f => f.dbid == q.dbid)
						.Set(f => f.timeCreationBegin, begin)
						.Set(f => f.timeCreationEnd, DateTime.Now)
						.Set(f => f.reportBytes, info.Body)
						.Set(f => f.reportExtension, info.Format)
						.Update();
					Console.WriteLine($"{q.dbid}: {(info.Body == null ? "ошибка построения" : info.Body.Length + " байт")}");
				}
			}
			return 0;
		}

		/// <summary>
		/// File.WriteAllBytes replaces any existing file; the byte count is printed afterwards.
		/// </summary>
		static int Write(string outFile, byte[] body)
		{
			File.WriteAllBytes(outFile, body);
			Console.WriteLine($"{outFile}: {body.Length} байт");
			return 0;
		}

		/// <summary>
		/// Enum.Parse ignores case here and also accepts a numeric string, so "3" parses to the
		/// member with value 3.
		/// </summary>
		static T EnumArg<T>(string s) where T : struct => (T)System.Enum.Parse(typeof(T), s, true);

		/// <summary>
		/// The well card is built against a fixed local UriBuilder.
		/// </summary>
		static int WellCard(string[] args) => Write(args[2], CrsReportHelper.GetWellCardXls(new CrsReportHelper.GtmReportContext
		{
			Identity = User(args, 3),
			UriBuilder = new UriBuilder("http://localhost/crsreport"),
			GtmId = Guid.Parse(args[1]),
		}));

		/// <summary>
		/// The fifth helper argument is always null from this command.
		/// </summary>
		static int ContractorCard(string[] args) => Write(args[4],
			CrsReportHelper.GetContractorCardXls(User(args, 5), Guid.Parse(args[1]), Date(args[2]), Date(args[3]), null));

		/// <summary>PARAMETERS_JSON: массив листов, каждый - массив ParameterOut.</summary>
		static int Chart(string[] args) => Write(args[5], CrsReportHelper.CreateAnalylicChart(int.Parse(args[1]),
			EnumArg<ParameterOut.PeriodGroupModeEnum>(args[2]), EnumArg<ParameterOut.ObjectGroupModeEnum>(args[3]),
			JsonConvert.DeserializeObject<List<ParameterOut[]>>(File.ReadAllText(args[4]))));

		/// <summary>
		/// AGREEMENTS_JSON is a file path; its text is deserialized into AgreementItem records.
		/// </summary>
		static int Agreements(string[] args) => Write(args[2], CrsReportHelper.ExportAgreements(
			JsonConvert.DeserializeObject<AgreementItem[]>(File.ReadAllText(args[1])),
			new CrsReportHelper.ReportContextBase { UriBuilder = new UriBuilder("http://localhost/crsreport") }));

		static int DrillProject(string[] args) => Write(args[2], CrsReportHelper.CreateDrillProjectReport(User(args, 3), Guid.Parse(args[1])));

		/// <summary>
		/// An empty OBJECT_ID is read as no object, so MODULE and PARAMETER_NAME can still be given
		/// after it.
		/// </summary>
		static int ExcelName(string[] args)
		{
			Console.WriteLine(CrsReportHelper.GetExcelName(int.Parse(args[1]), EnumArg<DrillTypeEnum>(args[2]), EnumArg<WellStateEnum>(args[3]),
				Date(args[4]), new string[0], EnumArg<ParameterOut.PeriodGroupModeEnum>(args[5]), EnumArg<ParameterOut.ObjectGroupModeEnum>(args[6]),
				args.Length > 7 && args[7] != "" ? Guid.Parse(args[7]) : (Guid?)null,
				args.Length > 8 ? args[8] : null, args.Length > 9 ? args[9] : null));
			return 0;
		}

		/// <summary>
		/// TIMEOUT_SECONDS goes through as a string, or null when omitted.
		/// </summary>
		static int SmbLoad(string[] args) => RunJob(() => Smb2CrsHelper.Load(null, args.Length > 1 ? args[1] : null));

		static int OisLoad(string[] args) => RunJob(() => Smb2CrsHelper.LoadNewOisWells(null));

		/// <summary>По расписанию (дни EraDays, раз в день) или сразу (--force); итог - в журнале интеграции.</summary>
		static int EraLoad(string[] args)
		{
			// A null config means EraUrl is unset; the command then ends with exit 1 before any
			// job runs.
			var config = Smb2CrsHelper.LoadEraIntegrationConfig(null);
			if (config == null)
			{
				Console.Error.WriteLine("Адрес Эра-ремонты (EraUrl) не задан в настройках");
				return 1;
			}
			var force = args.Length > 1 && args[1] == "--force";
			// The "|| true" makes the job itself always report success, so the exit code rests on
			// logged errors and the integration log.
			return RunJob(() => (force ? Smb2CrsHelper.ForceLoadEraInfo(config) : Smb2CrsHelper.LoadNewEraInfo(null, config)) || true);
		}

		static int Cleanup(string[] args) => RunJob(() =>
		{
			// CleanupData returns nothing, so success is judged only from the logs.
			Smb2CrsHelper.CleanupData();
			return true;
		});

		static int PrecreateReports(string[] args) => RunJob(() =>
		{
			Smb2CrsHelper.PreCreateRepors();
			return true;
		});

		static int Integrate(string[] args) => RunJob(() =>
		{
			// Integration runs under the Windows identity of the process.
			Smb2CrsHelper.ProcessDataIntegration(null, WindowsIdentity.GetCurrent());
			return true;
		});

		/// <summary>Журнал на консоль: сообщения уровня minLevel и выше.</summary>
		static NLog.Config.LoggingConfiguration ConsoleLog(NLog.LogLevel minLevel)
		{
			var config = new NLog.Config.LoggingConfiguration();
			// A single rule routes levels from minLevel through Fatal to the console, with any
			// exception's full text appended.
			config.AddRule(minLevel, NLog.LogLevel.Fatal, new NLog.Targets.ConsoleTarget("console")
				{ Layout = "${level:uppercase=true}: ${message}${onexception:${newline}${exception:format=tostring}}" });
			return config;
		}

		/// <summary>
		/// Выполняет задание интеграции, выводя его журнал на консоль, затем записи журнала интеграции,
		/// сделанные за это время. 1 - задание сообщило о сбое: вернуло false, записало ошибку в журнал
		/// или итог "с ошибками" в журнал интеграции.
		/// </summary>
		static int RunJob(Func<bool> job)
		{
			// Counts Error and Fatal events logged while the job runs.
			var errors = 0;
			var config = ConsoleLog(NLog.LogLevel.Info);
			// This second rule catches errors from every logger, so a job that returns true but
			// logs one error still exits with 1.
			config.AddRule(NLog.LogLevel.Error, NLog.LogLevel.Fatal, new NLog.Targets.MethodCallTarget("errors", (e, p) => errors++));
			NLog.LogManager.Configuration = config;
			// Starting one second early also picks up integration-log rows stamped in the second
			// before the job began.
			var start = DateTime.Now.AddSeconds(-1);
			bool ok;
			try
			{
				ok = job();
			}
			catch (Exception e)
			{
				// Prints the full exception, stack included, rather than only the base message as
				// Main does.
				Console.Error.WriteLine(e);
				ok = false;
			}
			// Flushing first makes the job's console output appear before the summary lines.
			NLog.LogManager.Flush();
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
				foreach (var log in ctx.GetTable<CRS_integration_log>().Where(f => f.timeBegin >= start).OrderBy(f => f.timeBegin))
				{
					Console.WriteLine($"{log.systemName}: " + (log.isSuccess == null ? "итога нет"
						: log.isSuccess.Value ? $"выполнена успешно, изменено {log.changesCount}"
						: "выполнена с ошибками" + Environment.NewLine + log.messages));
					// Null and true leave ok alone, false clears it; rows true, null, false give
					// exit 1.
					ok &= log.isSuccess != false;
				}
			// Returns 0 only when the job succeeded, no error was logged, and no integration-log
			// row reported failure.
			return ok && errors == 0 ? 0 : 1;
		}
	}
}
