/*
 * Fills equipment and mud fields on well records, opens the OIS Oracle connection and converts OIS
 * date values. InitEquipmentAndMuds runs five queries against the CRS context. Each query becomes
 * an in-memory lookup from well phase id to an equipment dbid or a mud kind. It then writes every
 * well's fields from those lookups, keyed by the well's PhaseId. The ParseOisDate overloads turn
 * yyyyMMdd numbers or strings read from OIS into nullable dates, giving null for absent or
 * unparseable input.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using crs.model.Api;
using Crs.Db;
using LinqToDB;
using NLog;
using Oracle.ManagedDataAccess.Client;
using Daltarix.Db.Helpers;
using BL = BLToolkit.Data;

namespace smb2crs
{
    public static partial class Smb2CrsHelper
    {
        /// <summary>
        /// The values in gtmList are changed in place, while the dictionary's keys and entries stay
        /// as they are. All five lookups are filled before the loop, which only reads them.
        /// </summary>
        private static void InitEquipmentAndMuds(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtmList)
        {
            // Rows with a null equipment dbid are dropped, so no null ends up in the joined lists.
            // ToLookup runs the query once and groups the results by phase in memory.
            var stepPumps = ctx.wsr_drill_pump.Where(f => f.rig_component.equipment_work.equipment.dbid != null)
                .Select(
                    f =>
                        new
                        {
                            uidWellPhase = f.rig_component.equipment_work.uidWellPhase,
                            dbid = f.rig_component.equipment_work.equipment.dbid
                        }).ToLookup(f => f.uidWellPhase, f => f.dbid);

            var stepCleaning = ctx.wsr_cleaning_component.Where(f => f.rig_component.equipment_work.equipment.dbid != null)
                .Select(
                    f =>
                        new
                        {
                            uidWellPhase = f.rig_component.equipment_work.uidWellPhase,
                            dbid = f.rig_component.equipment_work.equipment.dbid
                        }).ToLookup(f => f.uidWellPhase, f => f.dbid);

            // Bits and motors reach their equipment work through the BHA element and component,
            // whereas pumps and cleaning go through the rig component.
            var stepBits = ctx.wsr_drill_tool_BIT.Where(f => f.bha_element.bha_component.equipment_work.equipment.dbid != null)
                .Select(
                    f =>
                        new
                        {
                            uidWellPhase = f.bha_element.bha_component.equipment_work.uidWellPhase,
                            dbid = f.bha_element.bha_component.equipment_work.equipment.dbid
                        }).ToLookup(f => f.uidWellPhase, f => f.dbid);

            var stepMotors = ctx.wsr_drill_tool_BHM.Where(f => f.bha_element.bha_component.equipment_work.equipment.dbid != null)
                .Select(
                    f =>
                        new
                        {
                            uidWellPhase = f.bha_element.bha_component.equipment_work.uidWellPhase,
                            dbid = f.bha_element.bha_component.equipment_work.equipment.dbid
                        }).ToLookup(f => f.uidWellPhase, f => f.dbid);

            // Mud kinds are grouped by the phase of the fluid's complex, and rows without a kind
            // are skipped.
            var muds = ctx.wsr_mud_fluid.Where(f => f.uidKind != null)
                .Select(
                    f =>
                        new
                        {
                            uidWellPhase = f.work_fluid.complex.uidWellPhase,
                            uidKind = f.uidKind
                        }).ToLookup(f => f.uidWellPhase, f => f.uidKind);


            foreach (var well in gtmList.AsParallel())
            {
                // A lookup indexed with a phase that has no rows returns an empty sequence rather
                // than throwing. Duplicates are removed and values sorted before joining, so the
                // values B, A, B become "A;B".
                well.Value.mudTypes = string.Join(";", muds[well.Key.PhaseId].Distinct().OrderBy(f => f));
                well.Value.equipmentPumps = string.Join(";", stepPumps[well.Key.PhaseId].Distinct().OrderBy(f => f));
                well.Value.equipmentCleaning = string.Join(";", stepCleaning[well.Key.PhaseId].Distinct().OrderBy(f => f));
                well.Value.equipmentBits = string.Join(";", stepBits[well.Key.PhaseId].Distinct().OrderBy(f => f));
                well.Value.equipmentDownholeMotors = string.Join(";", stepMotors[well.Key.PhaseId].Distinct().OrderBy(f => f));
            }
        }

        #region OISConnectionFuncs
        /// <summary>
        /// The returned manager is not disposed here, so the caller owns it and must release it.
        /// </summary>
        public static BL.DbManager CreateOisConnection()
        {
            var connectionSettings = ConfigurationManager.ConnectionStrings["OisProduction"];
            if (connectionSettings == null)
            {
                // A missing "OisProduction" entry in the application config stops the caller here
                // with ConfigurationErrorsException.
                throw new ConfigurationErrorsException("Отсутствует строка подключения к 'OIS Production' (OisProduction)");
            }
            return new BL.DbManager(new OracleDataProvider(), connectionSettings.ConnectionString);
        }
        private static DateTime? ParseOisDate(this int? intDate)
        {
            if (!intDate.HasValue)
                return null;
            DateTime dt;
            // The value's digits must match yyyyMMdd exactly; a value like 12345 has only five
            // digits and yields null.
            if (!DateTime.TryParseExact(
                intDate.ToString(),
                "yyyyMMdd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out dt))
                return null;
            return dt;
        }
        private static DateTime? ParseOisDate(this int intDate)
        {
            // 0 and 99999999 return null before any parsing is tried.
            if (intDate == 0 || intDate == 99999999)
                return null;
            DateTime dt;
            if (!DateTime.TryParseExact(
                intDate.ToString(),
                "yyyyMMdd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out dt))
                return null;
            return dt;
        }
        private static DateTime? ParseOisDate(this long? intDate)
        {
            if (!intDate.HasValue)
                return null;
            DateTime dt;
            // The long overload parses the same way as the int ones, so a value with more than
            // eight digits also fails and yields null.
            if (!DateTime.TryParseExact(
                intDate.ToString(),
                "yyyyMMdd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out dt))
                return null;
            return dt;
        }
        private static DateTime? ParseOisDate(this string strDate)
        {
            // Null, empty or whitespace-only strings return null. Padded strings fail the exact
            // parse because DateTimeStyles.None allows no leading or trailing whitespace.
            if (string.IsNullOrWhiteSpace(strDate))
                return null;
            DateTime dt;
            if (!DateTime.TryParseExact(
                strDate,
                "yyyyMMdd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out dt))
                return null;
            return dt;
        }
        #endregion        
    }
}
