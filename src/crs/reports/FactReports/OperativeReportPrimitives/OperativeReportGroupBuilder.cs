/*
 * Merges several sets of report rows, each registered under a mark group type, into one list of
 * dated columns. Build places each row's cells into the column for their year and month and,
 * inside it, into the mark group for the registered type, keyed by the row's group. The columns
 * are then sorted by date and passed through the quarter and monthly date checkers in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.reports.FactReports.OperationReportDateChecker;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    //Принцип здесь такой: сначала мы собираем все что есть в группе 1, потом все что есть в группе 2
    //и т п.
    public class OperativeReportGroupBuilder
    {
        private readonly IEnumerable<IDateChecker> _dateCheckers = new IDateChecker[]
        {
            new QuarterDateChecker(), new EveryMonthDateChecker()
        };
        
        private readonly IDictionary<OperativeReportMarkGroupType, IEnumerable<OperativeReportDataRow>> _groups =
            new Dictionary<OperativeReportMarkGroupType, IEnumerable<OperativeReportDataRow>>();

        public OperativeReportGroupBuilder AddGroup(
            OperativeReportMarkGroupType type,
            IEnumerable<OperativeReportDataRow> dataRows)
        {
            // Dictionary.Add throws if the same type is added twice; returning this lets calls be
            // chained.
            _groups.Add(type, dataRows);

            return this;
        }

        public IEnumerable<OperativeReportDataColumn> Build()
        {
            var columns = new List<OperativeReportDataColumn>();
            foreach (var group in _groups)
            {
                foreach (var dataRow in group.Value)
                {
                    var dataRowGroups = dataRow.Columns
                        .GroupBy(t => t.Time);

                    foreach (var dataRowGroup in dataRowGroups)
                    {
                        // Cells whose times differ but share a year and month land in the same
                        // column.
                        var column = GetOrCreate(columns, dataRowGroup.Key);
                        var columnGroup = GetOrCreate(column, group.Key);

                        foreach (var colItem in dataRowGroup)
                        {
                            // Add throws when this row group already has a cell in this column's
                            // mark group, for example two cells of one row in the same month, or
                            // two rows that map to the same group.
                            columnGroup.Rows.Add(dataRow.Group, colItem);
                        }
                    }
                }
            }

            return AssignWithServiceColumns(columns);
        }

        private static OperativeReportDataColumn GetOrCreate(
            ICollection<OperativeReportDataColumn> colums,
            DateTime date)
        {
            // The first column created for a month keeps that first date and its dd.MM.yyyy name.
            var column = colums
                .FirstOrDefault(t => (t.Date.Year == date.Year && t.Date.Month == date.Month));

            if (column != null)
            {
                return column;
            }

            column = new OperativeReportDataColumn(date, OperativeReportColumnType.Common)
            {
                Name = $"{date:dd.MM.yyyy}"
            };

            colums.Add(column);

            return column;
        }

        private static OperativeReportMarkGroup GetOrCreate(OperativeReportDataColumn column, OperativeReportMarkGroupType type)
        {
            var group = column.MarkGroups.FirstOrDefault(t => t.Type == type);
            if (group != null)
            {
                return group;
            }

            group = new OperativeReportMarkGroup(type);
            column.MarkGroups.Add(group);

            return group;
        }

        private IEnumerable<OperativeReportDataColumn> AssignWithServiceColumns(List<OperativeReportDataColumn> columns)
        {
            columns = columns.OrderBy(t => t.Date).ToList();

            // Each checker receives the output of the previous one, so the array order sets the
            // order of the updates.
            return _dateCheckers.Aggregate(columns,
                (current, dateChecker) => dateChecker.CheckAndUpdate(current));
        }
    }
}
