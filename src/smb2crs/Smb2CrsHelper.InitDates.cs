/*
 * Fills date and debit fields on CRS_smb_well records from two sources: OIS well and wellbore rows
 * matched by production id, and rig-position rows grouped by well phase. InitOisDatesAndDebits
 * picks, for each record, the first OIS row whose earliest stage date falls after its drilling
 * start and before the next record's drilling start on the same well. InitSmbDates runs its steps
 * in a fixed sequence, and the VMR step reads drillBeginActual. All paths change the passed-in
 * records in place and return nothing.
 */
using DrillProject.Common;
using DrillProject.Data;
using LinqToDB;
using PetroViser.Well.Path;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Crs.Db;
using CodeJam;
using DocumentFormat.OpenXml.Drawing.Charts;
using crs.model.Api;
using Newtonsoft.Json;


namespace smb2crs
{
    
    public static partial class Smb2CrsHelper
    {

       

        private static void InitOisDatesAndDebits(CrsContext ctx, ICollection<CRS_smb_well> gtmList)
        {
            // Maps each smb well uid to the OIS wells whose wellId equals its uidProduction; only
            // the first match is used below.
            var wells = ctx.CRS_smb_well.Join(ctx.CRS_ois_well,
                sw => sw.uidProduction,
                ow => ow.wellId,
                (sw, ow) => new {sw.uidSmbWell, ow}
                ).ToLookup(f => f.uidSmbWell, f => f.ow);

            var wellbores = ctx.CRS_ois_wellbore.ToLookup(f => f.wellId);

            foreach (var gtm in gtmList.AsParallel())
            {
                // The record's window ends at the nearest later drillBeginActual on the same smb
                // well; when there is none, the window has no upper bound.
                var nextGtm = gtmList.Where(f => f.uidSmbWell == gtm.uidSmbWell)
                    .OrderBy(f => f.drillBeginActual).FirstOrDefault(f => f.drillBeginActual > gtm.drillBeginActual);

                var well = wells[gtm.uidSmbWell].FirstOrDefault();
                if (well == null) continue;

                    // minDate is the earliest non-null of the five stage dates, or null if all are
                    // null; a null minDate never passes the window filters, because a lifted
                    // comparison with null is false.
                    var datesList = wellbores[well.wellId]
                    .Select(f => new
                    {
                        f.explorationTimeBegin, f.explorationTimeEnd, f.vnrTimeBegin, f.vnrTimeEnd,
                        f.exploitationTimeBegin,f.oilDebitActual,f.oilDebitPlanned,f.fluidDebitActual,f.fluidDebitPlanned,
                        minDate = (new DateTime?[]
                            { f.explorationTimeBegin, f.explorationTimeEnd, f.vnrTimeBegin, f.vnrTimeEnd, f.exploitationTimeBegin }).Min(), wellboreNum = (int?)f.wellboreNum
                    })
                    .OrderBy(f=>f.minDate).ToList();


                // если в таблице скважин дата завершения исследования меньше, чем дата начала исследования, то обнуляется
                // дата завершения исследования
                if (well.explorationTimeEnd < well.explorationTimeBegin) well.explorationTimeEnd = null;

                // добавляется информация о скважине
                datesList.Insert(0, new
                {
                    well.explorationTimeBegin,well.explorationTimeEnd,well.vnrTimeBegin,well.vnrTimeEnd,exploitationTimeBegin = well.enterDate,
                    well.oilDebitActual,well.oilDebitPlanned,well.fluidDebitActual,well.fluidDebitPlanned,
                    minDate = new List<DateTime?>(){well.explorationTimeBegin, well.explorationTimeEnd, well.vnrTimeBegin, well.vnrTimeEnd, well.enterDate }.Min(), wellboreNum=(int?)null });
                
                // выбираются даты больше даты бурения
                var tempDate = datesList.Where(f => f.minDate>gtm.drillBeginActual);

                if (nextGtm != null)
                    tempDate = tempDate.Where(f => f.minDate < nextGtm.drillBeginActual);

                // The well row was inserted at index 0, so it wins over every wellbore that falls
                // inside the window. Example: drilling starts 1 Mar and the next record starts 1
                // Jun. A well row with minDate 10 Feb fails the filter. Wellbore 2 with minDate 15
                // Mar is then taken, so oisWellbore becomes 2.
                var goodDate =  tempDate.FirstOrDefault();

                if (goodDate != null)
                {
                    gtm.oisWellbore = goodDate.wellboreNum;
                    gtm.explorationBeginActual = goodDate.explorationTimeBegin;
                    gtm.explorationEndActual = goodDate.explorationTimeEnd;
                    gtm.vnrBeginActual = goodDate.vnrTimeBegin;
                    gtm.vnrEndActual = goodDate.vnrTimeEnd;
                    gtm.exploitationBeginActual = goodDate.exploitationTimeBegin;

                    // Missing debits are stored as 0, not null.
                    gtm.debitMassActual = goodDate.oilDebitActual ?? 0;
                    gtm.debitMassPlanned = goodDate.oilDebitPlanned ?? 0;
                    gtm.debitVolumeActual = goodDate.fluidDebitActual ?? 0;
                    gtm.debitVolumePlanned = goodDate.fluidDebitPlanned ?? 0;
                    
                }
            }

        }



        /// <summary>
        /// The steps run in this order, and InitSmbVmrDates compares against drillBeginActual on
        /// each record.
        /// </summary>
        private static void InitSmbDates(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtms, StringBuilder sb)
        {
            // даты начала и конца бурения
            InitSmbDrillingDates(ctx,gtms,sb);
            InitSmbVmrDates(ctx, gtms);
            InitSmbVmrRate(ctx, gtms);
        }

        private static void InitSmbVmrRate(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtms)
        {
            
        }

        /// <summary>
        /// For each well phase, takes the earliest timeBegin and the latest timeEnd of its
        /// rig-mounting positions. Rows with neither time are filtered out first.
        /// </summary>
        private static void InitSmbVmrDates(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtms)
        {
            // прочитываем rig_position, группируем по идентификатору фазы
            var complexDate = ctx.wsr_rig_position
                .Where(f => f.uidKind == REF_rig_position_kind.МОНТАЖ_БУ)
                .Where(f => f.complex.timeBegin != null || f.complex.timeEnd != null)
                .GroupBy(f => f.complex.uidWellPhase)
                .Select(f => new {uidWellPhase = f.Key, timeMin = f.Min(g => g.complex.timeBegin), timeMax = f.Max(g => g.complex.timeEnd)})
                .ToDictionary(f => f.uidWellPhase);

            // на все соответствующие фазам записи в crs_smb_well устанавливаем от и до
            foreach (var md in gtms.AsParallel())
            {
                // A phase that is absent from complexDate gives null, which clears both VMR dates.
                var kind = complexDate.GetValueOrDefault(md.Key.PhaseId);
                md.Value.vmrBeginActual = kind?.timeMin;
                // The check below raises the end to drillBeginActual when drilling starts later.
                // For example, an end of 5 Mar with drilling on 8 Mar becomes 8 Mar. If either
                // value is null, the comparison is false and the end is kept.
                md.Value.vmrEndActual = kind?.timeMax;
                // нужно проверить, чтобы дата окончания не была меньше даты начала, а потому присваиваем конец - начало
                if (md.Value.drillBeginActual > md.Value.vmrEndActual)
                    md.Value.vmrEndActual = md.Value.drillBeginActual;
            }
            
        }

        

        /// <summary>
        /// Receives the same dictionary plus the sb builder, and is called first by InitSmbDates.
        /// </summary>
        private static void InitSmbDrillingDates(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtms, StringBuilder sb)
        {
        }
    }
}
