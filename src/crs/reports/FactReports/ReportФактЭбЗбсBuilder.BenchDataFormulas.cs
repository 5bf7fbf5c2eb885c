using System;
using DrillProject;
using System.Linq.Expressions;
using DrillProject.Data;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.HSSF.Record;
using DrillProject.Common;
using NPOI.HSSF.Model;
using NPOI.HSSF.Record.CF;
using Crs.Db;
using System.Collections.Generic;
using CodeJam;
using Oracle.ManagedDataAccess.Client;
using Newtonsoft.Json;

namespace crs.reports.FactReports
{
    /// <summary>
    /// класс предназначен для построения отчета Факт ЭбЗбс. (построение шапки для Excel-файла)
    /// </summary>
    internal partial class ReportФактЭбЗбсBuilder
    {
        /// <summary>
        /// класс предназначен для хранения данных по буровым
        /// </summary>
        internal partial class BenchData
        {
            /// <summary>
            /// Сформировать формулу для подсчета месяцев в итоговых вкладках для показателей скважин (Бурение, ПРС, ПФЭ)
            /// Метод подстановки формулы для ячеек выбывших или прибывших скважин, 
            /// но с ограничением в их вступлении в работу до перехода на основной счет до последующие месяца. (для расчета для Прибывших скважин
            /// </summary>
            /// <param name="wells">список скважин</param>
            /// <param name="startDateInclusive">дата старта подсчета</param>
            /// <param name="finalDateExclusive">дата окончания подсчета</param>
            /// <param name="withoutMonthes">чтобы не прибавлять второй раз</param>
            /// <returns>Формула</returns>
            private string PrepareIndirectFormulaForMonths(CRS_smb_well[] wells,
                DateTime startDateInclusive, DateTime finalDateExclusive, bool withoutMonthes)
            {
                //временная переменная, где будет формироваться формула
                var res = "=";
                // When withoutMonthes is true, the result is a bare "=" and no month blocks are
                // added to _monthesCurYear, so the months are not counted a second time.
                if (!withoutMonthes)
                {
                    // The end date is exclusive. If startDateInclusive is not before
                    // finalDateExclusive, nothing is appended and the Substring below also strips
                    // the "=", leaving an empty string.
                    for (var d = startDateInclusive; d < finalDateExclusive; d = d.AddMonths(1))
                    {
                        //создаем временную сущность, его Data будет в себе содержать кол-во строк на основе кол-во скважин + 1(шапка)
                        var dataUnit = new DataUnit
                        {
                            Time = d,
                            Data = new object[wells.Length + 1, MonthesCellsInRow]
                        };
                        //т.к. месяцы единственная повторяющиеся  сущности в этом файле, то и сохраняем месяцы ОБЯЗАТЕЛЬНО В ТАКОМ ПОРЯДКЕ
                        _monthesCurYear.Add(dataUnit);

                        //Берем имя вкладки, на основе месяца
                        var tMonth = Help.monthnames[d.Month];

                        //Создаем формулу для вызова ячеек с итоговой вкладки "<Месяц> <Год>!<Строка>"                        
                        var curForm = string.Format(BaseFormulaIndirectRow, $"{tMonth} {d.Year}","{0}");

                        //прибавляем строчку к общей формуле ячеек
                        res += curForm + "+";
                    }
                    //удаляем последний символ "+"
                    res = res.Substring(0, res.Length - 1);
                }
                // For January to March 2020 the result is "=" plus three month terms joined by
                // "+". Each term still holds "{0}", so the caller must format in the row number.
                return res;
            }

            /// <summary>
            /// Метод установки формулы Subrez в отчете.
            /// </summary>
            private void SetSubRezSumFrmlVerticalRange(object[,] obj, List<Tuple<int,int>> ranges, int lastRow)
            {
                // Function 9 of SUBTOTAL sums the range and skips cells that hold other SUBTOTAL
                // results.
                string formula = "=SUBTOTAL(9, {0}:{1})";

                foreach (var range in ranges)
                {
                    // Both ends of a range are inclusive. A range whose Item1 is greater than
                    // Item2 writes nothing.
                    for (int x = range.Item1; x <= range.Item2; x++)
                    {
                        // x is a zero-based column index, hence the +1 for the letter. Array row r
                        // maps to sheet row r+10, so data starts at row 11. For example, x=2 and
                        // lastRow=5 give "=SUBTOTAL(9, C11:C15)".
                        obj[lastRow, x] = string.Format(formula, Help.GetColumnByNumber(x + 1) + "11", Help.GetColumnByNumber(x + 1) + (lastRow+10).ToString());
                    }
                }

            }
        }
    }
}
