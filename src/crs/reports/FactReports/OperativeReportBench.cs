/*
 * Builds an operative report by gathering four groups of report rows (Npv, FinishedWells,
 * DrillingTime, DrillingCount) for a set of companies and passing them to a report writer.
 * CalcAndWriteBenchData builds one combined section for all selected ids under a fixed summary
 * name, then one section per id. Each section comes from CollectDataForObjects, which builds a
 * single well query and hands it to four collector/aggregator pairs, all fed the same date
 * interval. The primitives are created once in the constructor and reused by every section. The
 * writer is called once, after all sections are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using Crs.Db;
using Crs.Db.Integration.Smb;
using CodeJam.Strings;
using DocumentFormat.OpenXml.Office2010.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB;
using LinqToDB.Data;
using crs.reports.FactReports.OperativeReportPrimitives;
using crs.Helpers;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using DocumentFormat.OpenXml;

namespace crs.reports.FactReports
{
    /// <summary>
    /// Скамейка для разработки отчета по КПЭ (оперативный)
    /// </summary>
    internal class OperativeReportBench
    {
        /// <summary>
        /// Collector/aggregator pairs: each collector reads raw PlanFactData from the well query,
        /// and its aggregator turns that data into report rows for the same interval.
        /// </summary>
        private readonly OperativeReportPrimitives.DrillingRigDataCollector _drillingRigDataCollector;
        private readonly OperativeReportPrimitives.DrillingRigRowAggregator _drillingRigRowProcessor;
        private readonly OperativeReportPrimitives.DrillingTimeCollector _drillingTimeCollector;
        private readonly OperativeReportPrimitives.DrillingTimeAggregator _drillingTimeAggregator;
        private readonly OperativeReportPrimitives.NpvDataCollector _npvDataCollector;
        private readonly OperativeReportPrimitives.NpvDataAggregator _npvDataAggregator;
        private readonly OperativeReportPrimitives.FinishedWellDataCollector _finishedWellCollector;
        private readonly OperativeReportPrimitives.FinishedWellRowAggregator _finishedWellAggregator;
        /// <summary>
        /// Receives the assembled summary and per-company sections in a single WriteData call.
        /// </summary>
        private readonly OperativeReportPrimitives.ReportWriter _reportWriter;

        /// <summary>
        /// Every primitive is created once here, so the same instances serve the summary section
        /// and each per-company section of a call.
        /// </summary>
        public OperativeReportBench()
        {
            _npvDataCollector = new OperativeReportPrimitives.NpvDataCollector();
            _npvDataAggregator = new OperativeReportPrimitives.NpvDataAggregator();
            _finishedWellCollector = new OperativeReportPrimitives.FinishedWellDataCollector();
            _finishedWellAggregator = new OperativeReportPrimitives.FinishedWellRowAggregator();
            _drillingRigDataCollector = new OperativeReportPrimitives.DrillingRigDataCollector();
            _drillingRigRowProcessor = new OperativeReportPrimitives.DrillingRigRowAggregator();
            _drillingTimeCollector = new OperativeReportPrimitives.DrillingTimeCollector();
            _drillingTimeAggregator = new OperativeReportPrimitives.DrillingTimeAggregator();
            _reportWriter = new OperativeReportPrimitives.ReportWriter();
        }

        /// <summary>
        /// Вычисление и запись строк долота
        /// </summary>
        /// <param name="builder">построитель отчета</param>
        /// <param name="ctx">context</param>
        /// <param name="objects">входящий набор объектов</param>
        /// <param name="objectsType">тип входящего набора объектов</param>
        /// <param name="Identity">пользователь</param>
        /// <param name="startDateInclusive">нижняя граница интервала
        /// в него входят все скважины, которые закончены от этой даты включительно</param>
        /// <param name="finalDateExclusive">верхняя граница исключительная
        /// в него входят все скважины, которые закончены до этой даты</param>
        /// <returns>информационная строка о результате процедуры</returns>
        public string CalcAndWriteBenchData(
            CrsExcelHelperBase builder,
            CrsContext ctx,
            IQueryable<Guid> objects,
            Guid objectsType,
            System.Security.Principal.IIdentity Identity,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // Only the company type is accepted; any other objectsType throws before any query
            // runs.
            if (Crs.Db.v_company_structure.company != objectsType)
                throw new InvalidOperationException("Исходными данными должны быть ДО");

            // The id query runs once here. The list is then reused for the PeldaNia check, the
            // summary section and the loop, instead of enumerating the query again each time.
            List<Guid> materializedObjects = objects.ToList();
            // The summary section covers all selected ids together and takes the fixed name passed
            // here instead of names read from the wells.
            OperativeReportDzoInfo fullData = CollectDataForObjects(
                ctx,
                Identity,
                startDateInclusive,
                finalDateExclusive,
                materializedObjects,
                "Сводный итог");

            // When PeldaNia is selected, the list for the loop becomes every company that owns a
            // well with an actual drilling end, so each of them gets its own section.
            if (materializedObjects.Any(x => x == Crs.Db.Integration.Smb.company.PeldaNia))
            {
                // выборка для всей компании ставит компанию в исходной таблице
                // в качестве владельца бурящей скважины
                // из-за этого в исходной выборке нет нужных ДО
                materializedObjects = DomainQueryHelper
                    .GetTableSmbWell(ctx, Identity /* без фильтра по ДО*/)
                    .Where(well => well.drillEndActual.HasValue)
                    .Select(well => well.uidSmbCompany)
                    .Distinct()
                    .ToList();
            }
            // Sections are added in the same order as the ids in materializedObjects.
            List<OperativeReportDzoInfo> perDzoData = new List<OperativeReportDzoInfo>();
            foreach (Guid objId in materializedObjects)
            {
                // A single-element array sends one id through the same filtering used for the
                // summary. No forced name is given, so the section is named from its wells.
                OperativeReportDzoInfo perDzoRow = CollectDataForObjects(
                    ctx,
                    Identity,
                    startDateInclusive,
                    finalDateExclusive,
                    new[] { objId });
                perDzoData.Add(perDzoRow);
            }

            // The summary section and the per-company list travel together to the writer.
            OperativeReportFullData inputData = new OperativeReportFullData(fullData, perDzoData);

            _reportWriter.WriteData(builder, inputData);

            // The same message is returned however many sections were built, including sections
            // with no rows.
            return "Отчёт построен";
        }

        /// <summary>
        /// Builds one section: selects wells with an actual drilling end that belong to the given
        /// ids, runs the four group pipelines over that query and names the section.
        /// </summary>
        private OperativeReportDzoInfo CollectDataForObjects(
            CrsContext ctx,
            System.Security.Principal.IIdentity Identity,
            DateTime startDateInclusive, DateTime finalDateExclusive,
            IEnumerable<Guid> materializedObjects,
            string forcedDzoName = null)
        {
            // The query is only composed here. Each pipeline and the name lookup execute it
            // separately, adding their own conditions.
            IQueryable<CRS_smb_well> wellsCta;
            // With PeldaNia present, the company filter is dropped entirely, and the other ids in
            // the set have no further effect.
            if (materializedObjects.Any(x => x == Crs.Db.Integration.Smb.company.PeldaNia))
            {
                // выборка для всей компании ставит компанию в исходной таблице
                // в качестве владельца бурящей скважины
                // из-за этого в исходной выборке нет нужных ДО
                wellsCta = DomainQueryHelper.GetTableSmbWell(ctx, Identity /* без фильтра по ДО*/)
                    .Where(well => well.drillEndActual.HasValue);
            }
            else
            {
                // Contains over the id list becomes a membership test inside the query. An empty
                // id list matches no wells.
                wellsCta = DomainQueryHelper.GetTableSmbWell(ctx, Identity)
                    .Where(well => materializedObjects.Contains(well.uidSmbCompany))
                    .Where(well => well.drillEndActual.HasValue);
            }
            
            // All four pipelines get the same inclusive start and exclusive end, so every group
            // covers the same interval.
            IEnumerable<OperativeReportDataRow> npvData = GetNpvRows(ctx,wellsCta, startDateInclusive, finalDateExclusive);
            IEnumerable<OperativeReportDataRow> finishedWellRows = GetFinishedWellsRows(wellsCta, startDateInclusive, finalDateExclusive);
            IEnumerable<OperativeReportDataRow> drillingTimeRows = GetDrillingTimeRows(ctx,wellsCta, startDateInclusive, finalDateExclusive);
            IEnumerable<OperativeReportDataRow> drillingRigRows = GetDrillingRigRows(wellsCta, startDateInclusive, finalDateExclusive);

            // Each row set is tagged with its mark group type, and the groups are added in this
            // fixed order.
            var columnsGroupCta = new OperativeReportGroupBuilder()
                .AddGroup(OperativeReportMarkGroupType.Npv, npvData)
                .AddGroup(OperativeReportMarkGroupType.FinishedWells, finishedWellRows)
                .AddGroup(OperativeReportMarkGroupType.DrillingTime, drillingTimeRows)
                .AddGroup(OperativeReportMarkGroupType.DrillingCount, drillingRigRows)
                .Build();

            // Without a forced name, the distinct dzoName values of the filtered wells are joined
            // with ", ". For example, wells named A, B and A give "A, B", in the order the query
            // returns them.
            string fullDzoName = forcedDzoName ?? 
                wellsCta
                .Select(well => well.dzoName)
                .Distinct()
                .ToList()
                .Join(", ");

            var fullDataCta = new OperativeReportDzoInfo(
                fullDzoName, 
                columnsGroupCta);

            return fullDataCta;
        }

        /// <summary>
        /// Finished-wells pipeline: its collector needs only the well query and the interval, not
        /// the context.
        /// </summary>
        private IEnumerable<OperativeReportDataRow> GetFinishedWellsRows(
            IQueryable<CRS_smb_well> wells,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            PlanFactData rawData = _finishedWellCollector.GetData(
                wells,
                startDateInclusive, finalDateExclusive);
            return _finishedWellAggregator.Calc(rawData, startDateInclusive, finalDateExclusive);
        }

        /// <summary>
        /// NPV pipeline: unlike the finished-wells and rig pipelines, its collector also takes the
        /// context.
        /// </summary>
        private IEnumerable<OperativeReportDataRow> GetNpvRows(
            CrsContext ctx,
            IQueryable<CRS_smb_well> wells,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            PlanFactData rawData = _npvDataCollector.GetData(
                ctx,
                wells,
                startDateInclusive, finalDateExclusive);
            return _npvDataAggregator.Calc(rawData, startDateInclusive, finalDateExclusive);
        }

        /// <summary>
        /// Drilling-time pipeline: its collector also takes the context, and the same interval is
        /// passed on to the aggregator.
        /// </summary>
        private IEnumerable<OperativeReportDataRow> GetDrillingTimeRows(
            CrsContext ctx,
            IQueryable<CRS_smb_well> wells,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            PlanFactData rawData = _drillingTimeCollector.GetData(
                ctx,
                wells,
                startDateInclusive, finalDateExclusive);
            return _drillingTimeAggregator.Calc(
                rawData,
                startDateInclusive, finalDateExclusive);
        }

        /// <summary>
        /// Rig-count pipeline, which feeds the DrillingCount group; its collector works from the
        /// well query alone.
        /// </summary>
        private IEnumerable<OperativeReportDataRow> GetDrillingRigRows(
            IQueryable<CRS_smb_well> wells,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            PlanFactData rawData = _drillingRigDataCollector.GetData(
                wells,
                startDateInclusive, finalDateExclusive);
            return _drillingRigRowProcessor.Calc(
                rawData,
                startDateInclusive, finalDateExclusive);
        }
    }
}
