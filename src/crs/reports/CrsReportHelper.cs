/*
 * Maps report identifiers to report builder classes found by reflection, publishes a fixed catalog
 * of report descriptions filtered per user, records report requests in the CRS_report table and
 * runs a builder to produce a report, and exports analytic data as in-memory Excel workbooks. Two
 * lazily built, process-wide values back the report side: the id-to-builder map and the catalog,
 * whose entries are shared instances handed to callers. The card and list exports write NPOI HSSF
 * (.xls) workbooks through CreateAndFillSheet, which reads column definitions from Display
 * attributes and needs ReportContextBase.Init to have created the cell styles in the same workbook
 * first. The chart and drill-plan exports use EPPlus instead, laying data out in fixed rows and
 * columns that their charts then reference by address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Security.Principal;
using CodeJam;
using CodeJam.Collections;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using Crs.Db;
using Crs.Db.Integration.Smb;
using LinqToDB;
using LinqToDB.Common;
using LinqToDB.Data;
using LinqToDB.Reflection;
using NLog;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;

namespace crs.reports
{
    /// <summary>
    /// Работа с отчетами формы "Отчеты".
    /// </summary>
    public static partial class CrsReportHelper
    {
        /// <summary>
        /// Lazy with a value factory runs FindReportBuilders once, on first access, in the default
        /// thread-safe mode. An exception thrown by the factory, such as the duplicate-id
        /// exception, is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<IDictionary<Guid, Type>> LazyReportBuilders =
            new Lazy<IDictionary<Guid, Type>>(FindReportBuilders);

        /// <summary>
        /// The key is the ReportId from a builder's ReportGuidAttribute. GetAllowedBuilders,
        /// GetAllowedReports and CreateCrsReport all consult this map, so a catalog entry or
        /// configured id with no matching builder here is dropped or rejected.
        /// </summary>
        internal static IDictionary<Guid, Type> ReportBuilderTypeMap
        {
            get { return LazyReportBuilders.Value; }
        }

        /// <summary>
        /// Scans only the assemblies already loaded into the AppDomain when the map is first
        /// requested. Because the Lazy field caches the result, an assembly loaded afterwards is
        /// never seen.
        /// </summary>
        private static IDictionary<Guid, Type> FindReportBuilders()
        {
            try
            {
                // Filtering uses a case-insensitive prefix of the assembly full name, so any
                // assembly whose name begins with one of these strings is skipped, for example
                // System.Data or NPOI.OOXML.
                var skipAsmNames = new[] {"System", "Microsoft", "NPOI", "Pv."};
                var baseType = typeof(ReportBuilderBase);
                var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(f => skipAsmNames.All(s => !f.FullName.StartsWith(s, StringComparison.InvariantCultureIgnoreCase)))
                    .ToList();
                var builderTypes = new List<Type>();
                foreach (var asm in assemblies)
                {
                    try
                    {
                        // IsSubclassOf matches direct and indirect subclasses and excludes
                        // ReportBuilderBase itself. Abstract subclasses pass too; only the
                        // attribute check below narrows the set.
                        var types = asm.GetTypes().Where(f => f.IsSubclassOf(baseType)).ToList();
                        builderTypes.AddRange(types);
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // When some types of an assembly fail to load, each loader error is logged
                        // and that whole assembly contributes no builders. The partial type list
                        // carried by the exception is not used.
                        foreach (var loaderException in ex.LoaderExceptions)
                        {
                            if (loaderException != null)
                                CrsHelper.WriteException(Log, loaderException, loaderException.ToDiagnosticString());
                        }
                        // Flushing right away puts the load errors in the log even if the scan
                        // throws later.
                        CrsHelper.FlushLog();
                    }
                }

                // Repeated types are removed before the attribute lookup. Types without a
                // ReportGuidAttribute become null and are filtered out below.
                var builders = CrsHelper.CrsToHashSet(builderTypes.Distinct())
                    .Select(f =>
                    {
                        // The attribute is read with inherit set to true. Where the attribute's
                        // usage allows inheritance, a subclass therefore carries its base's
                        // ReportId, and the duplicate check below catches the pair.
                        var attr = f.GetCustomAttributes<ReportGuidAttribute>(true).FirstOrDefault();
                        return attr != null ? new {attr.ReportId, Type = f} : null;
                    })
                    .Where(f => f != null)
                    .ToArray();

                // Two builder types claiming one ReportId make the whole scan fail rather than
                // pick one. The message lists each id with its type names, one id per line, such
                // as "<id>=BuilderA,BuilderB".
                var duplicates = builders
                    .GroupBy(f => f.ReportId)
                    .Where(g => g.Count() > 1)
                    .ToArray();
                if (duplicates.Any())
                {
                    var message = string.Join(Environment.NewLine,
                        duplicates.Select(g => string.Format("{0}={1}", g.Key, string.Join(",", g.Select(f => f.Type.Name)))));
                    // This is not a ReflectionTypeLoadException, so it escapes the outer catch.
                    // Through the Lazy field it then surfaces on every use of
                    // ReportBuilderTypeMap.
                    throw new Exception("Дубли в идентификакторах отчетов: " + message);
                }

                // ToDictionary cannot meet a duplicate key here, because duplicates were rejected
                // above.
                return builders.ToDictionary(f => f.ReportId, f => f.Type);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // A type-load failure outside the per-assembly loop is logged the same way. The
                // scan then yields null as the map value instead of throwing.
                foreach (var loaderException in ex.LoaderExceptions)
                {
                    if (loaderException != null)
                        CrsHelper.WriteException(Log, loaderException, loaderException.ToDiagnosticString());
                }
                CrsHelper.FlushLog();
                return null;
            }
        }

        /// <summary>
        /// Idents
        /// </summary>
        public static readonly Guid ЭталонныйОтчет =
            Guid.Parse("5934E40B-D335-43ED-99A7-5F698B426EFB");

        /// <summary>
        /// Each id here is matched against builder ReportGuidAttribute values and against
        /// CrsReportInfo.ReportId in the catalog. A report is offered and buildable only where both
        /// agree.
        /// </summary>
        public static readonly Guid ДинамикаНачислений =
            Guid.Parse("E4BE9C89-5A7B-4E1E-8C1C-8CCFC133E685");

        public static readonly Guid ИтогиКапВложений = Guid.Parse("FC46BE61-61CD-4CB4-A8BC-205AB05BD4AB");
        public static readonly Guid СводныйНормализованныйПлан = Guid.Parse("EFAC9D2D-55C2-4FE9-B698-88B093F9D4B8");
        public static readonly Guid ШтрафыПретензии = Guid.Parse("212B954D-E427-4672-919A-657CDF486DDC");

        public static readonly Guid Ппдн03 = Guid.Parse("7A89746E-D549-4481-AC57-EF913B6EF9D0");

        public static readonly Guid RefactТэп = Guid.Parse("1DBD0CBA-C05E-47CA-ABDD-DBF378DC17F2");

        public static readonly Guid RefactФормаЕжемесячнойОтчетности =
            Guid.Parse("CEF9D3CF-A1ED-48F8-BFCB-FB8755307EC2");


        public static readonly Guid RefactОперативнаяИнформацияПоБурениюПроходка =
            new Guid("3B816F6C-1AEB-4D8B-96A2-47CC415DC228");

        public static readonly Guid RefactОтчетПоСтроительствуСкважинЗбсИУглублениям =
            new Guid("D68C0423-428D-4EF2-9D32-CA84C35D2CEF");


        public static readonly Guid RefactБэр1 = Guid.Parse("713533B7-C007-4A17-8888-308D953FAF05");

        public static readonly Guid RefactБэр2 = Guid.Parse("AE97BF42-31F6-4B18-8A61-18F70ECE4066");

        public static readonly Guid RefactБэр4 = Guid.Parse("B42E7B6B-337D-40D4-9CB2-6049CB3EF0E6");
        public static readonly Guid RefactНпз = Guid.Parse("CE6C52BC-C79C-4AF9-9569-20F83E36AB04");

        public static readonly Guid RefactФактЭбЗбсНовый = Guid.Parse("E09BE6FD-90CC-4BAD-9CF0-DB099D53E704");
        public static readonly Guid RefactФактЭбЗбсГод = Guid.Parse("B3513B79-921C-474F-A3A7-4C31D1F9ED3F");

        public static readonly Guid RefactПпдн7Бур = Guid.Parse("234E7F1A-DFF2-4D6A-9EB4-2BF9D610CCFA");
        public static readonly Guid RefactПпдн7Збс = Guid.Parse("5E66D281-131E-4BD5-980B-3F62D21A698F");

        public static readonly Guid RefactДбиВр = Guid.Parse("B0C5EC79-910B-4652-ABFF-013B8148F2E0");
        /// <summary>
        /// A Guid cannot be a compile-time constant, so this id is also kept as a const string,
        /// which can appear where C# requires a constant, such as an attribute argument.
        /// OperativeReportGuid is parsed from that string, so the two forms stay equal.
        /// </summary>
        public const string OperativeReportGuidString = "1B648CAC-3494-4B1A-B6F8-ED948B8F33E7";
        public static readonly Guid OperativeReportGuid = Guid.Parse(OperativeReportGuidString);
        public static readonly Guid НарядЗаказ = Guid.Parse("BA080704-9A8E-4423-AA4D-1FC05FC0BA13");

        public static readonly Guid РейтингДоПоБурению = Guid.Parse("91E44618-3301-42A3-96A1-43C45D578344");

        public static readonly Guid ТипБу = Guid.Parse("91D25BD2-5C18-45DD-A02B-36839ED1BE0D");

        public static readonly Guid ЕрофеевЦерера = Guid.Parse("C995117E-392D-40CB-80C1-937183AF890D");

        public static readonly Guid БалансПвНпвПоПодрядчикам =
            Guid.Parse("447B3D10-D6DA-42E0-955E-D8D0DF15BB4E");

        public static readonly Guid СтатьиЗатратЦерера = Guid.Parse("83FAA7CD-C094-4178-A098-AB630801C375");

        public static readonly Guid SapRawData = Guid.Parse("BCB742F6-D62C-489F-AD9E-80C6775DA25E");

        public static readonly Guid КПЭ_По_Бурению_И_ЗБС =
            Guid.Parse("53D31F93-B26D-48E1-AE52-7CA179D67E48");

        public static readonly Guid MismatchedContractors =
            Guid.Parse("39D5DE7B-0785-49ED-97F4-1C7A860BDEA9");


        /// <summary>
        /// Static field initializers in this file run in text order, so Log is assigned after
        /// LazyReportBuilders is created. That is fine because the Lazy defers FindReportBuilders,
        /// which writes to Log, until first access.
        /// </summary>
        private static readonly global::NLog.ILogger Log = global::NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the configured ids that also have a builder. Intersect keeps the order of
        /// ReportsConfig.AllowedReports and drops repeats: a config of [B, A, B] with builders for
        /// A and B gives [B, A].
        /// </summary>
        public static Guid[] GetAllowedBuilders()
        {
            var allowed = ReportsConfig.AllowedReports;
            return allowed
                .Intersect(ReportBuilderTypeMap.Keys.ToArray()).ToArray();
        }

        /// <summary>
        /// Returns the catalog entries this identity may request. For users for whom IsDoUser is
        /// true, it also turns on field selection for the two Ппдн7 reports.
        /// </summary>
        public static CrsReportInfo[] GetAllowedReports(IIdentity identity)
        {
            var roles = CrsDataHelper.GetRolesForUser(identity);
            // An entry is kept when it is not Hidden, has a builder and has a non-blank title. A
            // null AllowedRolesOrUsers opens it to everyone. Otherwise access needs a
            // case-insensitive match of any user role or of the identity name, or a host machine
            // name that matches the fixed pattern. An empty array therefore admits only that host.
            var ret = CeresReports
                .Where(f => !f.Hidden && ReportBuilderTypeMap.ContainsKey(f.ReportId) && !string.IsNullOrWhiteSpace(f.Title))
                .Where(f => f.AllowedRolesOrUsers == null || f.AllowedRolesOrUsers.Intersect(roles, StringComparer.InvariantCultureIgnoreCase).Any()
                    || f.AllowedRolesOrUsers.Contains(identity.Name, StringComparer.InvariantCultureIgnoreCase)
                    || CrsHelper.CrsVbLike(Environment.MachineName, "*midano2014*"))
                .ToArray();

            if (!CrsDataHelper.IsDoUser(identity))
                return ret;

            var allowOilFieldsReports = new[] {RefactПпдн7Бур, RefactПпдн7Збс};
            // The entries are the cached catalog instances from LazyCeresReports, so this
            // assignment changes them for every later caller. Both entries already have
            // CanSelectFields set to true in the catalog.
            foreach (var r in ret.Where(r => allowOilFieldsReports.Contains(r.ReportId)))
                r.CanSelectFields = true;
            return ret;
        }

        /// <summary>
        /// Resolves the builder type for report.ReportID and throws ArgumentOutOfRangeException for
        /// an unknown id. A fresh builder is created on each call through its parameterless
        /// constructor, and the identity is rebuilt from the user name alone.
        /// </summary>
        public static ReportInfo CreateCrsReport(ReportData report, string userName)
        {
            var builderType = CrsHelper.CrsGetValueOrDefault(ReportBuilderTypeMap, report.ReportID, (Type)null);
            if (builderType == null)
                throw new ArgumentOutOfRangeException();

            var builder = (ReportBuilderBase) Activator.CreateInstance(builderType);
            builder.Identity = new GenericIdentity(userName);

            // The inclusive end date becomes an exclusive bound at midnight after that day: an
            // InclusiveDateTo on the 31st at 15:00 gives 00:00 of the next day, so the whole last
            // day is covered. DateFrom passes with its time part unchanged, and Stages stays null.
            var arg = new ReportBuilderArg
            {
                Objects = report.Objects,
                Lcid = 1049,
                ObjectType = report.ObjectsType,
                Stages = null,
                DtMinInclusive = report.DateFrom,
                DtMaxExclusive = report.InclusiveDateTo.Date.AddDays(1),
                Args = report.Args,
            };
            return builder.BuildReport(arg);
        }

        /// <summary>
        /// Projects only the listed columns, so the stored report bytes and arguments are not read.
        /// Returns null when no row has that dbid; otherwise it maps the row like CreateReportData
        /// does.
        /// </summary>
        public static ReportData GetReport(Guid idReport)
        {
            ReportData data;
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                var result = ctx.GetTable<CRS_report>().Where(f => f.dbid == idReport)
                    .Select(f => new
                    {
                        f.dbid,
                        f.uidReport,
                        f.dateFrom,
                        f.inclusiveDateTo,
                        f.objects,
                        f.objectsType,
                        f.timeCreationEnd,
                        f.name,
                        f.reportExtension,
                    })
                    .FirstOrDefault();
                if (result == null)
                    return null;
                // Objects is stored as Guid strings joined with ';', in the form BeginCreateReport
                // writes. Empty pieces are dropped, the rest are parsed with Guid.Parse, where a
                // malformed piece throws FormatException, and then sorted. IsReady becomes true
                // once timeCreationEnd has a value.
                data = new ReportData
                {
                    Dbid = result.dbid,
                    ReportID = result.uidReport,
                    DateFrom = result.dateFrom,
                    InclusiveDateTo = result.inclusiveDateTo,
                    IsReady = result.timeCreationEnd.HasValue,
                    ObjectsType = result.objectsType,
                    Objects = result.objects.Split(';').Where(f => !string.IsNullOrWhiteSpace(f)).Select(Guid.Parse).OrderBy(f => f).ToArray(),
                };
                // ChangeExtension replaces whatever follows the last dot in the stored name and
                // adds a dot when the extension lacks one. A name "Итоги 1.5" with extension
                // "xlsx" becomes "Итоги 1.xlsx".
                if (result.name != null && result.reportExtension != null)
                    data.ReportName = Path.ChangeExtension(result.name, result.reportExtension);
            }
            return data;
        }

        /// <summary>
        /// Records a report request and returns the same ReportData with Dbid set; the report
        /// itself is not built here. Every call also does housekeeping before handling the request:
        /// it deletes old Ппдн03 rows and clears the stored bytes of week-old reports.
        /// </summary>
        public static ReportData BeginCreateReport(IIdentity identity, ReportData report)
        {
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            using (CrsDataHelper.CreateUdpsysContext())
            {
                // The name is computed before Objects is deduplicated, so CreateReportName sees
                // the list exactly as the caller sent it.
                var reportName = CreateReportName(ctx, identity, report);
                // Distinct keeps the first occurrence of each id in its original order. The stored
                // string is sorted separately below.
                report.Objects = report.Objects.Distinct().ToArray();

                var nameAction = string.Format("BeginCreateReport: {0}; ObjectType: {1}; Objects: {2}", reportName, report.ObjectsType, string.Join(", ", report.Objects));

                CrsHelper.WriteEntry(Log, nameAction);
                // Flushing makes the request visible in the log before the database work below,
                // which can throw.
                CrsHelper.FlushLog();

                // t1 is read once, so the cleanup cutoffs and the creation and editing timestamps
                // of the new row all share one instant.
                var t1 = DateTime.Now;

                // Ппдн03 rows finished before today's local midnight are deleted outright. With t1
                // at 10:00, a row finished at 23:59 yesterday goes and one finished at 00:01 today
                // stays.
                ctx.GetTable<CRS_report>().Where(f => f.uidReport == Ппдн03).Where(f => f.timeCreationEnd < t1.Date).Delete();
                // Rows begun more than seven days before today's midnight keep their metadata and
                // lose only reportBytes. The reportBytes != null filter limits the update to rows
                // that still hold bytes.
                ctx.GetTable<CRS_report>()
                    .Where(f => f.timeCreationBegin < t1.Date.AddDays(-7))
                    .Where(f => f.reportBytes != null)
                    .Set(f => f.reportBytes, (byte[])null)
                    .Update();

                var operation = "Построение отчета " + reportName;
                // Ппдн03 is neither stored nor built here. The result is an external address
                // composed from the abonent code of the first selected object and DateFrom written
                // as day.month.year, and it is marked ready at once. At least one object is
                // required because Objects[0] is read; an unknown object gives a null code, which
                // string.Format writes as empty text.
                if (report.ReportID == Ппдн03)
                {
                    var abonent = ctx.GetTable<CRS_usoi_abonent>()
                        .Where(f => f.smbId == report.Objects[0]).Select(f => f.code).FirstOrDefault();
                    // The Dbid is fresh, but no CRS_report row is inserted for it, so GetReport
                    // cannot find this request later.
                    report.Dbid = Guid.NewGuid();

                    report.AbsoluteUri = string.Format(
                        "http://usoi.example/usoi4/api/report?code=PPDN_03_REPORT_2015&format=XLS&Отчетный абонент={0}&Отчетный период={1:dd.MM.yyyy}&c=usoi3",
                        abonent, report.DateFrom);

                    report.IsReady = true;
                    CrsDataHelper.LogEvent(identity, CeresModule.WebId, CeresModule.WebName, operation);
                    return report;
                }

                // The inserted row stores the dates truncated to midnight and the objects in the
                // ';'-joined form that GetReport and CreateReportData parse back. timeCreationEnd
                // is left unset, so GetReport reports the request as not ready.
                report.Dbid = Guid.NewGuid();
                // Sorting gives one canonical string per object set: {B, A} and {A, B} are stored
                // alike.
                var objectsStr = string.Join(";",
                    (report.Objects ?? new Guid[0]).OrderBy(f => f)
                );

                ctx.GetTable<CRS_report>().Insert(() => new CRS_report
                {
                    dbid = report.Dbid,
                    uidReport = report.ReportID,
                    creatorName = identity.Name,
                    editorName = identity.Name,
                    timeCreation = t1,
                    timeEditing = t1,
                    dateFrom = report.DateFrom.Date,
                    inclusiveDateTo = report.InclusiveDateTo.Date,
                    objectsType = report.ObjectsType,
                    objects = objectsStr,
                    name = reportName,
                    reportArgs = report.Args,
                });

                // The event is logged after the insert, so an insert that throws leaves no event.
                CrsDataHelper.LogEvent(identity, CeresModule.WebId, CeresModule.WebName, operation);
                return report;
            }
        }

        /// <summary>
        /// Any minRange other than the Day range name, null included, yields the culture's
        /// abbreviated month name plus the year. Day yields the full date as day-month-year with
        /// dashes: the 5th of March gives "05-03-" followed by the four-digit year.
        /// </summary>
        private static string GetTimePeriodDisplayName(string minRange, DateTime date, CultureInfo cultureInfo)
        {
            if (minRange != CrsReportInfo.Range.Day.ToString())
                return cultureInfo.DateTimeFormat.GetAbbreviatedMonthName(date.Month) + " " + date.Year.ToString();
            return date.ToString("dd-MM-yyyy");
        }

        /// <summary>
        /// Builds ReportData from a whole CRS_report entity with the same rules as GetReport:
        /// objects split on ';', parsed and sorted; readiness from timeCreationEnd; a display name
        /// carrying the stored extension.
        /// </summary>
        private static ReportData CreateReportData(CRS_report item)
        {
            var ret = new ReportData
            {
                Dbid = item.dbid,
                ReportID = item.uidReport,
                DateFrom = item.dateFrom,
                InclusiveDateTo = item.inclusiveDateTo,
                IsReady = item.timeCreationEnd.HasValue,
                ObjectsType = item.objectsType,
                Objects = item.objects.Split(';').Where(f => !string.IsNullOrWhiteSpace(f)).Select(Guid.Parse)
                    .OrderBy(f => f)
                    .ToArray(),
            };

            if (item.name != null && item.reportExtension != null)
                ret.ReportName = Path.ChangeExtension(item.name, item.reportExtension);
            return ret;
        }

        /// <summary>
        /// Writes one sheet with a header row and then a row per item. Columns come from T's
        /// members that carry a DisplayAttribute whose AutoGenerateField is not false. T is the
        /// static element type, so for derived objects typed as a base, only base members become
        /// columns. The sheet name goes through CreateSheet, which suffixes a taken name. Links are
        /// HSSF hyperlinks, so the workbook must be an HSSFWorkbook, as every caller here passes,
        /// and context.Init must already have run on it.
        /// </summary>
        private static void CreateAndFillSheet<T>(
            ReportContextBase context, 
            IWorkbook workbook, 
            string sheetName,
            IEnumerable<T> list)
        {
            var sheet = CreateSheet(workbook, sheetName);
            // The tuple items are: Item1, the header text (ShortName, else Name); Item2, the value
            // accessor; Item3, the hyperlink attribute or null; Item4, the accessor of the member
            // holding the link address; Item5, the type code that drives cell style and value
            // writing; Item6, the sort order.
            var fields = new List<Tuple<string, MemberAccessor, HyperlinkMemberAttribute, MemberAccessor, TypeCode, int>>();
            var typeAccessor = TypeAccessor.GetAccessor(typeof (T));
            foreach (var member in typeAccessor.Members)
            {
                var dAttr = member.MemberInfo.GetCustomAttribute<DisplayAttribute>();
                if (dAttr == null)
                {
                    continue;
                }
                if (!(dAttr.GetAutoGenerateField() ?? true))
                {
                    continue;
                }
                
                // A member without an explicit Order gets int.MaxValue, which places it after all
                // ordered members whenever sorting applies.
                int order = dAttr.GetOrder() ?? Int32.MaxValue;
                MemberAccessor urlMember = null;
                var hlAttr = member.MemberInfo.GetCustomAttribute<HyperlinkMemberAttribute>();
                if (hlAttr != null)
                {
                    // The indexer resolves the member named by the attribute. That address member
                    // needs no DisplayAttribute of its own.
                    urlMember = typeAccessor[hlAttr.MemberName];
                }
                // Unwrapping Nullable makes an int? column behave like int. For an enum member,
                // Type.GetTypeCode returns the code of its underlying integer type, so enums are
                // treated as numbers.
                var tc = Type.GetTypeCode(Nullable.GetUnderlyingType(member.Type) ?? member.Type);
                fields.Add(
                    Tuple.Create(
                        dAttr.GetShortName() ?? dAttr.GetName(), 
                        member,
                        hlAttr,
                        urlMember,
                        tc,
                        order));
            }
            var irow = 0;
            var row = sheet.CreateRow(irow++);
            var colidx = 0;
            // Sorting happens only when at least one member has an Order; otherwise columns keep
            // the order TypeAccessor lists them in. With Order 2 on B, Order 1 on A and none on C,
            // the columns become A, B, C. Ties, including all unordered members, fall back to
            // header text.
            if (fields.Any(f => f.Item6 != Int32.MaxValue))
            {
                fields = fields.OrderBy(f => f.Item6).ThenBy(f=>f.Item1).ToList();
            }
            foreach (var field in fields)
            {
                row.CreateCell(colidx++).SetCellValue(field.Item1);
            }
            // Row indexes continue after the header at row 0, so item k lands on row k+1.
            foreach (var item in list)
            {
                row = sheet.CreateRow(irow++);
                colidx = 0;
                foreach (var field in fields)
                {
                    var val = field.Item2.GetValue(item);
                    // A null value creates no cell, but the column counter still advances, so
                    // later values stay under their headers.
                    if (val == null)
                    {
                        colidx++;
                        continue;
                    }
                    var cell = row.CreateCell(context, field.Item5, colidx++);
                    HyperlinkMemberAttribute hlAttr = field.Item3; 
                    if (hlAttr != null)
                    {
                        var urlValue = field.Item4.GetValue(item);
                        // When the address member is null, the created cell gets no value even
                        // though the displayed value was not null.
                        if (urlValue != null)
                        {
                            // If the displayed member is itself the address member, the label
                            // becomes the fixed text "Открыть" instead of repeating the address.
                            if (field.Item2.Name == field.Item3.MemberName)
                            {
                                val = @"Открыть";
                            }
                            var hyperlink = new HSSFHyperlink(HyperlinkType.Url);
                            hyperlink.Label = val.ToString();
                            hyperlink.Address = urlValue.ToString();
                            // Document links are rebuilt against the request's host. Scheme, host
                            // and port are kept, and the path becomes the first non-empty segment
                            // of the request path followed by api/document/<value>/content. A
                            // request path "/crs/reports/list" with value "abc" gives
                            // "crs/api/document/abc/content"; an empty request path has no first
                            // segment to keep.
                            if (hlAttr.IsDocumentApi)
                            {
                                var ub = new UriBuilder(context.UriBuilder.Scheme, context.UriBuilder.Host, context.UriBuilder.Port);
                                var pathSegments = context.UriBuilder.Path.Split('/').Where(f => !string.IsNullOrWhiteSpace(f)).Take(1).ToList();
                                    pathSegments.Add("api");
                                    pathSegments.Add("document");
                                    pathSegments.Add(urlValue.ToString());
                                    pathSegments.Add("content");
                                    ub.Path = string.Join("/", pathSegments);
                                    hyperlink.Address = ub.ToString();
                                }
                            // The link is attached only when the resulting address is non-blank.
                            // The label text is written either way.
                            if (!string.IsNullOrWhiteSpace(hyperlink.Address))
                                cell.Hyperlink = hyperlink;
                            cell.SetCellValue(val.ToString());
                        }
                    }
                    else
                    {
                        // Values without a link go through the SetCellValue overload that takes
                        // the type code along with the value.
                        cell.SetCellValue(field.Item5, val);
                    }

                    // Applied after the value, this styles integer types too, which CreateCell
                    // leaves unstyled, and reapplies the same numeric style to floating-point
                    // cells. It runs only when Init has set NumericCellStyle.
                    if (context.NumericCellStyle != null)
                    {
                        switch (field.Item5)
                        {
                            case TypeCode.Int16:
                            case TypeCode.Int32:
                            case TypeCode.Int64:
                            case TypeCode.UInt16:
                            case TypeCode.UInt32:
                            case TypeCode.UInt64:
                            case TypeCode.Single:
                            case TypeCode.Double:
                            case TypeCode.Decimal:
                                cell.CellStyle = context.NumericCellStyle;
                                break;
                        }                        
                    }
                }
            }
        }
        /// <summary>
        /// Chooses the style at creation: floating-point types get the numeric style, DateTime gets
        /// the date style, and everything else gets a plain cell. The extra parameters keep this
        /// extension distinct from NPOI's own CreateCell(int).
        /// </summary>
        private static ICell CreateCell(this IRow row, ReportContextBase context, TypeCode typeCode, int nCol)
        {
            switch (typeCode)
            {
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return row.CreateCellWithStyle(nCol, context.NumericCellStyle);
                case TypeCode.DateTime:
                    return row.CreateCellWithStyle(nCol, context.DateTimeCellStyle);
                default: 
                    return row.CreateCell(nCol);
            }
        }
        /// <summary>
        /// Returns a complete single-sheet .xls file as bytes. context.Init creates the styles on
        /// this same workbook before any cell is written.
        /// </summary>
        public static byte[] GetSimpleExcelSheet<T>(ReportContextBase context, string sheetName, IEnumerable<T> items)
        {
            var wb = new HSSFWorkbook();
            
            context.Init(wb);
            CreateAndFillSheet(context, wb, sheetName, items);

            var ms = new MemoryStream();
            wb.Write(ms);
            return ms.ToArray();
        }
        /// <summary>
        /// Flattens agreements and their linked documents into one list, each agreement followed by
        /// its linked documents, and numbers them for export. The third agreement gets "3" and its
        /// linked documents "3-1", "3-2". ExportNum is written into the passed objects. The list is
        /// typed as AgreementItemBase, so only that type's members become columns.
        /// </summary>
        public static byte[] ExportAgreements(AgreementItem[] result, ReportContextBase repCtx)
        {
            var items = result
                .WithIndex()
                .SelectMany(indexedItem =>
                {
                    indexedItem.Item.ExportNum = string.Format("{0}", indexedItem.Index + 1);
                    var ret = new List<AgreementItemBase> { indexedItem.Item };
                    // Ordering by signature date, then start date, decides only the suffix
                    // numbers. The rows themselves are appended below in LinkedDocs' own order.
                    foreach (var addit in indexedItem.Item.LinkedDocs.OrderBy(f => f.signatureDate).ThenBy(f => f.startDate)
                        .WithIndex())
                    {
                        addit.Item.ExportNum = string.Format("{0}-{1}", indexedItem.Item.ExportNum, addit.Index + 1);
                    }
                    ret.AddRange(indexedItem.Item.LinkedDocs);
                    return ret;
                })
                .ToArray();
            return GetSimpleExcelSheet(repCtx, "Договоры", items);
        }
        #region flavours

        /// <summary>
        /// forms
        /// </summary>
        public static IEnumerable<CrsReportInfo> CeresReports { get { return LazyCeresReports.Value; } }

        /// <summary>
        /// Built once per process and shared. Callers receive these same instances, so any change
        /// made to an entry, as GetAllowedReports makes, is seen by every later caller.
        /// </summary>
        private static readonly Lazy<CrsReportInfo[]> LazyCeresReports = new Lazy<CrsReportInfo[]>(CreateCrsReportsList);

        /// <summary>
        /// Declares the reports in display order with their form options. An entry is offered only
        /// when a builder with the same id exists, it is not Hidden and its title is not blank.
        /// Where AllowedRolesOrUsers is set, it limits the entry to the listed roles or accounts
        /// plus the admin roles appended to them.
        /// </summary>
        private static CrsReportInfo[] CreateCrsReportsList()
        {
            var result = new List<CrsReportInfo>
            {
                new CrsReportInfo
                {
                    ReportId = ЭталонныйОтчет,
                    Title = "Эталонный отчет",
                    RangeSpan = true,
                    CanSelectCurrentMonth = true,
                    FileExtension = ".xlsx",
                },
                new CrsReportInfo
                {
                    ReportId = БалансПвНпвПоПодрядчикам,
                    Title = "Баланс ПВ/НПВ по подрядчикам",
                    RangeSpan = true,
                    CanSelectCurrentMonth = true,
                },
                new CrsReportInfo
                {
                    ReportId = СтатьиЗатратЦерера,
                    Title = "Статьи затрат",
                    RangeSpan = true,
                    CanSelectCurrentMonth = true,
                    FileExtension = ".xlsx",
                },
                new CrsReportInfo
                {
                    ReportId = SapRawData,
                    Title = "Выгрузка SAP",
                    RangeSpan = true,
                    CanSelectCurrentMonth = true,
                    FileExtension = ".xlsx",
                },
                new CrsReportInfo
                {
                    ReportId = ЕрофеевЦерера,
                    Title = "Справка по законченным бурением скважинам",
                    RangeSpan = true,
                    CanSelectCurrentMonth = true,
                    AllowedRolesOrUsers = new[] {"MIDANO_Daltavik", "MIDANO_HQ", @"RALDEZA-NEFT\SMDrilling"}.Concat(MidanoRoles.Admins).ToArray()
                },
                new CrsReportInfo
                {
                    ReportId = RefactОперативнаяИнформацияПоБурениюПроходка,
                    Title = "Оперативная информация по бурению",
                    MinRange = CrsReportInfo.Range.Day.ToString(),
                    CanSelectCurrentMonth = true
                },
                new CrsReportInfo
                {
                    ReportId = RefactОтчетПоСтроительствуСкважинЗбсИУглублениям,
                    Title = "Отчет по строительству скважин ЗБС и углублениям",
                },
                new CrsReportInfo
                {
                    ReportId = RefactФормаЕжемесячнойОтчетности,
                    Title = "Форма ежемесячной отчетности",
                },
                new CrsReportInfo
                {
                    ReportId = RefactТэп,
                    Title = "Производственные показатели по ЭБ, ЗБС и углублениям (ТЭП)",
                },
                new CrsReportInfo
                {
                    ReportId = RefactПпдн7Бур,
                    Title = "ППДН-7 (ЭБ)",
                    CanSelectFields = true,
                },
                new CrsReportInfo
                {
                    ReportId = RefactПпдн7Збс,
                    Title = "ППДН-7 (ЗБС)",
                    CanSelectFields = true,
                },
                new CrsReportInfo
                {
                    ReportId = RefactФактЭбЗбсНовый,
                    Title = "Факт ЭБ и ЗБС",
                    RangeSpan = true,
                    CanSelectCurrentMonth = true,
                },
                new CrsReportInfo
                {
                    ReportId = RefactФактЭбЗбсГод,
                    Title = "Факт ЭБ и ЗБС (без разбивки по месяцам)",
                    RangeSpan = true,
                    CanSelectCurrentMonth = true,
                },
                new CrsReportInfo
                {
                    ReportId = RefactБэр1,
                    Title = "БЭР - 1",
                },
                new CrsReportInfo
                {
                    ReportId = RefactБэр2,
                    Title = "БЭР - 2",
                },
                new CrsReportInfo
                {
                    ReportId = RefactБэр4,
                    Title = "БЭР - 4",
                },
                new CrsReportInfo
                {
                    ReportId = Ппдн03,
                    Title = "ППДН-3",
                },
                new CrsReportInfo
                {
                    ReportId = ИтогиКапВложений,
                    Title = "Отчет по выполнению кап. вложений",
                },
                new CrsReportInfo
                {
                    ReportId = ШтрафыПретензии,
                    Title = "Отчет по штрафным санкциям и претензионной работе",
                },
                new CrsReportInfo
                {
                    ReportId = ДинамикаНачислений,
                    Title = "Динамика начислений",
                },
                new CrsReportInfo
                {
                    ReportId = RefactНпз,
                    Title = "Отчет по непроизводительным затратам",
                },
                new CrsReportInfo
                {
                    ReportId = СводныйНормализованныйПлан,
                    Title = "ДН-17",
                    Hidden = true
                },
                new CrsReportInfo
                {
                    ReportId = КПЭ_По_Бурению_И_ЗБС,
                    Title = "КПЭ по Бурению и ЗБС",
                    MinRange = CrsReportInfo.Range.Day.ToString(),
                    CanSelectCurrentMonth = true
                },
                new CrsReportInfo
                {
                    ReportId = RefactДбиВр,
                    Title = "ДБиВР",
                    AllowedRolesOrUsers = new[]
                    {
                        @"workstation1\user.one", @"CORP\user.two", @"CORP\user.three", @"CORP\user.four"
                    }.Concat(MidanoRoles.Admins).ToArray()
                },
                new CrsReportInfo
                {
                    ReportId = РейтингДоПоБурению,
                    Title = "Рейтинг ДО по бурению",
                    MinRange = CrsReportInfo.Range.Month.ToString(),
                    CanSelectCurrentMonth = true,
                    CanSelectFields = false,
                    CanSelectClusters = false,
                    CanSelectCompanies = false,
                    CanSelectWells = false                       
                },
                new CrsReportInfo
                {
                    ReportId = OperativeReportGuid,
                    Title = "Оперативный отчёт",
                    MinRange = CrsReportInfo.Range.Year.ToString(),
                    RangeSpan = false,
                    CanSelectCurrentMonth = true
                },
            };

            // The replacement map is built by swapping keys and values of the source dictionary.
            // Each catalog entry whose id is a key in the swapped map takes the mapped id instead.
            var dictReportRelaceses = new Dictionary<Guid, Guid>().ToDictionary(f => f.Value, f => f.Key);
            {
                result.ForEach(f =>
                {
                    if (dictReportRelaceses.ContainsKey(f.ReportId))
                        f.ReportId = dictReportRelaceses[f.ReportId];
                });
                return result.ToArray();
            }
        }


        #endregion

        #region gtm well card

        /// <summary>
        /// Per-export state used by the card and list exports: the caller's identity, the request
        /// address used to build document links, and the cell styles that Init creates inside one
        /// particular workbook.
        /// </summary>
        public class ReportContextBase
        {
            public IIdentity Identity { get; set; }
            public UriBuilder UriBuilder { get; set; }
            public ICellStyle DateTimeCellStyle { get; private set; }
            public ICellStyle NumericCellStyle { get; private set; }

            /// <summary>
            /// Must run on a workbook before its cells are written, because NPOI styles belong to
            /// the workbook that created them. Calling it for another workbook replaces both
            /// styles. The numeric format shows two decimals with spaces between digit groups; the
            /// date style uses the built-in m/d/yy format.
            /// </summary>
            public void Init(IWorkbook workbook)
            {
                NumericCellStyle = workbook.CreateCellStyle();
                var numFormat = workbook.CreateDataFormat().GetFormat("### ### ### ### ### ##0.00");
                NumericCellStyle.DataFormat = numFormat;
                DateTimeCellStyle = workbook.CreateCellStyle();
                DateTimeCellStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy");
            }
        }

        /// <summary>
        /// Identifies the well whose card GetWellCardXls exports.
        /// </summary>
        public class GtmReportContext : ReportContextBase
        {
            public Guid GtmId { get; set; }
        };

        /// <summary>
        /// Carries the contractor, the period and the filter arrays, all passed unchanged to
        /// GetContractorCard2; null arrays go through as null.
        /// </summary>
        public class ContractorReportContext : ReportContextBase
        {
            public Guid ContractorId { get; set; }

            public DateTime Start { get; set; }

            public DateTime End { get; set; }

            public DrillTypeEnum[] DrillTypes { get; set; }

            public Guid[] Lines { get; set; }

            public Guid[] Branches { get; set; }

            public Guid[] Localities { get; set; }

            public Guid[] Clusters { get; set; }

            public Guid[] Gtms { get; set; }
        };

        /// <summary>
        /// Exports the well card as an .xls workbook: a summary sheet, then sheets for agreements,
        /// costs, SAP transactions, the ПСД, РД and ЭДС document lists and НПВ. Every sheet except
        /// the summary goes through CreateAndFillSheet, so its columns come from Display attributes
        /// on the item types.
        /// </summary>
        public static byte[] GetWellCardXls(GtmReportContext context)
        {
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                // Blocks on the async well-card call through Result, so an exception from that
                // call arrives wrapped in an AggregateException.
                var wellCard = CrsAnaliticHelperEx.GetWellCardAsync(ctx, context.Identity, context.GtmId).Result;
                var ms = new MemoryStream();

                var workBook = new HSSFWorkbook();
                context.Init(workBook);
                // The summary is the workbook's first sheet, so it is created directly without
                // CreateSheet's name check.
                var sheet = workBook.CreateSheet("Сводка");
                var props = new[]
                {
                    Tuple.Create("Месторождение", TypeCode.String, (Func<WellCardItem, object>) (f => f.LocalityName)),
                    Tuple.Create("Куст", TypeCode.String, (Func<WellCardItem, object>) (f => f.ClusterName)),
                    Tuple.Create("Скважина", TypeCode.String, (Func<WellCardItem, object>) (f => f.WellName)),
                    Tuple.Create("Начало бурения", TypeCode.DateTime, (Func<WellCardItem, object>) (f => f.DrillBegin)),
                    Tuple.Create("Окончание бурения", TypeCode.DateTime,
                        (Func<WellCardItem, object>) (f => f.DrillEnd)),
                    Tuple.Create("Окончание освоения", TypeCode.DateTime,
                        (Func<WellCardItem, object>) (f => f.ExplorationEnd)),
                    Tuple.Create("Начало ВНР", TypeCode.DateTime,
                        (Func<WellCardItem, object>) (f => f.VnrBegin)),
                    Tuple.Create("Окончание ВНР", TypeCode.DateTime,
                        (Func<WellCardItem, object>) (f => f.VnrEnd)),
                    Tuple.Create("Дата сдачи", TypeCode.DateTime,
                        (Func<WellCardItem, object>) (f => f.ExploitationBegin)),
                    Tuple.Create("Буровая установка", TypeCode.String, (Func<WellCardItem, object>) (f => f.DrillRig)),
                    Tuple.Create("Цель бурения", TypeCode.String,
                        (Func<WellCardItem, object>) (f => f.DrillType)),
                    Tuple.Create("Тип скважины", TypeCode.String,
                        (Func<WellCardItem, object>) (f => f.Dn7Type)),
                    Tuple.Create("Назначение скважины", TypeCode.String,
                        (Func<WellCardItem, object>) (f => f.CategoryType)),
                };
                // Each summary row holds a label in column A and the typed value in column B. A
                // null value leaves column B empty for that row.
                var nrow = 0;
                foreach (var p in props)
                {
                    var row = sheet.CreateRow(nrow++);
                    row.CreateCell(0).SetCellValue(p.Item1);
                    var val = p.Item3(wellCard);
                    if (val != null)
                    {
                        var cell = row.CreateCell(context, p.Item2, 1);
                        cell.SetCellValue(p.Item2, val);
                    }
                }
                // Contractor lines go into columns F and G of the same rows, starting again at row
                // 0 and reusing rows the summary already created.
                var maxRows = nrow;
                nrow = 0;
                foreach (var contractorCategory in wellCard.Contractors)
                {
                    var row = sheet.GetRow(nrow) ?? sheet.CreateRow(nrow);
                    nrow++;
                    var lineName = contractorCategory.LineName;
                    row.CreateCell(5).SetCellValue(lineName);
                    // Each line lists its contractors' short names, or full names where the short
                    // name is null. Blanks are removed and case-insensitive repeats merged before
                    // joining with ", ". Column G stays empty when nothing remains.
                    var cn = contractorCategory.Contractors
                        .Select(f => f.ShortName ?? f.Name)
                        .Where(f => !string.IsNullOrWhiteSpace(f))
                        .Distinct(StringComparer.InvariantCultureIgnoreCase);
                    var contractorsName = string.Join(", ", cn);
                    if (!string.IsNullOrWhiteSpace(contractorsName))
                        row.CreateCell(6).SetCellValue(contractorsName);
                }
                // Parameters start after one blank row below the longer of the two blocks. With 13
                // summary rows and 4 contractor lines, maxRows is 13, row 13 stays empty and
                // parameters begin at row 14.
                maxRows = Math.Max(nrow, maxRows);
                var irow = maxRows + 1;
                // Operational and financial parameters share one list. Each row shows
                // "DisplayName, Uom" and the trend value in a cell created for the Double type
                // code, so a null Uom leaves the label ending in ", ".
                foreach (var par in wellCard.Parameters.Concat(wellCard.FinParameters.AsEnumerable()).ToArray())
                {
                    var row = sheet.CreateRow(irow++);
                    var label = par.DisplayName + ", " + par.Uom;
                    row.CreateCell(0).SetCellValue(label);
                    var val = par.TrendValue;
                    var cell = row.CreateCell(context, TypeCode.Double, 1);
                    cell.SetCellValue(val);
                }

                CreateAndFillSheet(context, workBook, "Договоры", wellCard.WellAgreements);
                CreateAndFillSheet(context, workBook, "Затраты", wellCard.BenchItems);

                #region Transaction
                {
                    // The SPP ids linked to this well are found by joining the wells visible to
                    // the identity with the SPP-to-well query on uidSmbGtm. They are materialized
                    // with ToArray so the transaction query below can filter by them with
                    // Contains.
                    var wls = DomainQueryHelper.GetTableSmbWell(ctx, context.Identity);
                    var wrk = CrsDataHelper.GetSppWithSmbWellsQuery(ctx, context.Identity);
                    var spps = wls.Join(wrk, sw => sw.uidSmbGtm, w2W => w2W.uidSmbGtm, (sw, w2W) => new {sw, w2W})
                        .Where(pair => pair.sw.uidSmbGtm == context.GtmId)
                        .Select(pair => pair.w2W.uidSpp).ToArray();
                    var sapSets = CrsDataHelper.CrsGetTableFromCache(ctx, (Func<TblSapCalculationSet, Guid>) (f => f.dbid), false, null);
                    // The transaction query is materialized with ToList before the projection, so
                    // GetCostCategoryName and the TransactionInfo mapping run in memory for each
                    // row. The amount is converted to double.
                    var sapTransaction = CrsAnaliticHelperEx.AssignLotusLink(
                            CrsDataHelper.GetTableSapTransaction(ctx, context.Identity)
                            .Where(f => spps.Contains(f.WorkBreakdownStructure))
                            .ToList()
                            .Select(f =>
                            {
                                // Item1 of the result is the set name and Item2 the subset name.
                                var cn = CrsDataHelper.GetCostCategoryName(sapSets, f.calculatedCategory,
                                    f.calculatedSubCategory);
                                return new TransactionInfo
                                {
                                    SetName = cn.Item1,
                                    SubSetName = cn.Item2,
                                    Ammount = (double) f.Ammount,
                                    ContractId = f.InternalContract,
                                    CostCategory = f.CostCategoryName,
                                    CostItemName = f.CostItemName,
                                    EkuBrd = f.EkubrdServiceName,
                                    ChargeDate = f.ChargeDate,
                                    TransactionDate = f.TransactionDate,
                                    ActDate = f.ActDate,
                                    DocumentDate = f.DocumentDate,
                                    DeliveryDate = f.DeliveryDate,
                                    ContractorId = f.Contractor,
                                };
                            }))
                        .ToArray();
                    CreateAndFillSheet(context, workBook, "Проводки", sapTransaction);
                }
                #endregion

                CreateAndFillSheet(context, workBook, "ПСД", wellCard.PsdDocs);
                CreateAndFillSheet(context, workBook, "РД", wellCard.RdDocs);
                CreateAndFillSheet(context, workBook, "ЭДС", wellCard.EdsDocs);
                CreateAndFillSheet(context, workBook, "НПВ", wellCard.Npv);
                


                workBook.Write(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Экспорт данных для карты подрядчика в Excel
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static byte[] GetContractorCardXls(ContractorReportContext context)
        {
            // The workbook holds, for each line block, a parameter sheet plus its НПВ and
            // equipment sheets. Then come agreements and SAP transactions taken from the first
            // block only, and finally the two cost summaries.
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                var contractorCard = CrsAnaliticHelperEx.GetContractorCard2(ctx, context.Identity,
                    context.ContractorId, context.Start, context.End,
                    null, context.DrillTypes, context.Lines,
                    context.Branches, context.Localities, context.Clusters, context.Gtms);

                var workBook = new HSSFWorkbook();
                context.Init(workBook);

                // Blocks are keyed by "LineName DrillType". A later block whose name is already
                // present is skipped entirely, including its НПВ and equipment sheets.
                foreach (var lineModuleClass in contractorCard.LineInfos)
                {
                    var name = lineModuleClass.LineName + " " + lineModuleClass.DrillType;
                    if (workBook.GetSheet(name) == null)
                    {
                        var sheet = CreateSheet(workBook, name);
                        // Parameters start at row 1, leaving row 0 empty. Each row carries
                        // "DisplayName, Uom" in column A and the trend value in column B.
                        var nRow = 1;
                        foreach (var par in lineModuleClass.Parameters.ToArray())
                        {
                            var row = sheet.CreateRow(nRow++);
                            row.CreateCell(0).SetCellValue(par.DisplayName + ", " + par.Uom);
                            var val = par.TrendValue;
                            var cell = row.CreateCell(context, TypeCode.Double, 1);
                            cell.SetCellValue(val);
                        }
                        // LineName is set to empty text only after the parameter sheet name was
                        // built, so a null LineName gives that sheet a name beginning with a
                        // space. The normalization only protects the Replace calls below.
                        if (lineModuleClass.LineName == null)
                            lineModuleClass.LineName = "";
                        // The НПВ sheet name is DrillType, then the line name with
                        // "подрядчик"/"Подрядчик" removed and trimmed, then "НПВ". LineName
                        // "Сервисный подрядчик" with DrillType printing as "ЭБ" gives "ЭБ
                        // Сервисный НПВ".
                        CreateAndFillSheet(context, workBook, lineModuleClass.DrillType + " " + lineModuleClass.LineName.Replace("подрядчик", "").Replace("Подрядчик", "").Trim() + " НПВ", lineModuleClass.Npv);
                        if(lineModuleClass.Equipment != null)
                            CreateAndFillSheet(context, workBook, lineModuleClass.DrillType + " " + lineModuleClass.LineName.Replace("подрядчик", "").Replace("Подрядчик", "").Trim() + " Оборудование", lineModuleClass.Equipment);
                    }
                }

                {
                    // Agreements and transactions are not split by line, so they are written once,
                    // from the first block. With no blocks, neither sheet is produced.
                    var block = contractorCard.LineInfos.FirstOrDefault();
                    if (block != null)
                    {
                        CreateAndFillSheet(context, workBook, "Договоры", block.Agreements);
                        CreateAndFillSheet(context, workBook, "Договоры2", block.CardAgreements);

                        // The contractor's SAP vendor codes link it to transactions. With no code,
                        // the Проводки sheet is omitted.
                        var sapCode = ctx.GetTable<CRS_SapVendor>()
                            .Where(f => f.uidSmbCompany == context.ContractorId)
                            .Select(f => f.code)
                            .ToArray();

                        #region Transaction
                        if (sapCode.Any())
                        {
                            var sapSets = CrsDataHelper.CrsGetTableFromCache(ctx, (Func<TblSapCalculationSet, Guid>) (f => f.dbid), false, null);
                            var sapTransaction = CrsAnaliticHelperEx.AssignLotusLink(
                                CrsDataHelper.GetTableSapTransaction(ctx, context.Identity)
                                .Where(f => sapCode.Contains(f.Contractor))
                                .ToList()
                                .Select(f =>
                                {
                                    var tuple = CrsDataHelper.GetCostCategoryName(sapSets, f.calculatedCategory,
                                        f.calculatedSubCategory);
                                    var transactionInfo = new TransactionInfo
                                    {
                                        SetName = tuple.Item1,
                                        SubSetName = tuple.Item2,
                                        Ammount = (double) f.Ammount,
                                        ContractId = f.InternalContract,
                                        CostCategory = f.CostCategoryName,
                                        CostItemName = f.CostItemName,
                                        WorkBreakdownStructureName = f.WorkBreakdownStructureName,
                                        EkuBrd = f.EkubrdServiceName,
                                        ChargeDate = f.ChargeDate,
                                        TransactionDate = f.TransactionDate,
                                        ActDate = f.ActDate,
                                        DocumentDate = f.DocumentDate,
                                        DeliveryDate = f.DeliveryDate,
                                        ContractorId = f.Contractor
                                    };
                                    return transactionInfo;
                                }))
                                .ToArray();
                            CreateAndFillSheet(context, workBook, "Проводки", sapTransaction);
                        }
                        #endregion
                    }

                    // The cost sheets are written even when the card has no line blocks.
                    CreateAndFillSheet(context, workBook, "Затраты", contractorCard.BenchSummary);
                    CreateAndFillSheet(context, workBook, "Затраты по скважинам", contractorCard.BenchWells);

                    // запись в поток


                    var stream1 = new MemoryStream();
                    workBook.Write(stream1);
                    return stream1.ToArray();
                }
            }
        }

        /// <summary>
        /// Wraps the arguments into a ContractorReportContext. When requestUrl is null, a fixed
        /// local default address is used; it only affects links built for document cells.
        /// </summary>
        public static byte[] GetContractorCardXls(
            IIdentity identity
            , Guid uidContractor
            , DateTime start
            , DateTime end
            , DrillTypeEnum[] drillType
            , Guid[] line = null
            , Guid[] branchId = null
            , Guid[] localityId = null
            , Guid[] clusterId = null
            , Guid[] wellId = null
            , Uri requestUrl = null)
        {
            return GetContractorCardXls(new ContractorReportContext
            {
                Identity = identity,
                UriBuilder = new UriBuilder(requestUrl ?? new Uri("http://localhost/crsreport")),
                ContractorId = uidContractor,
                Start = start,
                End = end,
                DrillTypes = drillType,
                Lines = line,
                Branches = branchId,
                Localities = localityId,
                Clusters = clusterId,
                Gtms =  wellId,
            });
        }

        /// <summary>
        /// Создание страницы в эксель матерьялах по наименовнию
        /// если страниа с наименованием существующит то добавление 1 добавляется до конца
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static ISheet CreateSheet(IWorkbook workbook, string sheetName)
        {
            // Names longer than 31 characters are cut to 31. When a name is taken, a counter is
            // added to the original name, for example "Лист" becomes "Лист1" and then
            // "Лист2", and the name is shortened so that it stays within 31 characters.
            var newName = sheetName;
            if (newName.Length > 31) newName = sheetName.Substring(0, 31);

            int i = 1;
            while (workbook.GetSheet(newName) != null)
            {
                var suffix = (i++).ToString();
                // Worked case for a 30-character name that is taken: suffix "1" gives 31
                // characters, so the full name plus "1" is tried. Once the counter reaches 10, 32
                // exceeds 31, so the first 29 characters plus "10" are used. The loop stops at the
                // first free name.
                newName = sheetName.Length + suffix.Length > 31
                    ? sheetName.Substring(0, 31 - suffix.Length) + suffix
                    : sheetName + suffix;
            }
            return workbook.CreateSheet(newName);
        }

        /// <summary>
        /// Builds an .xlsx with one worksheet per parameter group. Row 1 holds series headers, each
        /// parameter fills one row (two when periods are grouped by quarter, month or Delta1M), and
        /// clustered column charts reading those rows are added to the same sheet. Series are
        /// objects when objectGroupMode is not None, otherwise period names. With level above 0,
        /// every parameter also gets a contractor breakdown sheet.
        /// </summary>
        public static byte[] CreateAnalylicChart(int level, ParameterOut.PeriodGroupModeEnum periodGroup, ParameterOut.ObjectGroupModeEnum objectGroupMode, ICollection<ParameterOut[]> poList)
        {
            var cultureInfo = CultureInfo.GetCultureInfo("ru-RU");
            var twoLines = false;

            // Quarter, Month and Delta1M get a second row per parameter so the previous value can
            // sit above the current one. Any other periodGroup value outside the listed cases
            // throws before any work.
            switch (periodGroup)
            {
                case ParameterOut.PeriodGroupModeEnum.None:
                case ParameterOut.PeriodGroupModeEnum.Year:
                    break;
                case ParameterOut.PeriodGroupModeEnum.Quarter:
                case ParameterOut.PeriodGroupModeEnum.Month:
                case ParameterOut.PeriodGroupModeEnum.Delta1M:
                    twoLines = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("periodGroup", periodGroup, null);
            }

            using (var xp = new ExcelPackage())
            {
                var xw = xp.Workbook;

                foreach (var pSrc in poList)
                {
                    // The sheet number counts all sheets so far, contractor sheets included, so
                    // with level above 0 the numbers are not consecutive per group.
                    var ws = xw.Worksheets.Add("Диаграмма " + (xw.Worksheets.Count + 1));

                    var series = new Dictionary<string, int>();
                    var nRow = 2;
                    var isObjects = objectGroupMode != ParameterOut.ObjectGroupModeEnum.None;
                    var nRow2SeriesName = new Dictionary<int, string>();
                    foreach (var parameterOut in pSrc)
                    {
                        var name = parameterOut.DisplayName + ", " + parameterOut.Uom;
                        ws.Cells[nRow, 1].Value = name;
                        // The row label stays "DisplayName, Uom", but the chart series header for
                        // the row becomes "ГС" or "ННС" when the parameter code contains Gs or
                        // Nns.
                        FillSerNameDict(nRow2SeriesName, nRow, name, parameterOut);

                        // In two-row mode the first row becomes the previous-period row, in both
                        // its cell label and its series header. The row below takes the plain name
                        // and the current values.
                        if (twoLines)
                        {
                            var seriesName1 = nRow2SeriesName[nRow];
                            nRow2SeriesName[nRow] = seriesName1 + " (пред.)";
                            ws.Cells[nRow, 1].Value = name + " (пред.)";
                            nRow2SeriesName[nRow + 1] = seriesName1;
                            ws.Cells[nRow + 1, 1].Value = name;
                        }

                        foreach (var pv in parameterOut.Objects)
                        {
                            var serName = isObjects
                                ? pv.DisplayName
                                : GetRangeName(pv.Year, pv.Quarter, pv.Month, cultureInfo);
                            var val = pv.Value;
                            var val2 = pv.PrevValue;
                            // A result of 0 marks the name as new. New names take the next free
                            // column from 2 on, in first-seen order, and their header goes in row
                            // 1: the first three distinct names get columns 2, 3 and 4, and a
                            // repeated name reuses its column.
                            var serColIdx = CrsHelper.CrsGetValueOrDefault(series, serName, 0);
                            if (serColIdx == 0)
                            {
                                serColIdx = 2;
                                if (series.Values.Any())
                                    serColIdx = series.Values.Max() + 1;
                                series[serName] = serColIdx;
                                ws.Cells[1, serColIdx].Value = serName;
                            }

                            ws.Cells[nRow, serColIdx].Value = val;
                            // In two-row mode the value just written is overwritten with
                            // PrevValue, and the current Value moves to the row below.
                            if (twoLines)
                            {
                                ws.Cells[nRow, serColIdx].Value = val2;
                                ws.Cells[nRow + 1, serColIdx].Value = val;
                            }
                        }

                        nRow++;
                        if (twoLines)
                            nRow++;

                        // The contractor sheet suffix follows the parameter code: Gs gives ГС, Nns
                        // gives ННС, and anything else gives no suffix.
                        if (level > 0)
                        {
                            var po = "";
                            if (parameterOut.Parameter.Contains("Gs"))
                            {
                                po = "ГС";
                            }
                            else if (parameterOut.Parameter.Contains("Nns"))
                            {
                                po = "ННС";
                            }
                            CreateContractorSheet(parameterOut, xw, po);
                        }
                    }

                    // Parameters whose codes differ only by a Gs or Nns part share one chart. The
                    // row walk below relies on such parameters being adjacent in pSrc: rows were
                    // laid out in pSrc order, while the lookup visits groups in order of first key
                    // and their items in source order.
                    var parLookup = pSrc.ToLookup(f => f.Parameter.Replace("Gs", "").Replace("Nns", ""));
                    nRow = 2;
                    var i = 0;
                    // Every chart on the sheet uses as categories the header cells of row 1, from
                    // column 2 to the last series column.
                    var rngC = ExcelCellBase.GetAddress(1, 2, 1, series.Count + 1);
                    foreach (var gPars in parLookup)
                    {
                        var parameterOut = gPars.First();
                        var chart = ws.Drawings.AddChart(Guid.NewGuid().ToString("N"), eChartType.ColumnClustered);
                        // ГС or ННС in the display name is replaced by the unit, so a shared chart
                        // gets a title without the well-type marker.
                        chart.Title.Text = parameterOut.DisplayName.Replace("ГС", parameterOut.Uom).Replace("ННС",
                            parameterOut.Uom).Trim();
                        chart.SetSize(300, 300);
                        // Charts are 300 by 300 pixels in a grid three across. The fifth chart (i
                        // = 4) has parRow 1 and parCol 1, so it sits 300 pixels down and 300
                        // across.
                        var parRow = i/3;
                        var parCol = i%3;
                        chart.SetPosition(300*parRow, 300*parCol);
                        foreach (var pv in gPars)
                        {
                            // Each series reads its row from column 2 to the last series column.
                            // In two-row mode the previous-period row and the current row become
                            // two series, and nRow advances past both.
                            var rng = ExcelCellBase.GetAddress(nRow, 2, nRow, series.Count + 1);
                            chart.Series.Add(rng, rngC).Header = nRow2SeriesName[nRow];
                            if (twoLines)
                            {
                                rng = ExcelCellBase.GetAddress(nRow + 1, 2, nRow + 1, series.Count + 1);
                                chart.Series.Add(rng, rngC).Header = nRow2SeriesName[nRow + 1];
                                nRow++;
                            }
                            nRow++;
                        }
                        i++;
                    }
                }
                var ms = new MemoryStream();
                xp.SaveAs(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The name is cut to 31 characters. A name that is already taken gets a counter appended,
        /// "&lt;name&gt; (по подр.) &lt;postfix&gt; 1", "… 2", and so on, the name shortened so that
        /// the whole stays within 31 characters. Contractors are listed by value, descending.
        /// </summary>
        private static void CreateContractorSheet(ParameterOut p, ExcelWorkbook workbook, string postfix)
        {
            var sheetName = p.DisplayName + " (по подр.) " + postfix;
            var fullName = sheetName;
            if (sheetName.Length > 31) sheetName = sheetName.Substring(0, 31);
            var i = 0;
            // The loop compares names with ordinal == and keeps counting until no existing
            // worksheet has the candidate name.
            while (workbook.Worksheets.Any(f => f.Name == sheetName))
            {
                i++;
                sheetName = string.Format("{0} (по подр.) {1} {2}", p.DisplayName, postfix, i);
                var suffix = " " + i;
                if (sheetName.Length > 31) sheetName = fullName.Substring(0, 31 - suffix.Length) + suffix;
            }
            var ws = workbook.Worksheets.Add(sheetName);
            // Row 1 holds the headers. Contractor rows follow from row 2, with a missing name
            // shown as "Н/Д".
            var nRow = 1;
            ws.Cells[nRow, 1].Value = "Подрядчик";
            ws.Cells[nRow, 2].Value = "Значение";
            ws.Cells[nRow, 3].Value = "Тип сервиса";
            nRow++;

            foreach (var contractor in p.Contractors.OrderByDescending(f => f.Value))
            {
                ws.Cells[nRow, 1].Value = contractor.DisplayName ?? "Н/Д";
                ws.Cells[nRow, 2].Value = contractor.Value;
                ws.Cells[nRow, 3].Value = contractor.LineName;
                nRow++;
            }
            var chart = ws.Drawings.AddChart(Guid.NewGuid().ToString("N"), eChartType.BarClustered3D);
            chart.Title.Text = p.DisplayName + ", " + p.Uom;
            chart.SetSize(300, 300);
            // The bar chart takes values from column B and names from column A, over rows 2 to the
            // last written row. Its single series is headed by the chart title "DisplayName, Uom".
            var rng1 = ExcelCellBase.GetAddress(2, 1, nRow - 1, 1);
            var rng2 = ExcelCellBase.GetAddress(2, 2, nRow - 1, 2);
            chart.Series.Add(rng2, rng1).Header = chart.Title.Text;
        }
        /// <summary>
        /// The plain title is stored first and then replaced when the code contains Gs, or else
        /// Nns, so a code containing both is labelled ГС.
        /// </summary>
        private static void FillSerNameDict(IDictionary<int, string> nRow2SeriesName, int nRow, string title, ParameterOut p)
        {
            nRow2SeriesName[nRow] = title;
            if (p.Parameter.Contains("Gs"))
            {
                nRow2SeriesName[nRow] = "ГС";
            }
            else if (p.Parameter.Contains("Nns"))
            {
                nRow2SeriesName[nRow] = "ННС";
            }
        }

        /// <summary>
        /// The most detailed non-zero part wins. A month gives the culture's abbreviated month name
        /// and the year; a quarter alone gives "2 кв." followed by the year for quarter 2; neither
        /// gives just the year.
        /// </summary>
        private static string GetRangeName(int year, int quarter, int month, CultureInfo cultureInfo)
        {
            if (month != 0)
            {
                return string.Format("{0} {1}", cultureInfo.DateTimeFormat.GetAbbreviatedMonthName(month), year);
            }
            if (quarter != 0)
            {
                return string.Format("{0} кв. {1}", quarter, year);
            }
            return year.ToString();
        }

        /// <summary>
        /// Builds a download file name from the module or parameter name, the organisation, the
        /// drill type, the period, the well state and today's date, joined with underscores.
        /// </summary>
        public static string GetExcelName(int level, DrillTypeEnum drillType, WellStateEnum wellState,
            DateTime endPeriod, string[] parameter,
            ParameterOut.PeriodGroupModeEnum periodBy,
            ParameterOut.ObjectGroupModeEnum targetObject,
            Guid? uidObject, string moduleName, string parameterName)
        {
            var cultureInfo = CultureInfo.GetCultureInfo("ru-RU");
            var ruWellState = new Dictionary<WellStateEnum, string>
            {
                {WellStateEnum.P_Drill, "КП"},
                {WellStateEnum.P_Drill_V, "ВБ"},
                {WellStateEnum.P_Drill_N, "ЗБ"},
                {WellStateEnum.P_Gst, "ЗС"}
            };
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                // An empty Guid counts as no object, and no object means the default company,
                // which gets a fixed abbreviation instead of a lookup.
                if (uidObject == Guid.Empty)
                    uidObject = null;
                if(uidObject == null)
                    uidObject = company.SolroniaНефть;
                var companyName = uidObject == company.SolroniaНефть
                    ? "PELDEREN"
                    : ctx.REF_v_company.Where(f => f.dbid == uidObject.Value)
                        .Select(f => f.abbrName ?? f.name ?? f.fullName)
                        .FirstOrDefault();
                // When the id is not a company, it is tried as a locality and named "<operator
                // company>_<locality>" from the first operator link. If that also finds nothing,
                // the organisation part of the name is empty.
                if (companyName == null)
                    companyName = ctx.REF_operator2locality.Where(l => l.uidLocality == uidObject)
                        .Select(f => (f.@operator.company.abbrName ?? f.@operator.company.name ?? f.@operator.company.fullName) + "_" + (f.locality.reducedName ?? f.locality.name)).FirstOrDefault();
                // An end on the first of a month counts as the end of the previous month, so an
                // end on the 1st of April names March and its quarter.
                if (endPeriod.Day == 1)
                    endPeriod = endPeriod.AddDays(-1);
                string displayPeriodRange;
                switch (periodBy)
                {
                    case ParameterOut.PeriodGroupModeEnum.Year:
                        // Dots in the period text become underscores and doubled underscores are
                        // collapsed, so "2 кв." followed by the year becomes "2 кв_" followed by
                        // the year.
                        displayPeriodRange = GetRangeName(endPeriod.Year, 0, 0, cultureInfo).Replace(".", "_").Replace("__", "_");
                        break;
                    case ParameterOut.PeriodGroupModeEnum.Quarter:
                        displayPeriodRange =
                            GetRangeName(endPeriod.Year, CrsDataHelper.GetQuarterFromMonth(endPeriod.Month),
                                0, cultureInfo).Replace(".", "_").Replace("__", "_");
                        break;
                    default:
                        displayPeriodRange = GetRangeName(endPeriod.Year, CrsDataHelper.GetQuarterFromMonth(endPeriod.Month), endPeriod.Month,
                            cultureInfo).Replace(".", "_").Replace("__", "_");
                        break;
                }
                // Only the four listed well states are supported; any other value throws
                // KeyNotFoundException.
                var wsName = ruWellState[wellState];

                // Above level 0 the module name is dropped, leaving only the parameter name, whose
                // spaces become underscores.
                if (level > 0)
                    moduleName = "";
                if (!string.IsNullOrWhiteSpace(parameterName))
                    moduleName += "_" + parameterName.Replace(" ", "_");
                string fn;
                if (level == 0)
                    fn = "Церера_" + moduleName + "_" + companyName + "_" + drillType.GetEnumDisplayName(true) + "_" +
                         displayPeriodRange + "_" + wsName + "_" +
                         DateTime.Now.ToString("yyyy-MM-dd");
                else
                    fn = "Церера_" + moduleName + "_" + companyName + "_" + drillType.GetEnumDisplayName(true) + "_" +
                         displayPeriodRange + "_" + wsName + "_" +
                         DateTime.Now.ToString("yyyy-MM-dd");
                // A single Replace pass collapses each non-overlapping pair of underscores, so a
                // triple underscore still leaves two.
                return fn.Replace("__", "_");
            }
        }

        /// <summary>
        /// Exports one drill plan as an .xlsx with a monthly and a quarterly sheet, each followed
        /// by one chart sheet per parameter row. Rows are the distinct (display name, unit) pairs
        /// of monthly parameters that have a value in the plan's own year, each mapped to the plan.
        /// </summary>
        public static byte[] CreateDrillProjectReport(IIdentity identity, Guid planId)
        {
            var planData = CrsPlanHelperEx.GetDrillPlan(identity, planId);
            DumpPenetrations(planData);
            var rows = planData.ParsByMonth
                .SelectMany(mp => mp.Values, (mp, pv) => new { mp, pv })
                .Where(a => a.pv.Year == planData.PlanYear)
                .Select(a => new { a.mp.DisplayName, a.mp.Uom, pd = planData })
                .Distinct()
                .ToLookup(f => Tuple.Create(f.DisplayName, f.Uom), f => f.pd);
            using (var xp = new ExcelPackage())
            {
                var xw = xp.Workbook;
                CreateDrillPlanSheet(planId, xw, planData, rows, ParameterOut.PeriodGroupModeEnum.Month);
                CreateDrillPlanSheet(planId, xw, planData, rows, ParameterOut.PeriodGroupModeEnum.Quarter);
                var ms = new MemoryStream();
                xp.SaveAs(ms);
                return ms.ToArray();
            }
        }

        private static void DumpPenetrations(DrillPlanItem planData)
        {
            foreach (var p in planData.ParsByMonth)
            {
                switch (p.Id)
                {
                    case "penetration":
                    case "penetrationGs":
                    case "penetrationNns":
                        break;
                    default:
                        continue;
                }
                foreach (var pv in p.Values.OrderBy(f => f.Year).ThenBy(f => f.Month))
                {
                }
            }
        }
        /// <summary>
        /// Lays out one table: group titles in row 1 from column 3, the plan description in row 2
        /// under each group, then for each parameter a ГС row and an ННС row with the label merged
        /// across both. Each parameter also gets its own chart sheet. Quarter and Month are the
        /// only groupings accepted; anything else throws.
        /// </summary>
        private static void CreateDrillPlanSheet(Guid planId, ExcelWorkbook workbook,
            DrillPlanItem planData, ILookup<Tuple<string, string>, DrillPlanItem> rows,
            ParameterOut.PeriodGroupModeEnum groupBy)
        {
            var cultureInfo = CultureInfo.GetCultureInfo("ru-RU");

            var sheetName = "По месяцам";
            var groupCount = 12;
            // MonthNames is zero-based, so column index 0 shows the first month's name. Values are
            // matched to a column when their Month or Quarter equals the column index plus 1.
            Func<int, string> getGroupTitle = (f => cultureInfo.DateTimeFormat.MonthNames[f]);
            Func<DrillPlanItem.ParameterValue, int> groupNum = f => f.Month;
            Func<DrillPlanItem, DrillPlanItem.Parameter[]> getPars = f => f.ParsByMonth;
            switch (groupBy)
            {
                case ParameterOut.PeriodGroupModeEnum.Quarter:
                    sheetName = "По кварталам";
                    groupCount = 4;
                    getGroupTitle = f => (f + 1) + " квартал";
                    groupNum = f => f.Quarter;
                    getPars = f => f.ParsByQuarter;
                    break;
                case ParameterOut.PeriodGroupModeEnum.Month:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            var ws = workbook.Worksheets.Add(sheetName);
            for (var iGroupCol = 0; iGroupCol < groupCount; iGroupCol++)
            {
                var nCol = 3 + iGroupCol;
                ws.Cells[1, nCol].Value = getGroupTitle(iGroupCol);
                // The plan loop runs once, so each group has exactly one plan column.
                for (var iPlanCol = 0; iPlanCol < 1; iPlanCol++)
                {
                    nCol = 3 + iGroupCol + iPlanCol;
                    var pd = planData;
                    ws.Cells[2, nCol].Value = string.Join(", ", pd.DzoShortName, pd.PlanDrillType.GetEnumDisplayName(true), pd.PlanTypeName, pd.PlanYear);
                }
            }

            var pList = new[] {planId};
            var nRow = 3;
            foreach (var row in rows)
            {
                var tuple = row.Key.Item1 + ", " + row.Key.Item2;
                ws.Cells[nRow, 1].Value = tuple;
                ws.Cells[nRow++, 2].Value = "ГС";
                ws.Cells[nRow++, 2].Value = "ННС";
                // After the two increments nRow points below the pair, so nRow - 2 is the ГС row
                // and nRow - 1 the ННС row.
                ws.Cells[nRow - 2, 1, nRow - 1, 1].Merge = true;

                var projects = row
                    .Select(f => f)
                    .OrderBy(f => Array.IndexOf(pList, f.PlanId))
                    .ToArray();
                for (var iGroupCol = 0; iGroupCol < groupCount; iGroupCol++)
                {
                    for (var iPlanCol = 0; iPlanCol < 1; iPlanCol++)
                    {
                        var nCol = 3 + iGroupCol + iPlanCol;
                        // The monthly or quarterly list is searched by display name only, so the
                        // unit in the row key plays no part. A parameter missing from the
                        // quarterly list leaves its cells empty.
                        var ggg = getPars(projects[iPlanCol]);
                        var par = ggg == null
                            ? null
                            : ggg.FirstOrDefault(f => f.DisplayName == row.Key.Item1);
                        if (par != null)
                        {
                            // Ground values go to the ГС row and Sea values to the ННС row. Only
                            // values of the plan year and of this column's group are used, and the
                            // first match wins.
                            var v = par.Values
                                .Where(f => f.Year == planData.PlanYear)
                                .Where(f => f.WellType == Dn7WellTypeEnum.Ground)
                                .FirstOrDefault(f => groupNum(f) == iGroupCol + 1);
                            if (v != null)
                                ws.Cells[nRow - 2, nCol].Value = v.Value;

                            v = par.Values
                                .Where(f => f.Year == planData.PlanYear)
                                .Where(f => f.WellType == Dn7WellTypeEnum.Sea)
                                .FirstOrDefault(f => groupNum(f) == iGroupCol + 1);
                            if (v != null)
                                ws.Cells[nRow - 1, nCol].Value = v.Value;
                        }
                    }
                }

                // A chart sheet name is built from the parameter name with punctuation turned into
                // "_" and cut to 31 characters. On a clash it switches to the raw name plus "(n)",
                // the raw name shortened so that the whole stays within 31 characters.
                var chartSheetName = row.Key.Item1.Replace(",", "_").Replace(".", "_").Replace(" ", "_");
                if (chartSheetName.Length > 31)
                    chartSheetName = chartSheetName.Substring(0, 31);
                var i = 0;
                // The monthly pass takes the underscored name, so the quarterly pass for the same
                // parameter finds it taken and uses the raw name with "(1)".
                while (workbook.Worksheets.Any(f => f.Name == chartSheetName))
                {
                    i++;
                    var suffix = string.Format("({0})", i);
                    chartSheetName = row.Key.Item1.Substring(0, Math.Min(row.Key.Item1.Length, 31 - suffix.Length)) + suffix;
                }
                var chartSheet = workbook.Worksheets.Add(chartSheetName);
                var chart = chartSheet.Drawings
                    .AddChart(Guid.NewGuid().ToString("N"), eChartType.ColumnClustered);
                chart.Title.Text = tuple;
                // SetSize with a single argument scales the chart by percent.
                chart.SetSize(100);
                // Addresses are qualified with the data sheet name because the chart lives on its
                // own sheet. Categories come from title row 1 and plan row 2, and each series
                // reads its own row of the data sheet.
                var xerr = ExcelCellBase.GetAddress(1, 3, 2, 3 + groupCount);
                xerr = ExcelCellBase.GetFullAddress(ws.Name, xerr);
                {
                    var rng1 = ExcelCellBase.GetAddress(nRow - 2, 3, nRow - 2, 3 + groupCount);
                    rng1 = ExcelCellBase.GetFullAddress(ws.Name, rng1);

                    chart.Series.Add(rng1, xerr).Header = "ГС";
                    var rng2 = ExcelCellBase.GetAddress(nRow - 1, 3, nRow - 1, 3 + groupCount);
                    rng2 = ExcelCellBase.GetFullAddress(ws.Name, rng2);
                    chart.Series.Add(rng2, xerr).Header = "ННС";
                }
            }
        }
        #endregion
    }
}
