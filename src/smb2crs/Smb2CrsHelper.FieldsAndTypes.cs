/*
 * Holds shared static state and small helpers for the Smb2CrsHelper partial class: a logger, the
 * process's Windows identity, fixed equipment-class and SAP category sets, a table of manual-input
 * member names, and several data-holder types. PreCreateRepors opens a wellsite context, then
 * builds two company reports over a fixed one-year span through ProcessCompanyStructure, which
 * passes a ReportData to CrsReportHelper.CreateCrsReport. GetWellPath turns trajectory points into
 * a computed WellPath, and the intensity helpers then sample that path once per whole unit of
 * depth to get maximum and average rate. EraData reads its values from a JSON string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using BLToolkit.Data;
using crs;
using Crs.Db;
using crs.Helpers;
using crs.model.Api;
using crs.reports;
using DrillProject.Common;
using DrillProject.Data;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.SqlQuery;
using Newtonsoft.Json.Linq;
using NLog;
using Oracle.ManagedDataAccess.Client;
using PetroViser.Well.Path;
using crs.Api;

namespace smb2crs
{
    public static partial class Smb2CrsHelper
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captured once when the class is initialised, so every creator, editor and report author
        /// name written through this class is the account that started the process.
        /// </summary>
        public static readonly IIdentity Identity = WindowsIdentity.GetCurrent();

        #region private
        /// <summary>
        /// The order of these four entries matters: the three subsets below are cut by position, so
        /// inserting or reordering entries changes which classes count as bits, motors or the
        /// rotary system.
        /// </summary>
        private static readonly Guid[] BitOrMotorsOrRusClasses = new[]
        {
            REF_equipment_class.ДОЛОТО,
            REF_equipment_class.БУРИЛЬНАЯ_ГОЛОВКА,
            REF_equipment_class.ЗАБОЙНЫЙ_ДВИГАТЕЛЬ,
            REF_equipment_class.РОТОРНАЯ_УПРАВЛЯЕМАЯ_СИСТЕМА
        };

        /// <summary>
        /// The first two entries, ДОЛОТО and БУРИЛЬНАЯ_ГОЛОВКА.
        /// </summary>
        private static readonly Guid[] BitsClasses = BitOrMotorsOrRusClasses.Take(2).ToArray();
        /// <summary>
        /// The third entry only, ЗАБОЙНЫЙ_ДВИГАТЕЛЬ.
        /// </summary>
        private static readonly Guid[] MotorsClasses = BitOrMotorsOrRusClasses.Skip(2).Take(1).ToArray();
        /// <summary>
        /// The fourth entry only, РОТОРНАЯ_УПРАВЛЯЕМАЯ_СИСТЕМА.
        /// </summary>
        private static readonly Guid[] RusClasses = BitOrMotorsOrRusClasses.Skip(3).Take(1).ToArray();

        private static readonly Guid[] SapSubCategories = new[]
        {
            TblSapCalculationSet.ВмрМонтаж,
            TblSapCalculationSet.ОсвоениеСтоимостьУслугБригадОсвоенияТкрс
        };

        /// <summary>
        /// All steps share one try, so if the operator query or the first report throws, the later
        /// reports are not built. The exception goes to CrsHelper.WriteException, and FlushLog runs
        /// whether or not the steps succeed.
        /// </summary>
        internal static void PreCreateRepors()
        {
            try
            {
                // The context is disposed before the reports are built, so the report calls do not
                // share this connection.
                using (var db = CrsDataHelper.CreateWellsiteContext())
                {
                    //Проверим, что организации есть в справочнике: 
                    db.GetTable<REF_operator>().Where(f => CrsDataHelper.IncludedSmbDzo.Contains(f.dbid))
                                               .Where(f => f.dbid == Crs.Db.Integration.Smb.company.PeldaniaНовыйПорт)
                                               .ToArray();
                }

                ProcessCompanyStructure(new DateTime(2017, 1, 1), new DateTime(2017, 12, 31),
                    CrsReportHelper.БалансПвНпвПоПодрядчикам, Crs.Db.Integration.Smb.company.PeldaNia);
                ProcessCompanyStructure(new DateTime(2017, 1, 1), new DateTime(2017, 12, 31),
                    Guid.Parse("0E3340BD-B794-4824-9588-AF747319D3F9"), Crs.Db.Integration.Smb.company.PeldaniaМуравленко);
            }
            catch (Exception ex)
            {
                CrsHelper.WriteException(Log, ex);
            }
            finally
            {
                CrsHelper.FlushLog();
            }
        }


        /// <summary>
        /// Builds a company-scoped ReportData for the given period and report id. The params array
        /// lets one call cover several companies at once. The report is attributed to the cached
        /// Identity name, and a console line is printed once CreateCrsReport returns.
        /// </summary>
        private static void ProcessCompanyStructure(DateTime dtFrom, DateTime inclusiveDateTo, Guid reportId, params Guid[] companyIds)
        {
                var rd = new ReportData
                {
                    ObjectsType = ReportData.Company,
                    Objects = companyIds,
                    ReportID = reportId,
                    DateFrom = dtFrom,
                    InclusiveDateTo = inclusiveDateTo,
                };
                var identity = Identity;
                CrsReportHelper.CreateCrsReport(rd, identity.Name);
                Console.WriteLine("Builded");
        }

        /// <summary>
        /// Points lacking any of azimuth, zenith or depth are dropped, not defaulted. The rest go
        /// into one polyline computed with МетодМинимальнойКривизны, and the path is calculated
        /// before it is returned, so callers can query it right away.
        /// </summary>
        private static WellPath GetWellPath(IEnumerable<wsr_trajectory_point> points, bool angleInRadians = false)
        {
            var path = new WellPath();
            var polyLine = new PolyLine { CalcMode = PolyLineCalcMode.МетодМинимальнойКривизны };

            var pathPoints = points.Where(item => item.azimuth != null && item.zenith != null && item.depth != null).Select(item => new PathPoint(0, 0, 0, item.azimuth.GetValueOrDefault(),  item.zenith.GetValueOrDefault(),  item.depth.GetValueOrDefault())).ToList();
            polyLine.Points.AddRange(pathPoints);
            // Converts to degrees when the source stores radians: an azimuth of π/2 becomes π/2 ×
            // 180/π = 90.
            if (angleInRadians)
                polyLine.Points.ForEach(p =>
                {
                    p.Azimuth = p.Azimuth * (180 / Math.PI);
                    p.Zenith = p.Zenith * (180 / Math.PI);
                });
            // Sorting happens after conversion and before Calc, so input points may arrive in any
            // depth order.
            polyLine.SortByDepth();
            path.Sections.Add(polyLine);
            path.Calc();
            return path;
        }

        /// <summary>
        /// Samples the path at depthTop, depthTop+1, … up to depthBottom. For example, 100 to 102.5
        /// samples 100, 101 and 102. It returns null when the two depths are treated as equal by
        /// FloatHelper.IsZero, when depthTop is above depthBottom so the loop never runs, or when
        /// no sample yields a usable rate.
        /// </summary>
        private static double? GetMaxIntensity(WellPath path, double depthTop, double depthBottom)
        {
            if (FloatHelper.IsZero(depthTop - depthBottom)) return null;

            double? maxIntensity = null;
            
            for (var depth = depthTop; depth <= depthBottom; depth++)
            {
                try
                {
                    // Depth is first mapped to a path parameter, and the point info is read at
                    // that parameter rather than at the raw depth.
                    var distance = path.GetT(depth);
                    var pointInfo = path.GetPointInfo(distance);
                    if (pointInfo == null)
                        continue;

                    // Rates above 10 are left out of the result entirely, so they cannot become
                    // the maximum.
                    if (pointInfo.Rate > 10) continue;

                    if (maxIntensity == null)
                    {
                        maxIntensity = pointInfo.Rate;
                        continue;
                    }

                    maxIntensity = Math.Max(pointInfo.Rate, maxIntensity.Value);
                }
                catch (Exception)
                {

                }
            }

            return maxIntensity;
        }

        /// <summary>
        /// Same sampling and filters as GetMaxIntensity, but keeps every accepted rate and returns
        /// their arithmetic mean. Rates of 2, 4 and 9 give 5; an accepted rate of 12 would be left
        /// out.
        /// </summary>
        private static double? GetAvgIntensity(WellPath path, double depthTop, double depthBottom)
        {
            if (FloatHelper.IsZero(depthTop - depthBottom)) return null;

            var deviations = new List<double>();
            
            for (var depth = depthTop; depth <= depthBottom; depth++)
            {
                try
                {
                    var distance = path.GetT(depth);
                    var pointInfo = path.GetPointInfo(distance);
                    if (pointInfo == null)
                        continue;

                    if (pointInfo.Rate > 10) continue;

                    deviations.Add(pointInfo.Rate);

                }
                catch (Exception)
                {
                    
                }
            }

            if (!deviations.Any()) return null;
            return deviations.Average();
        }

        /// <summary>
        /// Does both calculations in one pass over the path, so the two results always come from
        /// the same set of accepted samples. Both outputs are set to null first, so they are null
        /// on the equal-depth early return and also when no sample is accepted.
        /// </summary>
        private static void GetMaxAndAvgIntensity(WellPath path, double depthTop, double depthBottom, out double? maxIntensity, out double? avgIntensity)
        {
            avgIntensity = maxIntensity = null;
            if (FloatHelper.IsZero(depthTop - depthBottom)) 
                return;

            var deviations = new List<double>();

            for (var depth = depthTop; depth <= depthBottom; depth++)
            {
                try
                {
                    var distance = path.GetT(depth);
                    var pointInfo = path.GetPointInfo(distance);
                    if (pointInfo == null)
                        continue;

                    if (pointInfo.Rate > 10) continue;

                    deviations.Add(pointInfo.Rate);

                }
                catch (Exception)
                {

                }
            }

            avgIntensity = deviations.Any() ? deviations.Average() : (double?)null;
            maxIntensity = deviations.Any() ? deviations.Max() : (double?)null;
        }
        #endregion

        #region helpers
        public static void DetectZbs()
        {
        }
        #endregion

        #region StadyWb
        /// <summary>
        /// Adds one new record per child wellbore, each keyed by its own fresh dbid, so repeated
        /// calls add rows rather than replacing earlier ones. An empty childWbs adds nothing.
        /// Creation and editing fields are both stamped with the given identity's name and the
        /// local time.
        /// </summary>
        private static void UpdateStadyWbInDbNew(IDictionary<Guid,CRS_smb_well_stady_wellbore> table, IIdentity identity,
            Guid uidWell, Guid uidWellbore, int stadyNum, ICollection<Guid> childWbs)
        {
            foreach (var childWb in childWbs)
            {
                var stady = new CRS_smb_well_stady_wellbore
                {
                    dbid = Guid.NewGuid(),
                    creatorName = identity.Name,
                    timeCreation = DateTime.Now,
                    editorName = identity.Name,
                    timeEditing = DateTime.Now,
                    uidSmbWell = uidWell,
                    uidSmbWellbore = childWb,
                    uidSmbGtm = uidWell,
                    recVersion = Guid.NewGuid()
                };
                table.Add(stady.dbid, stady);
            }

        }
        #endregion StadyWb

        #region Структуры для объектов
        /// <summary>
        /// Holds plan and fact dates, durations, counts and contractor details for one object
        /// identified by UidSMB, all filled only by the JSON constructor.
        /// </summary>
        public class EraData
        {
            public Guid UidSMB { get; set; }

            public float? PlanDevelopDuration { get; set; }

            public DateTime? FactDevelopBegin { get; set; }
            public DateTime? FactDevelopEnd { get; set; }

            public DateTime? PlanDevelopBegin { get; set; }
            public DateTime? PlanDevelopEnd { get; set; }

            public float? PlanVnrDuration { get; set; }
            public DateTime? FactVnrBegin { get; set; }
            public DateTime? PlanVnrBegin { get; set; }
            public DateTime? FactVnrEnd { get; set; }

            public DateTime? PlanDateWellStart { get; set; }
            public DateTime? FactDateWellStart { get; set; }


            public int? GrpCountPlan { get; set; }
            public string GrpTPlan { get; set; }
            public int? GrpCountFact { get; set; }
            public string GrpTFact { get; set; }

            public string ContractorId { get; set; }
            public string ContractorName { get; set; }
            
            /// <summary>
            /// Stays null, not empty, when the JSON has no factPerforations key or an empty array,
            /// so readers must check for null.
            /// </summary>
            public List<Perforation> FactPerforations { get; set; }

            public class Perforation
            {
                public DateTime? DateOfPerforation { get; set; }
                public double? FromValue { get; set; }
                public double? ToValue { get; set; }
                public bool? IsDeleted { get; set; }
            }

            /// <summary>
            /// Each field is read with an explicit JToken cast, so a missing or null key gives null
            /// for the nullable and string fields. UidSMB is read with a non-nullable Guid cast,
            /// unlike the other fields.
            /// </summary>
            public EraData(string json)
            {
                var data = JObject.Parse(json);
                this.UidSMB = (Guid)data["uidSMB"];
                this.PlanDevelopDuration = (float?)data["planDevelopDuration"];
                this.PlanDevelopBegin = (DateTime?)data["planDevelopBegin"];
                this.FactDevelopBegin = (DateTime?)data["factDevelopBegin"];
                this.FactDevelopEnd = (DateTime?)data["factDevelopEnd"];
                this.PlanDevelopEnd = (DateTime?)data["planDevelopEnd"];

                this.PlanVnrDuration = (float?)data["planVnrDuration"];
                this.FactVnrBegin = (DateTime?)data["factVnrBegin"];
                this.PlanVnrBegin = (DateTime?)data["planVnrBegin"];
                this.FactVnrEnd = (DateTime?)data["factVnrEnd"];

                this.PlanDateWellStart = (DateTime?)data["planDateWellStart"];
                this.FactDateWellStart = (DateTime?)data["factDateWellStart"];

                this.GrpCountPlan = (int?)data["grpCountPlan"];
                this.GrpTPlan = (string)data["grpTPlan"];
                this.GrpCountFact = (int?)data["grpCountFact"];
                this.GrpTFact = (string)data["grpTFact"];

                this.ContractorId = (string)data["contractorId"];
                this.ContractorName = (string)data["contractorName"];

                //Perforations
                var perfations = data["factPerforations"];
                // HasValues is false for an empty array, which leaves FactPerforations null
                // instead of creating an empty list.
                if (perfations != null && perfations.HasValues)
                {
                    this.FactPerforations = new List<Perforation>();
                    foreach (var item in perfations)
                    {
                        // Each array element must be a JSON object; any other element type makes
                        // this cast throw and stops construction.
                        var it = (JObject)item;
                        this.FactPerforations.Add(new Perforation
                        {
                            DateOfPerforation = (DateTime?)it["dateOfPerforation"],
                            FromValue = (double?)it["fromValue"],
                            ToValue = (double?)it["toValue"],
                            IsDeleted = (bool?)it["isDeleted"]
                        });
                    }
                }
            }
        }

        /// <summary>
        /// As a struct, each copy carries its own values. X and Y are non-nullable, so they read as
        /// 0 when unset.
        /// </summary>
        private struct TrajPoint
        {
            public Guid Id { get; set; }
            public double? Depth { get; set; }
            public double? Deviation { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double? Z { get; set; }
            public double? Zenith { get; set; }
            public double? Azimuth { get; set; }
        }

        /// <summary>
        /// Copying this struct copies the Points reference, not the array, so copies share and can
        /// change the same points.
        /// </summary>
        private struct TrajContainer
        {
            public Guid Id { get; set; }
            public GtmId GtmId { get; set; }
            public bool IsActive { get; set; }
            public DateTime TimeEditing { get; set; }
            public TrajPoint[] Points { get; set; }
        }
        /// <summary>
        /// Mutable public fields with nullable penetration values, so an unknown total or effective
        /// value stays null rather than reading as 0.
        /// </summary>
        class DrillBaseWorkPenetration
        {
            public Guid uidBaseWork;
            public float? total;
            public float? effective;
        }
        #endregion

        /// <summary>
        /// Maps member names to a NullBehavior, and every entry listed here is МожетБытьНуллом. The
        /// indexer initializer means a repeated key would overwrite the earlier entry instead of
        /// throwing at start-up.
        /// </summary>
        private static readonly IDictionary<string,NullBehavior> ManualInputMembers = new Dictionary<string, NullBehavior>
        {
            ["isRoadStandalone"] = NullBehavior.МожетБытьНуллом,
            ["isEnergyStandalone"] = NullBehavior.МожетБытьНуллом,

            ["vmrOpsCount"] = NullBehavior.МожетБытьНуллом,
            ["uidNsi"] = NullBehavior.МожетБытьНуллом,
            ["uidProduction"] = NullBehavior.МожетБытьНуллом,

            ["vmrMobilizationCountActual"] = NullBehavior.МожетБытьНуллом,
            ["vmrPereezdCountActual"] = NullBehavior.МожетБытьНуллом,
            ["vmrPrimaryMontageCountActual"] = NullBehavior.МожетБытьНуллом,
            ["vmrMontageCountActual"] = NullBehavior.МожетБытьНуллом,
            ["vmrDemontageCountActual"] = NullBehavior.МожетБытьНуллом,
            ["vmrPeredvizkiCountActual"] = NullBehavior.МожетБытьНуллом,

            ["isOisCodeManualSet"] = NullBehavior.МожетБытьНуллом,
            ["isSapCodeManualSet"] = NullBehavior.МожетБытьНуллом,

            ["dataVvodaVOsnovnyeFondy"] = NullBehavior.МожетБытьНуллом,

            ["uidNarZakazWell"] = NullBehavior.МожетБытьНуллом,
            ["uidUsoi"] = NullBehavior.МожетБытьНуллом,
            ["projectNumber"] = NullBehavior.МожетБытьНуллом,
            ["uidGeoTarget"] = NullBehavior.МожетБытьНуллом,
            ["proppantVolumePlanned"] = NullBehavior.МожетБытьНуллом,
            ["proppantVolumeActual"] = NullBehavior.МожетБытьНуллом,

            ["explorationBeginPlanned"] = NullBehavior.МожетБытьНуллом,
            ["explorationEndPlanned"] = NullBehavior.МожетБытьНуллом,

            ["explorationBeginActual"] = NullBehavior.МожетБытьНуллом,
            ["explorationEndActual"] = NullBehavior.МожетБытьНуллом,

            ["vnrBeginPlanned"] = NullBehavior.МожетБытьНуллом,
            ["vnrEndPlanned"] = NullBehavior.МожетБытьНуллом,

            ["vnrBeginActual"] = NullBehavior.МожетБытьНуллом,
            ["vnrEndActual"] = NullBehavior.МожетБытьНуллом,

            ["exploitationBeginPlanned"] = NullBehavior.МожетБытьНуллом,

            ["exploitationBeginActual"] = NullBehavior.МожетБытьНуллом,

            ["perforationIntervalPlanned"] = NullBehavior.МожетБытьНуллом,
            ["perforationIntervalActual"] = NullBehavior.МожетБытьНуллом,
        };
    }
}
