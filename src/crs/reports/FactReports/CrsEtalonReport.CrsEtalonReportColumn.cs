/*
 * Defines the fixed column set of the CrsEtalonReport as a private enum, so only code inside that
 * partial class can name these columns. Each primary member carries a Display attribute with its
 * header text, and text, date, currency and breakdown columns also carry a DataType attribute.
 * Numeric measures such as footage, days, hours, percentages and counts carry no DataType. Besides
 * the 72 primary members, the enum declares alias members that reuse existing values, so the
 * values map one-to-one onto columns while more than one name can refer to the same column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using static crs.Api.WellInfo;
using crs.Helpers;
using crs.model;
using crs.model.Reports;
using Newtonsoft.Json;
using NLog;

namespace crs.reports.FactReports
{
    /// <summary>
    /// 5934e40b-d335-43ed-99a7-5f698b426efb
    /// </summary>
    internal partial class CrsEtalonReport : CrsReportBase
    {
        /// <summary>
        /// Columns of this report, each with a display name and, for most, a data type. The numbers
        /// run from 1 to 72 with no gaps (the synonyms at the end name columns already here), so a
        /// new column should take 73, and existing numbers should not be reused or shifted.
        /// </summary>
        private enum CrsEtalonReportColumn
        {
            /// <summary>
            /// Year, month and the organisation column come first and are plain text, so every row
            /// starts by naming its reporting period and owner before any well data.
            /// </summary>
            [Display(Name = "Год")]
            [DataType(DataType.Text)]
            Year = 1,
            [Display(Name = "Месяц")]
            [DataType(DataType.Text)]
            Month = 2,
            [Display(Name = "ДО")]
            [DataType(DataType.Text)]
            Dzo = 3,
            /// <summary>
            /// Field, pad and well identify the row's well; columns 7 to 10 then classify it by
            /// drilling purpose, type, subtype and category, all as text.
            /// </summary>
            [Display(Name = "Месторождение")]
            [DataType(DataType.Text)]
            Месторождение = 4,
            [Display(Name = "Куст")]
            [DataType(DataType.Text)]
            Куст = 5,
            [Display(Name = "Скважина")]
            [DataType(DataType.Text)]
            Скважина = 6,
            [Display(Name = "Цель бурения")]
            [DataType(DataType.Text)]
            ЦельБурения = 7,
            [Display(Name = "Тип скважины")]
            [DataType(DataType.Text)]
            ТипСкважины = 8,
            [Display(Name = "Подтип скважины")]
            [DataType(DataType.Text)]
            ТипСкважины2 = 9,
            [Display(Name = "Категория")]
            [DataType(DataType.Text)]
            КатегорияСкважины = 10,
            /// <summary>
            /// Columns 11 to 21 are all typed DateTime: the start and end of drilling, development
            /// and the ВНР stage, the commissioning dates, and the three КC columns, which are
            /// dates as well despite their code-like names.
            /// </summary>
            [Display(Name = "Дата начала бурения")]
            [DataType(DataType.DateTime)]
            ДатаНачалаБурения = 11,
            [Display(Name = "Дата окончания бурения")]
            [DataType(DataType.DateTime)]
            ДатаОкончанияБурения = 12,
            [Display(Name = "Дата начала освоения")]
            [DataType(DataType.DateTime)]
            ДатаНачалаОсвоения = 13,
            [Display(Name = "Дата окончания освоения")]
            [DataType(DataType.DateTime)]
            ДатаОкончанияОсвоения = 14,
            [Display(Name = "Дата начала ВНР")]
            [DataType(DataType.DateTime)]
            ДатаНачалаВнр = 15,
            [Display(Name = "Дата окончания ВНР")]
            [DataType(DataType.DateTime)]
            ДатаОкончанияВнр = 16,
            [Display(Name = "Дата ввода")]
            [DataType(DataType.DateTime)]
            ДатаВвода = 17,
            [Display(Name = "Дата ввода в ОФ")]
            [DataType(DataType.DateTime)]
            ДатаВводаОф = 18,
            [Display(Name = "КC-11")]
            [DataType(DataType.DateTime)]
            Кс11 = 19,
            [Display(Name = "КC-14")]
            [DataType(DataType.DateTime)]
            Кс14 = 20,
            [Display(Name = "КC-23")]
            [DataType(DataType.DateTime)]
            Кс23 = 21,
            /// <summary>
            /// From here through column 36 the members have no DataType, which marks them as
            /// numbers. Most of these come in pairs: the Кал member holds the value for the
            /// selected period and the ПоЗакБурениеСкважинам member holds the overall value, as the
            /// display names show ("за период" against "общая").
            /// </summary>
            [Display(Name = "Забой, м")]
            ПробуренныйЗабой = 22,
            [Display(Name = "Эфф. проходка за период, м")]
            ЭффективнаяПроходкаКал = 23,
            [Display(Name = "Эфф. проходка общая, м")]
            ЭффективнаяПроходкаПоЗакБурениеСкважинам = 24,
            [Display(Name = "Проходка за период, м")]
            ОбщаяПроходкаКал = 25,
            [Display(Name = "Проходка общая, м")]
            ОбщаяПроходкаПоЗакБурениеСкважинам = 26,
            [Display(Name = "Т Общее, сут")]
            ТОбщееКал = 27,
            [Display(Name = "Т НПВ, сут")]
            ТНпвКал = 28,
            /// <summary>
            /// The percentage columns 29 and 32 sit right after the two day counts of their own
            /// block, total time and НПВ time, once for the period and once overall.
            /// </summary>
            [Display(Name = "НПВ, %")]
            НпвPc = 29,
            [Display(Name = "Т Общее общее, сут")]
            ТОбщееПоЗакБурениеСкважинам = 30,
            [Display(Name = "Т НПВ общее, сут")]
            ТНпвПоЗакБурениеСкважинам = 31,
            [Display(Name = "НПВ общее, %")]
            НпвPcОбщее = 32,
            /// <summary>
            /// Drilling speed is given in days per 1000 m, so a larger number means slower
            /// drilling. Commercial speed in columns 35 and 36 is given in metres per rig-month.
            /// </summary>
            [Display(Name = "V бурения, сут/1000м")]
            СкоростьБуренияКал = 33,
            [Display(Name = "V бурения общая, сут/1000м")]
            СкоростьБуренияПоЗакБурениеСкважинам = 34,
            [Display(Name = "V комм, м/ст.мес")]
            КоммерчСкоростьКал = 35,
            [Display(Name = "V комм общее, м/ст.мес")]
            КоммерчСкоростьПоЗакБурениеСкважинам = 36,
            /// <summary>
            /// Columns 37 to 47 hold contractor names as text, one column for each kind of service.
            /// </summary>
            [Display(Name = "По бурению")]
            [DataType(DataType.Text)]
            ПодрядчикПоБурению = 37,
            [Display(Name = "По супервайзингу")]
            [DataType(DataType.Text)]
            ПодрядчикПоСупервайзингу = 38,
            [Display(Name = "По растворам")]
            [DataType(DataType.Text)]
            ПодрядчикПоРастворномуСервису = 39,
            [Display(Name = "По ННБ")]
            [DataType(DataType.Text)]
            ПодрядчикПоНнб = 40,
            [Display(Name = "По долотам")]
            [DataType(DataType.Text)]
            ПодрядчикПоДолотам = 41,
            [Display(Name = "По ГТИ")]
            [DataType(DataType.Text)]
            ПодрядчикПоГти = 42,
            [Display(Name = "По цементированию")]
            [DataType(DataType.Text)]
            ПодрядчикПоЦементированию = 43,
            
            /// <summary>
            /// Columns 44 to 47 split cementing by casing string (conductor pipe, surface casing,
            /// production casing, liner), next to the general cementing contractor in column 43.
            /// </summary>
            [Display(Name = "По цем. Направления")]
            [DataType(DataType.Text)]
            ПодрядчикПоКреплениюНаправления = 44,
            [Display(Name = "По цем. Кондуктора")]
            [DataType(DataType.Text)]
            ПодрядчикПоКреплениюКондуктора = 45,
            [Display(Name = "По цем. Экспл. колонны")]
            [DataType(DataType.Text)]
            ПодрядчикПоКреплениюЭк = 46,
            [Display(Name = "По цем. Хвостовика")]
            [DataType(DataType.Text)]
            ПодрядчикПоКреплениюХвостовика = 47,
            
            /// <summary>
            /// Columns 48 to 54 give overall hours by kind of lost time. Columns 55 to 61 repeat
            /// the same seven kinds in the same order for the period, so column n + 7 is the period
            /// value of overall column n.
            /// </summary>
            [Display(Name = "Аварии (общее), ч")]
            АварииПоЗакБур = 48,
            [Display(Name = "Осложнения (общее), ч")]
            ОсложненияПоЗакБур = 49,
            [Display(Name = "Геол. осложнения (общее), ч")]
            ОсложненияГеологичПоЗакБур = 50,
            [Display(Name = "Ликвидация брака (общее), ч")]
            ЛиквБракаПоЗакБур = 51,
            [Display(Name = "Простои (общее), ч")]
            ПростоиПоЗакБур = 52,
            [Display(Name = "Простои метео (общее), ч")]
            ПростоиМетеоПоЗакБур = 53,
            [Display(Name = "Ремонт (общее), ч")]
            РемонтПоЗакБур = 54,
            [Display(Name = "Аварии, ч")]
            АварииЗаКалПериод = 55,
            [Display(Name = "Осложнения, ч")]
            ОсложненияЗаКалПериод = 56,
            [Display(Name = "Геол. осложнения")]
            ОсложненияГеологичЗаКалПериод = 57,
            [Display(Name = "Ликвидация брака")]
            ЛиквБракаЗаКалПериод = 58,
            [Display(Name = "Простои, ч")]
            ПростоиЗаКалПериод = 59,
            [Display(Name = "Простои метео")]
            ПростоиМетеоЗаКалПериод = 60,
            [Display(Name = "Ремонт, ч")]
            РемонтЗаКалПериод = 61,

            /// <summary>
            /// Totals are typed Currency, while the matching "Статьи" columns are Text because they
            /// hold a breakdown by cost item rather than a single amount. Period and overall values
            /// alternate the same way here.
            /// </summary>
            [Display(Name = "Затраты за период, руб")]
            [DataType(DataType.Currency)]
            СтоимостьСкважины = 62,
            [Display(Name = "Статьи затрат за период, руб")]
            [DataType(DataType.Text)]
            СтоимостьСкважиныСтатьи = 63,
            [Display(Name = "Общие затраты по скважине, руб")]
            [DataType(DataType.Currency)]
            СтоимостьСкважиныОбщая = 64,
            [Display(Name = "Статьи общих затраты по скважине, руб")]
            [DataType(DataType.Text)]
            СтоимостьСкважиныОбщаяСтатьи = 65,
            
            /// <summary>
            /// SppIds is typed Text, so the column holds identifiers as a string and not as a
            /// number.
            /// </summary>
            [Display(Name = "SPP")]
            [DataType(DataType.Text)]
            SppIds = 66,
            /// <summary>
            /// The incident counts and development times follow the same period/overall pairing as
            /// the blocks above, without a DataType.
            /// </summary>
            [Display(Name = "Кол-во аварий (за период)")]
            КолВоАварийЗаПериод = 67,
            [Display(Name = "Кол-во аварий (общее)")]
            КолВоАварийЗаОбщее = 68,
            [Display(Name = "Т освоения (за период), сут")]
            ТОсвоениеКал = 69,
            [Display(Name = "Т освоения (общее), сут")]
            ТОсвоениеОбщее = 70,
            
            /// <summary>
            /// The last two primary columns, 71 and 72, mark whether the well was being drilled or
            /// being developed and carry no DataType.
            /// </summary>
            [Display(Name = "В бурении")]
            Бурилась = 71,
            [Display(Name = "В освоении")]
            ВОсвоении = 72,

            /// <summary>
            /// The names the month-by-month sheet writes under: synonyms of the columns above (the
            /// same numbers), so they add no columns.
            /// </summary>
            РотСкв = ЭффективнаяПроходкаКал,
            /// <summary>
            /// An alias equals its primary member, so it adds no column. For example, РотСкв has
            /// the value 23, so it compares equal to ЭффективнаяПроходкаКал, and casting either one
            /// to int gives 23.
            /// </summary>
            РотСкв_Закбур = ЭффективнаяПроходкаПоЗакБурениеСкважинам,
            /// <summary>
            /// Alias fields carry no Display or DataType attributes of their own. Enum.ToString or
            /// Enum.GetName on a shared value may return either the alias or the primary name,
            /// because .NET does not specify which name it picks when values repeat.
            /// </summary>
            РотСкнСовм = ОбщаяПроходкаКал,
            РотСкнСовм_Закбур = ОбщаяПроходкаПоЗакБурениеСкважинам,
            ВремяРотСкв = ТОбщееКал,
            Нпв = ТНпвКал,
            ДоляНпвВремениРбскв = НпвPc,
            ВремяРотСкв_Закбур = ТОбщееПоЗакБурениеСкважинам,
            Нпв_Закбур = ТНпвПоЗакБурениеСкважинам,
            ДоляНпвВремениРбсквЗакбур = НпвPcОбщее,
            /// <summary>
            /// Enum.GetValues on this type lists shared values once for each name. Any code that
            /// builds one column per member therefore sees these 25 aliases as duplicates of
            /// existing columns.
            /// </summary>
            УдельныйРасходНпвМ = СкоростьБуренияКал,
            УдельныйРасходНпвМЗакбур = СкоростьБуренияПоЗакБурениеСкважинам,
            Скоростьбурения = КоммерчСкоростьКал,
            СкоростьбурстьЗакбур = КоммерчСкоростьПоЗакБурениеСкважинам,
            СапВсего = СтоимостьСкважины,
            СапРасшифровка = СтоимостьСкважиныСтатьи,
            СапВсегоЗакбур = СтоимостьСкважиныОбщая,
            СапРасшифЗакбур = СтоимостьСкважиныОбщаяСтатьи,
            /// <summary>
            /// An alias must point at an existing primary member. If it is given a new literal
            /// number instead, it becomes a column with no Display name.
            /// </summary>
            Спп = SppIds,
            Нрв = КолВоАварийЗаПериод,
            Нрв_Закбур = КолВоАварийЗаОбщее,
            ВремяЗадв2 = ТОсвоениеКал,
            ВремяЗадв1 = ТОсвоениеОбщее,
            КолонкаПробитаЭкс = Бурилась,
            Задвоений1 = ВОсвоении,
        }
    }
}
