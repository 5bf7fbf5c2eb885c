/*
 * Defines the report's columns as a private enum nested in the partial CrsEtalonReport class,
 * numbered from 1 to 93 with no gaps. Most members carry a Display attribute holding the header
 * text, and some also carry a DataType attribute marking them as text, date-time or currency.
 * These attributes do nothing by themselves and only matter to code that reads them through
 * reflection. Because the enum is private and nested, only the parts of CrsEtalonReport can use
 * it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using crs.model.Reports;
using DocumentFormat.OpenXml.Drawing.ChartDrawing;
using NLog;

namespace crs.reports.FactReports
{
    partial class CrsEtalonReport : CrsReportBase
    {
        /// <summary>
        /// Столбцы отчета (Заголовки)
        /// </summary>
        private enum SummaryWellReportColumn
        {
            /// <summary>
            /// Numbering starts at 1, so zero, the enum's default value, names no column. Every
            /// member has an explicit value, so reordering these lines keeps each column's number.
            /// Changing a number, however, changes what any stored or compared integer refers to.
            /// </summary>
            [Display(Name = @"ДО"), DataType(DataType.Text)]
            Dzo = 1,
            [Display(Name = @"Месторождение"), DataType(DataType.Text)]
            Месторождение = 2,
            [Display(Name = @"Куст"), DataType(DataType.Text)]
            Куст = 3,
            [Display(Name = @"Скважина"), DataType(DataType.Text)]
            Скважина = 4,
            [Display(Name = @"Цель бурения"), DataType(DataType.Text)]
            ЦельБурения = 5,
            [Display(Name = @"Тип скважины"), DataType(DataType.Text)]
            ТипСкважины = 6,
            /// <summary>
            /// The member name ends in 2, but its header reads as a subtype. Users see the Display
            /// name, not the identifier.
            /// </summary>
            [Display(Name = @"Подтип скважины"), DataType(DataType.Text)]
            ТипСкважины2 = 7,
            [Display(Name = @"Категория"), DataType(DataType.Text)]
            КатегорияСкважины = 8,
            /// <summary>
            /// Members 9 through 19 form the only DateTime-typed block. The three KC columns at 17
            /// to 19 are date-typed too, even though their headers contain no date wording.
            /// </summary>
            [Display(Name = @"Дата начала бурения"), DataType(DataType.DateTime)]
            ДатаНачалаБурения = 9,
            [Display(Name = @"Дата окончания бурения"), DataType(DataType.DateTime)]
            ДатаОкончанияБурения = 10,
            [Display(Name = @"Дата начала освоения"), DataType(DataType.DateTime)]
            ДатаНачалаОсвоения = 11,
            [Display(Name = @"Дата окончания освоения"), DataType(DataType.DateTime)]
            ДатаОкончанияОсвоения = 12,
            [Display(Name = @"Дата начала ВНР"), DataType(DataType.DateTime)]
            ДатаНачалаВнр = 13,
            [Display(Name = @"Дата окончания ВНР"), DataType(DataType.DateTime)]
            ДатаОкончанияВнр = 14,
            [Display(Name = @"Дата ввода"), DataType(DataType.DateTime)]
            ДатаВвода = 15,
            [Display(Name = @"Дата ввода в ОФ"), DataType(DataType.DateTime)]
            ДатаВводаОф = 16,
            [Display(Name = @"КC-11"), DataType(DataType.DateTime)]
            Кс11 = 17,
            [Display(Name = @"КC-14"), DataType(DataType.DateTime)]
            Кс14 = 18,
            [Display(Name = @"КC-23"), DataType(DataType.DateTime)]
            Кс23 = 19,
            /// <summary>
            /// Members 20 to 36 have a Display name but no DataType attribute. Code that looks up
            /// DataType will find none for them and must use its own default.
            /// </summary>
            [Display(Name = @"Глубина, м")]
            ПробуренныйЗабой = 20,
            [Display(Name = @"Верт. глубина, м")]
            ВертикальнаяГлубина = 21,
            [Display(Name = @"Отход, м")]
            Отход = 22,
            /// <summary>
            /// Members ending in Кал hold figures for the period, and those ending in
            /// ПоЗакБурениеСкважинам hold overall figures, as the headers' "за период" and "общая"
            /// show. For example, 23 and 24 are the period and overall effective footage.
            /// </summary>
            [Display(Name = @"Эфф. проходка за период, м")]
            ЭффективнаяПроходкаКал = 23,
            [Display(Name = @"Эфф. проходка общая, м")]
            ЭффективнаяПроходкаПоЗакБурениеСкважинам = 24,
            [Display(Name = @"Проходка за период, м")]
            ОбщаяПроходкаКал = 25,
            [Display(Name = @"Проходка общая, м")]
            ОбщаяПроходкаПоЗакБурениеСкважинам = 26,
            [Display(Name = @"Т Общее, сут")]
            ТОбщееКал = 27,
            [Display(Name = @"Т НПВ, сут")]
            ТНпвКал = 28,
            /// <summary>
            /// The period group 27 to 29 and the overall group 30 to 32 each end with a percent
            /// column.
            /// </summary>
            [Display(Name = @"НПВ, %")]
            НпвPc = 29,
            [Display(Name = @"Т Общее общее, сут")]
            ТОбщееПоЗакБурениеСкважинам = 30,
            [Display(Name = @"Т НПВ общее, сут")]
            ТНпвПоЗакБурениеСкважинам = 31,
            [Display(Name = @"НПВ общее, %")]
            НпвPcОбщее = 32,
            [Display(Name = @"V бурения, сут/1000м")]
            СкоростьБуренияКал = 33,
            [Display(Name = @"V бурения общая, сут/1000м")]
            СкоростьБуренияПоЗакБурениеСкважинам = 34,
            [Display(Name = @"V комм, м/ст.мес")]
            КоммерчСкоростьКал = 35,
            [Display(Name = @"V комм общее, м/ст.мес")]
            КоммерчСкоростьПоЗакБурениеСкважинам = 36,
            /// <summary>
            /// Members 37 to 47 are text columns, one per contractor kind. Their headers start with
            /// "По" and their names start with Подрядчик.
            /// </summary>
            [Display(Name = @"По бурению"), DataType(DataType.Text)]
            ПодрядчикПоБурению = 37,
            [Display(Name = @"По супервайзингу"), DataType(DataType.Text)]
            ПодрядчикПоСупервайзингу = 38,
            [Display(Name = @"По растворам"), DataType(DataType.Text)]
            ПодрядчикПоРастворномуСервису = 39,
            [Display(Name = @"По ННБ"), DataType(DataType.Text)]
            ПодрядчикПоНнб = 40,
            [Display(Name = @"По долотам"), DataType(DataType.Text)]
            ПодрядчикПоДолотам = 41,
            [Display(Name = @"По ГТИ"), DataType(DataType.Text)]
            ПодрядчикПоГти = 42,
            [Display(Name = @"По цементированию"), DataType(DataType.Text)]
            ПодрядчикПоЦементированию = 43,
            [Display(Name = @"По цем. Направления"), DataType(DataType.Text)]
            ПодрядчикПоКреплениюНаправления = 44,
            [Display(Name = @"По цем. Кондуктора"), DataType(DataType.Text)]
            ПодрядчикПоКреплениюКондуктора = 45,
            [Display(Name = @"По цем. Экспл. колонны"), DataType(DataType.Text)]
            ПодрядчикПоКреплениюЭк = 46,
            [Display(Name = @"По цем. Хвостовика"), DataType(DataType.Text)]
            ПодрядчикПоКреплениюХвостовика = 47,
            /// <summary>
            /// Members 48 to 54 are overall hour totals, and 55 to 61 are the same seven categories
            /// for the period, in the same order. Adding 7 maps an overall column to its period
            /// twin, for example 48 to 55 and 54 to 61.
            /// </summary>
            [Display(Name = @"Аварии (общее), ч")]
            АварииПоЗакБур = 48,
            [Display(Name = @"Осложнения (общее), ч")]
            ОсложненияПоЗакБур = 49,
            [Display(Name = @"Геол. осложнения (общее), ч")]
            ОсложненияГеологичПоЗакБур = 50,
            [Display(Name = @"Ликвидация брака (общее), ч")]
            ЛиквБракаПоЗакБур = 51,
            [Display(Name = @"Простои (общее), ч")]
            ПростоиПоЗакБур = 52,
            [Display(Name = @"Простои метео (общее), ч")]
            ПростоиМетеоПоЗакБур = 53,
            [Display(Name = @"Ремонт (общее), ч")]
            РемонтПоЗакБур = 54,
            [Display(Name = @"Аварии, ч")]
            АварииЗаКалПериод = 55,
            [Display(Name = @"Осложнения, ч")]
            ОсложненияЗаКалПериод = 56,
            [Display(Name = @"Геол. осложнения")]
            ОсложненияГеологичЗаКалПериод = 57,
            [Display(Name = @"Ликвидация брака")]
            ЛиквБракаЗаКалПериод = 58,
            [Display(Name = @"Простои, ч")]
            ПростоиЗаКалПериод = 59,
            [Display(Name = @"Простои метео")]
            ПростоиМетеоЗаКалПериод = 60,
            [Display(Name = @"Ремонт, ч")]
            РемонтЗаКалПериод = 61,
            /// <summary>
            /// Each cost total is Currency-typed and is followed by a Text column with its
            /// breakdown by cost item: 62 is followed by 63, and 64 by 65.
            /// </summary>
            [Display(Name = @"Затраты за период, руб"), DataType(DataType.Currency)]
            СтоимостьСкважины = 62,
            [Display(Name = @"Статьи затрат за период, руб"), DataType(DataType.Text)]
            СтоимостьСкважиныСтатьи = 63,
            [Display(Name = @"Общие затраты по скважине, руб"), DataType(DataType.Currency)]
            СтоимостьСкважиныОбщая = 64,
            [Display(Name = @"Статьи общих затраты по скважине, руб"), DataType(DataType.Text)]
            СтоимостьСкважиныОбщаяСтатьи = 65,
            [Display(Name = @"SPP"), DataType(DataType.Text)]
            SppIds = 66,
            [Display(Name = @"Кол-во аварий (за период)")]
            КолВоАварийЗаПериод = 67,
            [Display(Name = @"Кол-во аварий (общее)")]
            КолВоАварийЗаОбщее = 68,
            [Display(Name = @"Т освоения (за период), сут")]
            ТОсвоениеКал = 69,
            [Display(Name = @"Т освоения (общее), сут")]
            ТОсвоениеОбщее = 70,
            /// <summary>
            /// Members 71 to 87 have no attributes at all, so reading their Display name yields
            /// nothing. Headers for these columns cannot come from this enum.
            /// </summary>
            ДлинаГорУчастка1 = 71,
            ДлинаГорУчастка2 = 72,
            ДлинаГорУчастка3 = 73,
            НаправлениеГлубина = 74,
            НаправлениеДиаметр = 75,
            КондукторГлубина = 76,
            КондукторДиаметр = 77,
            ХвостовикГлубина = 78,
            ХвостовикДиаметр = 79,
            ДлинаБоковогоСтвола = 80,
            ГлубинаЗарезкиБоковогоСтвола = 81,
            БуМарка = 82,
            БуСвп = 83,
            БуГрузоподъемность = 84,
            БуМаксГлубина = 85,
            Насосы = 86,
            СистемаОчистки = 87,
            /// <summary>
            /// Display attributes resume here. Members 88 to 93 have headers but no DataType
            /// attribute.
            /// </summary>
            [Display(Name = @"В бурении")]
            Бурилась = 88,
            [Display(Name = @"В освоении")]
            ВОсвоении = 89,
            [Display(Name = @"Проводки")]
            Проводки = 90,
            [Display(Name = @"Ид. скважины")]
            WellId = 91,
            [Display(Name = @"Дебит, план, т/сут")]
            ДебитПлан = 92,
            /// <summary>
            /// The enum ends at 93. A column appended after ДебитФакт would take 94 and leave every
            /// existing number unchanged.
            /// </summary>
            [Display(Name = @"Дебит, факт, т/сут")]
            ДебитФакт = 93
        }
    }
}
