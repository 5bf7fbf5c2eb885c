/*
 * Collects the distinct SAP contractor names for each cost category from an array of cost rows and
 * writes them as headers into row 7 of one worksheet. Each category query filters rows by subset
 * or set identifier and drops rows with a null contractor name. Every query except the first also
 * drops rows whose amount counts as zero, and each query caps how many names it keeps. Each list
 * gets numbered names followed by a "(нет информации)" entry. All lists are filled before any cell
 * is written, and the same lists are returned, so the caller can tell which name sits in which
 * column.
 */
using System.Linq;
using Crs.Db;
using crs.Api;
using crs.Helpers;

namespace crs.reports.FactReports
{
    internal partial class ReportФактЭбЗбсBuilder
    {
        /// <summary>
        /// The method works in two passes: all queries and list fills first, then all worksheet
        /// writes. builder is dynamic, so GetWorksheet and SetExcelValues are bound at run time,
        /// and a missing or mismatched member throws only when that line runs. sheetNum picks the
        /// worksheet, and startCostsClmn is the base column number that every block offset is added
        /// to. A null costs array makes the first query throw ArgumentNullException. A null element
        /// throws NullReferenceException when its name is read.
        /// </summary>
        private GroupContractors GetCostContractorsNames(dynamic builder, int sheetNum,
            IvSapAmmountBySet[] costs, int startCostsClmn)
        {
            // Holds the position within the current list. After a loop it equals the number of
            // names added, and that value becomes the placeholder's Number.
            var num = 0;
            // Holds one list per category. The writes below copy these lists by index into the
            // cells of each block, so an entry's Number always equals its index and its column
            // offset from the start of its block.
            var contrs = new GroupContractors();
            //Группа - Бурение 
            //По бурению
            var contractorNamesDrillSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        (
                            f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоБурению ||
                            f.UidSubSet == TblSapCalculationSet.БурениеПодрядчик_по_бурению_под_ключ ||
                            f.UidSubSet == TblSapCalculationSet.БурениеПодрядчик_ЗБС ||
                            f.UidSubSet == TblSapCalculationSet.БурениеПодрядчик_ЗБС_под_ключ
                        )
                    )
                    select f.SapContractorName).Distinct().Take(24).ToArray();
            // This query keeps rows in any of four drilling subsets and, unlike every other
            // category, does not test Ammount, so a contractor whose rows are all zero still gets
            // a column. Distinct uses default string equality, so names that differ only in case
            // or spacing become separate entries. Take(24) keeps the first 24 names Distinct
            // yields, so with the placeholder this list holds at most 25 entries, the width of its
            // block.
            foreach (var name in contractorNamesDrillSap)
            {
                // Number takes num before the increment, so names A, B and C get 0, 1 and 2.
                contrs.ContrDrillAllEx.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            // The placeholder is added even when no names were found, so the list is never empty.
            // With an empty costs array it holds only this entry, with Number 0. With three names
            // it gets Number 3 and lands in the fourth cell of the block.
            contrs.ContrDrillAllEx.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //АВИЭС
            var contractorNamesAviesSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеАвиэс &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            // Without this reset, numbering would continue from the previous list, and Number
            // would no longer match the entry's index and column offset.
            num = 0;
            // From here on each query keeps only rows whose Ammount FloatHelper.IsZero does not
            // report as zero. Most queries cap at 19 names, leaving room for the placeholder in a
            // 20-cell block.
            foreach (var name in contractorNamesAviesSap)
            {
                contrs.ContrDrillAviesNameContractor.Add(new Contractor()
                    {NameContractor = name, Number = num});
                num++;
            }

            // With the 19-name cap, this placeholder's Number is at most 19, the last index of the
            // 20-cell block written at offset 39.
            contrs.ContrDrillAviesNameContractor.Add(new Contractor()
                {NameContractor = "(нет информации)", Number = num});

            //Услуги по вырезке окна
            var contractorNamesWindowSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        (
                            f.UidSubSet == TblSapCalculationSet.БурениеУслугиПоВырезкеокна &&
                            !FloatHelper.IsZero(f.Ammount)
                        )
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // Each query runs independently over the whole array, so a contractor already listed
            // under another category can appear again here.
            foreach (var name in contractorNamesWindowSap)
            {
                contrs.ContrDrillWindow.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillWindow.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //ННБ Телеметрия
            var contractorNamesNngTelemetrySap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        (
                            f.UidSubSet == TblSapCalculationSet.БурениеНнбТелеметрия &&
                            !FloatHelper.IsZero(f.Ammount)
                        )
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesNngTelemetrySap)
            {
                // This list is read back by the write at offset 81, so renaming or replacing the
                // list means changing that write too.
                contrs.ContrDrillGzd.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillGzd.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Гис
            var contractorNamesGisSap =
                (from f in costs
                    where (
                        (f.SapContractorName != null) &&
                        (
                            (f.UidSubSet == TblSapCalculationSet.БурениеГис) ||
                            (f.UidSubSet == TblSapCalculationSet.ПодКлючПрочие_ГИС)
                        )
                        && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // Two subsets feed this one list. A contractor with rows in both appears once, because
            // Distinct runs after the combined filter.
            foreach (var name in contractorNamesGisSap)
            {
                contrs.ContrDrillGis.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillGis.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //ГТИ
            var contractorNamesGtiSap =
                (from f in costs
                    where (f.SapContractorName != null &&
                           (
                               f.UidSet == TblSapCalculationSet.Бурение &&
                               f.UidSubSet == TblSapCalculationSet.БурениеГти &&
                               !FloatHelper.IsZero(f.Ammount)
                           )
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // Besides the subset and amount tests, this query also requires UidSet to equal
            // Бурение. A row with this subset under any other set is ignored.
            foreach (var name in contractorNamesGtiSap)
            {
                contrs.ContrDrillGti.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillGti.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Буровые услуги: цементирование
            var contractorNamesDrillCementSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеЦементирование &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // When more than 19 distinct names match, the extra names are dropped without notice
            // and get no column in this block.
            foreach (var name in contractorNamesDrillCementSap)
            {
                contrs.ContrDrillCement.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillCement.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Буровые услуги:Растворное сопровождение
            var contractorNamesDrillFluidSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеРастворноеСопровождение &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesDrillFluidSap)
            {
                // This list is read back by the write at offset 165. A name placed here appears in
                // that block and nowhere else.
                contrs.ContrDrillFluidTransport.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillFluidTransport.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Буровые услуги:долотное сопровождение
            var contractorNamesDrillBitSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеДолотноеСопровождение &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesDrillBitSap)
            {
                // The entries here fill the block at offset 186.
                contrs.ContrDrillBit.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillBit.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Буровые услуги: ГК ПР услуги
            //отбор керна
            var contractorNamesKernSap =
                (from f in costs
                    where (f.SapContractorName != null &&
                           (
                               (f.UidSubSet == TblSapCalculationSet.БурениеКерноотбор) ||
                               (f.UidSubSet == TblSapCalculationSet.ПодКлючКерноотбор)
                           )
                           && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // This query matches a subset from the drilling set and one from the turnkey set, so
            // both kinds of rows share one list and one block.
            foreach (var name in contractorNamesKernSap)
            {
                contrs.ContrDrillKern.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillKern.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});
            //ГРП
            var contractorNamesGrpSap =
                (from f in costs
                    where (f.SapContractorName != null &&
                           !FloatHelper.IsZero(f.Ammount)
                           && (
                               (f.UidSubSet == TblSapCalculationSet.БурениеОборудованиеМгрп) ||
                               (f.UidSubSet == TblSapCalculationSet.БурениеПодвескаХвостовика)
                           )
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();

            num = 0;
            // The two subsets checked above feed the list written at offset 228. The amount test
            // comes before the subset test here, but the result is the same.
            foreach (var name in contractorNamesGrpSap)
            {
                contrs.ContrDrillMgrp.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillMgrp.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Перевозка, хранение, утилизация цементного раствора, бурового шлама, отхода
            var contractorNamesShlamSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеПеревозкаХранениеУтилизация &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // The entries here fill the block at offset 249.
            foreach (var name in contractorNamesShlamSap)
            {
                contrs.ContrDrillShlam.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillShlam.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Приглашенный супервайзер (ТН, ТР)
            var contractorNamesSuperviseSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоСупервайзингу &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // This list is the last one in the run of 20-cell blocks that step by 21 columns. Its
            // block ends at offset 289.
            foreach (var name in contractorNamesSuperviseSap)
            {
                contrs.ContrDrillSupervise.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillSupervise.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            
//Группа "Проектирование и НТЦ"
            //Консультационные услуги НТЦ
            var contractorNamesNtzSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеКонсультационные_услуги_НТЦ &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // The write for this list starts at offset 314, not at the next 21-column step, so
            // offsets 290 to 313 are not written by this method.
            foreach (var name in contractorNamesNtzSap)
            {
                contrs.ContrDrillNtz.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillNtz.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Проектная документация
            var contractorNamesDocumenteSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSubSet == TblSapCalculationSet.БурениеПроектная_документация &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesDocumenteSap)
            {
                // The entries here fill the block at offset 336.
                contrs.ContrDrillDoc.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrDrillDoc.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Группа "Освоение" ТКРС
            //ТКРС
            var contractorNamesOsvTkrsSap =
                (from f in costs
                    where (
                        (f.SapContractorName != null) &&
                        (
                            (f.UidSubSet == TblSapCalculationSet.ОсвоениеСтоимостьУслугБригадОсвоенияТкрс) ||
                            (f.UidSubSet == TblSapCalculationSet.ОсвоениеКРС_ГТМ)
                        )
                        && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // Two subsets feed one list here. Distinct after the combined filter keeps a
            // contractor found in both only once.
            foreach (var name in contractorNamesOsvTkrsSap)
            {
                contrs.ContrOsvTkrs.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrOsvTkrs.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Освоение скважин струйными насосами
            var contractorNamesOsvGrpSap =
                (from f in costs
                    where (
                        (f.SapContractorName != null) &&
                        (f.UidSubSet == TblSapCalculationSet.ОсвоениеОсвоениеСкважинСтруйнымиНасосами)
                        && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesOsvGrpSap)
            {
                // Entries from the jet-pump subset go into ContrOsvJetPumps, which the write at
                // offset 380 reads.
                contrs.ContrOsvJetPumps.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrOsvJetPumps.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //ОПЗ
            var contractorNamesOsvOpzSap =
                (from f in costs
                    where (
                        (f.SapContractorName != null) &&
                        (f.UidSubSet == TblSapCalculationSet.ОсвоениеУслугиПоГлушениюПриготовлениюРаствораГлушенияТчРастворПромывкеОпз)
                        && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesOsvOpzSap)
            {
                // This query tests a single subset with the usual null and non-zero rules. Its
                // list fills the block at offset 401.
                contrs.ContrOsvOpz.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrOsvOpz.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //ГИС
            var contractorNamesOsvGisSap =
                (from f in costs
                    where (
                        (f.SapContractorName != null) &&
                        (f.UidSubSet == TblSapCalculationSet.ОсвоениеСтоимостьГисПриОсвоенииВключаяПерфорацию)
                        && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesOsvGisSap)
            {
                // The entries here fill the block at offset 422.
                contrs.ContrOsvGis.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrOsvGis.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //ГРП
            var contractorNamesOsvGrpSap1 =
                (from f in costs
                    where (f.SapContractorName != null &&
                           (f.UidSubSet == TblSapCalculationSet.ГрпГрп)
                           && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesOsvGrpSap1)
            {
                // This query matches only the ГрпГрп subset. The drilling-side query above with a
                // similar comment uses different subsets and a different list.
                contrs.ContrOsvGrp.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrOsvGrp.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //ГНКТ
            var contractorNamesOsvGnktSap =
                (from f in costs
                    where (f.SapContractorName != null &&
                           (f.UidSubSet == TblSapCalculationSet.ОсвоениеЗатратыНаГнкт)
                           && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            foreach (var name in contractorNamesOsvGnktSap)
            {
                // The entries here fill the block at offset 443.
                contrs.ContrOsvGnkt.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrOsvGnkt.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});

            //Супервайзинг        
            var contractorNamesOsvSuperviseSap =
                (from f in costs
                    where (f.SapContractorName != null &&
                           (
                               (f.UidSubSet == TblSapCalculationSet.ОсвоениеПодрядчикПоСупервайзингу) ||
                               (f.UidSubSet == TblSapCalculationSet.ГрпСупервайзинг)
                           )
                           && !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(19).ToArray();
            num = 0;
            // Rows from two subsets under different sets are merged into one list, so a contractor
            // working in both places gets a single column.
            foreach (var name in contractorNamesOsvSuperviseSap)
            {
                contrs.ContrOsvSupervise.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            contrs.ContrOsvSupervise.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});


//Группа "Подготовительные работы на площадке"
            var contractorNamesPreprSiteSap =
                (from f in costs
                    where (
                        f.SapContractorName != null &&
                        f.UidSet == TblSapCalculationSet.ПодготовкаПлощадки &&
                        !FloatHelper.IsZero(f.Ammount)
                    )
                    select f.SapContractorName).Distinct().Take(13).ToArray();
            num = 0;
            // This query filters on UidSet rather than UidSubSet, so rows from every subset in
            // that set qualify. Take(13) plus the placeholder gives at most 14 entries, matching
            // the narrower last block.
            foreach (var name in contractorNamesPreprSiteSap)
            {
                contrs.ContrPreprSite.Add(new Contractor
                    {NameContractor = name, Number = num});
                num++;
            }

            // This placeholder's Number is at most 13, the last index of the 14-cell block.
            contrs.ContrPreprSite.Add(new Contractor
                {NameContractor = "(нет информации)", Number = num});
            //КОНЕЦ ЗАПОЛНЕНИЯ СПИСКА ПОДРЯДЧИКОВ

            var str = $@"{{0}}7:{{1}}7";
            // The verbatim interpolated string above turns its doubled braces into the literal
            // text "{0}7:{1}7". string.Format then fills in two column names to make a one-row
            // range in row 7. This array is 1 by 25 to match the 25 columns from offset 12 through
            // 36.
            var destination = new object[1, 25];
            // The list never exceeds 25 entries, so this loop copies every entry. Cells past the
            // list's end stay null. With three names, cells 0 to 2 hold the names, cell 3 holds
            // the placeholder, and cells 4 to 24 are null.
            for (var i = 0; i < 25 && i < contrs.ContrDrillAllEx.Count; i++)
                destination[0, i] = contrs.ContrDrillAllEx[i].NameContractor;
            // Example: with startCostsClmn 1, the range runs from the column for 13 to the column
            // for 37, as returned by Help.GetColumnByNumber. The worksheet is fetched again for
            // every write. Offsets 37 and 38 lie between this block and the next and are not
            // written.
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 12), Help.GetColumnByNumber(startCostsClmn + 12 + 24)),
                destination);

            // Each 20-cell block spans its offset through offset plus 19. This one covers 39 to
            // 58, and offset 59 is left unwritten before the next block.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillAviesNameContractor.Count; i++)
                destination[0, i] = contrs.ContrDrillAviesNameContractor[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 39), Help.GetColumnByNumber(startCostsClmn + 39 + 19)),
                destination);

            // From here through offset 270, blocks start every 21 columns (60, 81, 102 and so on),
            // so one column between blocks is never written.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillWindow.Count; i++)
                destination[0, i] = contrs.ContrDrillWindow[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 60), Help.GetColumnByNumber(startCostsClmn + 60 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillGzd.Count; i++)
                destination[0, i] = contrs.ContrDrillGzd[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 81), Help.GetColumnByNumber(startCostsClmn + 81 + 19)),
                destination);

            // The array width, the loop bound and the range width must stay equal. If the range
            // were wider than 20, the extra cells would not be covered by this array.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillGis.Count; i++)
                destination[0, i] = contrs.ContrDrillGis[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 102), Help.GetColumnByNumber(startCostsClmn + 102 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillGti.Count; i++)
                destination[0, i] = contrs.ContrDrillGti[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 123), Help.GetColumnByNumber(startCostsClmn + 123 + 19)),
                destination);

            // The entries here fill offsets 144 to 163.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillCement.Count; i++)
                destination[0, i] = contrs.ContrDrillCement[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 144), Help.GetColumnByNumber(startCostsClmn + 144 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillFluidTransport.Count; i++)
                destination[0, i] = contrs.ContrDrillFluidTransport[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 165), Help.GetColumnByNumber(startCostsClmn + 165 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillBit.Count; i++)
                destination[0, i] = contrs.ContrDrillBit[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 186), Help.GetColumnByNumber(startCostsClmn + 186 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillKern.Count; i++)
                destination[0, i] = contrs.ContrDrillKern[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 207), Help.GetColumnByNumber(startCostsClmn + 207 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillMgrp.Count; i++)
                destination[0, i] = contrs.ContrDrillMgrp[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 228), Help.GetColumnByNumber(startCostsClmn + 228 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillShlam.Count; i++)
                destination[0, i] = contrs.ContrDrillShlam[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 249), Help.GetColumnByNumber(startCostsClmn + 249 + 19)),
                destination);

            // This block covers offsets 270 to 289 and closes the evenly spaced run.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillSupervise.Count; i++)
                destination[0, i] = contrs.ContrDrillSupervise[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 270), Help.GetColumnByNumber(startCostsClmn + 270 + 19)),
                destination);

            // The block starts at offset 314 and covers 314 to 333. Nothing in this method writes
            // offsets 290 to 313.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillNtz.Count; i++)
                destination[0, i] = contrs.ContrDrillNtz[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 314), Help.GetColumnByNumber(startCostsClmn + 314 + 19)),
                destination);

            // The block covers offsets 336 to 355, leaving 334 and 335 unwritten after the
            // previous block.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrDrillDoc.Count; i++)
                destination[0, i] = contrs.ContrDrillDoc[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 336), Help.GetColumnByNumber(startCostsClmn + 336 + 19)),
                destination);

            // The block starts at offset 359, leaving 356 to 358 unwritten. From here through
            // offset 464, blocks again step by 21 columns.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrOsvTkrs.Count; i++)
                destination[0, i] = contrs.ContrOsvTkrs[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 359), Help.GetColumnByNumber(startCostsClmn + 359 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrOsvJetPumps.Count; i++)
                destination[0, i] = contrs.ContrOsvJetPumps[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 380), Help.GetColumnByNumber(startCostsClmn + 380 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrOsvOpz.Count; i++)
                destination[0, i] = contrs.ContrOsvOpz[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 401), Help.GetColumnByNumber(startCostsClmn + 401 + 19)),
                destination);

            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrOsvGis.Count; i++)
                destination[0, i] = contrs.ContrOsvGis[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 422), Help.GetColumnByNumber(startCostsClmn + 422 + 19)),
                destination);

            // The entries here fill offsets 443 to 462.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrOsvGrp.Count; i++)
                destination[0, i] = contrs.ContrOsvGrp[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 443), Help.GetColumnByNumber(startCostsClmn + 443 + 19)),
                destination);

            // This block covers offsets 464 to 483, the last one in the 21-column run.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrOsvGnkt.Count; i++)
                destination[0, i] = contrs.ContrOsvGnkt[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 464), Help.GetColumnByNumber(startCostsClmn + 464 + 19)),
                destination);

            // The block starts at offset 506, so offsets 484 to 505 are not written by this
            // method. It covers 506 to 525.
            destination = new object[1, 20];
            for (var i = 0; i < 20 && i < contrs.ContrOsvSupervise.Count; i++)
                destination[0, i] = contrs.ContrOsvSupervise[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 506), Help.GetColumnByNumber(startCostsClmn + 506 + 19)),
                destination);

            // The narrower block: its 14 cells cover offsets 534 to 547, matching the 13-name cap
            // plus placeholder. Offsets 526 to 533 are left unwritten.
            destination = new object[1, 14];
            for (var i = 0; i < 14 && i < contrs.ContrPreprSite.Count; i++)
                destination[0, i] = contrs.ContrPreprSite[i].NameContractor;
            builder.SetExcelValues(builder.GetWorksheet(sheetNum),
                string.Format(str, Help.GetColumnByNumber(startCostsClmn + 534), Help.GetColumnByNumber(startCostsClmn + 534 + 13)),
                destination);
            // Every list in the returned object has at most its cap plus one entries and ends with
            // the placeholder. The order of each list is the same as the cells written in its
            // block, so a caller can map Number back to a column by adding it to the block's start
            // offset.
            return contrs;
        }
    }
}
