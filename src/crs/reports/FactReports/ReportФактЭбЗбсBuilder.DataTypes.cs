/*
 * Holds plain data for the report builder: a timestamped two-dimensional grid of untyped values, a
 * contractor entry pairing a name with a number, and a set of separate contractor lists, one per
 * category field. None of these types has logic of its own; they only carry values that their
 * callers set and read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using Crs.Db;
using crs.Api;
using crs.Helpers;
using crs.model;
using LinqToDB;
using NLog;

namespace crs.reports.FactReports
{
    internal partial class ReportФактЭбЗбсBuilder
    {
        internal partial class BenchData
        {
        }

        internal class DataUnit
        {
            public DateTime Time { get; set; }
            /// <summary>
            /// Two-dimensional array of untyped cells; it stays null until assigned, so readers
            /// must check it before indexing.
            /// </summary>
            public object[,] Data { get; set; }
        }

        /// <summary>
        /// Public fields default to a null name and a Number of 0 until set.
        /// </summary>
        internal class Contractor
        {
            public string NameContractor;
            public int Number;
        }

        internal class GroupContractors
        {
            /// <summary>
            /// Each list is created with the instance, so every category starts empty rather than
            /// null. Readonly fixes only the list reference: Add and Clear still change the
            /// contents. Nothing stops one Contractor from appearing in several lists or twice in
            /// the same list.
            /// </summary>
            public readonly List<Contractor> ContrDrillAllEx = new List<Contractor>();
            public readonly List<Contractor> ContrDrillAviesNameContractor = new List<Contractor>();
            public readonly List<Contractor> ContrDrillBit = new List<Contractor>();
            public readonly List<Contractor> ContrDrillCement = new List<Contractor>();
            public readonly List<Contractor> ContrDrillDoc = new List<Contractor>();
            public readonly List<Contractor> ContrDrillFluidTransport = new List<Contractor>();
            public readonly List<Contractor> ContrDrillGis = new List<Contractor>();
            public readonly List<Contractor> ContrDrillGti = new List<Contractor>();
            public readonly List<Contractor> ContrDrillGzd = new List<Contractor>();
            public readonly List<Contractor> ContrDrillKern = new List<Contractor>();
            public readonly List<Contractor> ContrDrillMgrp = new List<Contractor>();
            public readonly List<Contractor> ContrDrillNtz = new List<Contractor>();
            public readonly List<Contractor> ContrDrillShlam = new List<Contractor>();
            public readonly List<Contractor> ContrDrillSupervise = new List<Contractor>();
            public readonly List<Contractor> ContrDrillWindow = new List<Contractor>();
            public readonly List<Contractor> ContrOsvGis = new List<Contractor>();
            public readonly List<Contractor> ContrOsvGnkt = new List<Contractor>();
            public readonly List<Contractor> ContrOsvGrp = new List<Contractor>();
            public readonly List<Contractor> ContrOsvJetPumps = new List<Contractor>();
            public readonly List<Contractor> ContrOsvOpz = new List<Contractor>();
            public readonly List<Contractor> ContrOsvSupervise = new List<Contractor>();
            public readonly List<Contractor> ContrOsvTkrs = new List<Contractor>();
            public readonly List<Contractor> ContrPreprSite = new List<Contractor>();
        }
    }
}
