/*
 * Holds date helpers and the row shapes used to build wellsite reports: operations, bit runs with
 * their drill-string items, and mud samples with their parameter values. The three Enumerate
 * extension methods on DataConnection are the entry points for those rows, and as shown they
 * return empty sequences whatever arguments they get. OperationInfo builds its display strings
 * (depth intervals, responsible parties, drilled length) and weight sums from its raw fields, so
 * those fields must be filled before the computed members are read. RunInfo builds its speeds from
 * drilled length, times and dates. IntersectedWith filters activity rows to a time window whose
 * lower bound is never earlier than MinDate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using crs.Helpers;
using Crs.Db;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;

namespace crs.reports{
  internal static class CrsWellsiteReportHelper{
    /// <summary>
    /// Lower bound for every time window: IntersectedWith raises a missing or earlier start to this
    /// value.
    /// </summary>
    static readonly DateTime MinDate = CrsDataHelper.MidanoMinDate;

    /// <summary>
    /// Returns the value unchanged for every lcid.
    /// </summary>
    static string Transliterate(int lcid , string value)
    {
      return value;
    }

    /// <summary>
    /// Drops the day and the time of day. The result has DateTimeKind.Unspecified because the
    /// three-argument constructor sets no kind.
    /// </summary>
    internal static DateTime StartOfMonth(this DateTime dateTime)
    {
      return new DateTime(dateTime.Year, dateTime.Month, 1);
    }

    /// <summary>
    /// Returns an exclusive bound: the first instant of the following month, not the last day of
    /// this one. For a day in a 30-day month, the start of the month plus 30 days lands on day 1 of
    /// the next month, so callers should compare with &lt; rather than &lt;=.
    /// </summary>
    internal static DateTime EndOfMonth(this DateTime dateTime)
    {
      return dateTime.StartOfMonth().AddDays(DateTime.DaysInMonth(dateTime.Year,dateTime.Month));
    }

    /// <summary>
    /// Same value as EndOfMonth minus one tick, which gives the last representable instant of the
    /// month and suits inclusive &lt;= comparisons.
    /// </summary>
    internal static DateTime EndOfMonthFixed(this DateTime dateTime)
    {
      return dateTime.StartOfMonth().AddDays(DateTime.DaysInMonth(dateTime.Year, dateTime.Month)).AddTicks(-1);
    }

    /// <summary>
    /// Midnight on the first of January of the same year, with the time and kind dropped.
    /// </summary>
    internal static DateTime StartOfYear(this DateTime dateTime)
    {
      return new DateTime(dateTime.Year, 1, 1);
    }

    /// <summary>
    /// Keeps activities that overlap the window: they must begin before the upper bound and either
    /// end after the lower bound or still be open with no end time. The result stays an IQueryable,
    /// so LinqToDB translates the filter into the query.
    /// </summary>
    static IQueryable<wsr_v_install_activity> IntersectedWith(this IQueryable<wsr_v_install_activity> src,
      DateTime? minIndex, DateTime? maxIndex)
    {
      // A missing or too-early lower bound becomes MinDate, so the window never reaches before it.
      var minIdx = minIndex ?? MinDate;
      if (minIdx < MinDate)
        minIdx = MinDate;
      // A missing upper bound means the current UTC time, so rows that begin later are excluded.
      if (maxIndex == null)
        maxIndex = DateTime.UtcNow;
      var maxIdx = maxIndex.Value;

      // Both comparisons are strict. An activity that ends exactly at minIdx, or begins exactly at
      // maxIdx, is left out.
      return src.Where(f =>
        f.timeBegin < maxIdx &&
        (f.timeEnd > minIdx || f.timeEnd == null)
      );
    }

    /// <summary>
    /// Returns an empty sequence whatever wells, dates or lcid are passed, and sends no query
    /// through ctx.
    /// </summary>
    internal static IEnumerable<OperationInfo> EnumerateWellboreInstallOperation(this DataConnection ctx,
      IQueryable<Guid> wells, DateTime startDate, DateTime endDate, int lcid = 1049)
    {
      return CodeJam.Collections.Array<OperationInfo>.Empty;
    }

    /// <summary>
    /// Returns a new empty array on each call. The filter flags, stages and lcid have no effect on
    /// the result.
    /// </summary>
    internal static IEnumerable<RunInfo> EnumerateRuns(this DataConnection ctx, IQueryable<Guid> wellbores,
      DateTime startDate, DateTime endDate, bool withoutOperationParams = false, bool withoutDrillStrings = false,
      int[] stages = null, int lcid = 1049)
    {
      return new RunInfo[0];
    }

    /// <summary>
    /// Returns an empty sequence for any arguments, so callers that iterate mud samples get no
    /// MudInfo rows.
    /// </summary>
    internal static IEnumerable<MudInfo> EnumerateMudParameters(this DataConnection wsCtx, IQueryable<Guid> wellbores,
      DateTime startDate, DateTime endDate, int[] stages = null, int lcid = 1049)
    {
      return CodeJam.Collections.Array<MudInfo>.Empty;
    }

    /// <summary>
    /// One operation row of a report. It inherits ConvertFromRtfIfNeeded from RtfConverterBase,
    /// whose RichTextBox is created per instance on the first call to that method. Causers,
    /// contractors and contract lines come in three slots (no suffix, 1 and 2).
    /// </summary>
    internal class OperationInfo:RtfConverterBase{
      #pragma warning disable 1591
      public int? code;
      public string ContractLine;
      public string ContractLine1;
      public string ContractLine2;
      internal DateTime? cxTimeBegin;
      internal DateTime? cxTimeEnd;
      public double? finalDepth;
      public bool? IsProductiveOp;
      /// <summary>
      /// Weight of slot 0; kf1 and kf2 weigh slots 1 and 2. GetKf and GetKf1 add up the weights of
      /// the matching slots.
      /// </summary>
      public double kf;
      public double kf1;
      public double kf2;
      public int rate;
      public double? startDepth;
      public Guid UidAction;
      public Guid UidCluster;
      public Guid UidComplex;
      public Guid? UidContractLine;
      public Guid? UidContractLine1;
      public Guid? UidContractLine2;
      public Guid? UidContractor;
      public Guid? UidContractor1;
      public Guid? UidContractor2;
      public Guid? UidDetail;
      public Guid? UidDrillType;
      public Guid? UidLocality;
      public Guid? UidLostTimeCauser;
      public Guid? UidLostTimeCauser1;
      public Guid? UidLostTimeCauser2;
      public Guid? UidLostTimeReason;
      public Guid UidObjective;
      public Guid UidOperation;
      public Guid UidRationalAction;
      public Guid? UidRegion;
      public Guid? UidRun;
      public Guid? UidStage;
      public Guid UidWell;
      public Guid UidWellbore;
      public Guid? UidWellboreKind;
      public Guid? UidWellCategory;
      public Guid? UidWellKind;
      public double? ГЛУБИНА_НАЧАЛА;
      public double? ГЛУБИНА_НАЧАЛА_ВЕРТ;
      public double? ГЛУБИНА_ОКОНЧАНИЯ;
      public double? ГЛУБИНА_ОКОНЧАНИЯ_ВЕРТ;
      public string ДЕТАЛЬНОЕ_ОПИСАНИЕ;
      public string КОММЕНТАРИЙ;
      public DateTime? НАЧАЛО_РАБОТ;
      public DateTime? ОКОНЧАНИЕ_РАБОТ;
      public string ОПЕРАЦИЯ;
      public string ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ;
      public string ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced;
      public string ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced1;
      public string ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced2;

      public string ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ1;
      public string ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ2;
      public string ПРИЧИНА_НПВ;
      public string ТЕХНОЛОГИЧЕСКАЯ_ОПЕРАЦИЯ;
      public string ЦЕЛЬ_РАБОТ;
      #pragma warning restore 1591
      /// <summary>
      /// Never null despite its type. It is false whenever a lost-time reason is set, and also when
      /// IsProductiveOp is null or false.
      /// </summary>
      public bool? IsProductive 
        => UidLostTimeReason is null && IsProductiveOp == true;

      /// <summary>
      /// Actions whose interval text uses ГЛУБИНА_НАЧАЛА and ГЛУБИНА_ОКОНЧАНИЯ.
      /// </summary>
      static readonly Guid[] TopBottomActions =
      {
        Guid.Parse("{76D1FBD9-6163-4CEB-A979-2E7696E437C9}")
      };

      /// <summary>
      /// Actions whose interval text uses startDepth and finalDepth instead. This list is checked
      /// only after TopBottomActions.
      /// </summary>
      static readonly Guid[] StartFinalActions =
      {
        Guid.Parse("{19692223-820A-4EE0-A4F6-E074030F7149}"),
        Guid.Parse("{78363ED7-ADEC-4798-9A5A-5DA1C38A5AE9}"),
        Guid.Parse("{743F8444-FD77-49C8-85D7-061E3F3BDC65}"),
        Guid.Parse("{0978CA02-FE5C-4406-BE95-064088D2D17E}"),
        Guid.Parse("{5E203F00-7B6F-42D0-8A72-EED69576BBFC}")
      };

      /// <summary>
      /// Gives the positive difference of the two depths, otherwise 0 rather than null. A lifted
      /// comparison with a null operand is false, so a missing depth gives 0, as do equal depths
      /// and an end shallower than the start. Start 1200 and end 1250 give 50; start 1250 and end
      /// 1200 give 0.
      /// </summary>
      public double? ПРОХОДКА =>
        ГЛУБИНА_ОКОНЧАНИЯ > ГЛУБИНА_НАЧАЛА && ГЛУБИНА_ОКОНЧАНИЯ != null && ГЛУБИНА_НАЧАЛА != null
          ? ГЛУБИНА_ОКОНЧАНИЯ - ГЛУБИНА_НАЧАЛА
          : 0;

      /// <summary>
      /// Null when either time is missing, otherwise end minus start.
      /// </summary>
      public TimeSpan? ЗАТРАТЫ_ВРЕМЕНИ
        => ОКОНЧАНИЕ_РАБОТ != null && НАЧАЛО_РАБОТ != null ? ОКОНЧАНИЕ_РАБОТ.Value - НАЧАЛО_РАБОТ.Value : (TimeSpan?) null;

      /// <summary>
      /// Joins up to three responsible names, one for each causer slot whose Guid is set, and
      /// prefers the _reduced name when it is non-empty. Slots 1 and 2 are each prefixed with '; ',
      /// so if slot 0 is unset but slot 1 is set, the text starts with the separator. With no
      /// causers the result is an empty string.
      /// </summary>
      public string ОТВЕТСТВЕННЫЕ_ПРЕДПРИЯТИЯ =>
        (UidLostTimeCauser != null
          ? string.IsNullOrEmpty(ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced) ? ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ : ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced
          : "")
        + (UidLostTimeCauser1 != null
          ? "; " + (string.IsNullOrEmpty(ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced1)
              ? ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ1
              : ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced1)
          : "")
        + (UidLostTimeCauser2 != null
          ? "; " + (string.IsNullOrEmpty(ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced2)
              ? ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ2
              : ОТВЕТСТВЕННОЕ_ПРЕДПРИЯТИЕ_reduced2)
          : "");

      /// <summary>
      /// Appends a depth interval to ОПЕРАЦИЯ. The depth pair is chosen by the action or by one
      /// specific detail Guid, and other operations get no suffix. Numbers are formatted with the
      /// current culture.
      /// </summary>
      public string ОПЕРАЦИЯ_ИНТЕРВАЛ
      {
        get
        {
          double? startDpth = null;
          double? endDpth = null;

          // TopBottomActions or that detail Guid take precedence over StartFinalActions.
          if (TopBottomActions.Contains(UidAction) ||
              UidDetail == Guid.Parse("FA7F5DBD-35B7-4E4B-881F-6DE9F35A7734"))
          {
            startDpth = ГЛУБИНА_НАЧАЛА;
            endDpth = ГЛУБИНА_ОКОНЧАНИЯ;
          }
          else if (StartFinalActions.Contains(UidAction))
          {
            startDpth = startDepth;
            endDpth = finalDepth;
          }

          var result = ОПЕРАЦИЯ;
          // With depths 1200 and 1250 the suffix is ' 1200-1250м'. Equal depths collapse to '
          // 1200м', and a single known depth is shown on its own.
          if (startDpth != null && endDpth != null && startDpth != endDpth)
            result += $" {startDpth}-{endDpth}м";
          else if (startDpth != null)
            result += $" {startDpth}м";
          else if (endDpth != null)
            result += $" {endDpth}м";

          return result;
        }
      }

      /// <summary>
      /// Works like ОПЕРАЦИЯ_ИНТЕРВАЛ, with three differences: the unit is ' м.', there is no
      /// detail-Guid check, and the start depth defaults to ГЛУБИНА_НАЧАЛА. Because of that
      /// default, actions in neither list still get that depth appended.
      /// </summary>
      public string ПРИЧИНА_НПВ_ИНТЕРВАЛ
      {
        get
        {

          double? startDpth = ГЛУБИНА_НАЧАЛА;
          double? endDpth = null;

          if (TopBottomActions.Contains(UidAction))
          {
            startDpth = ГЛУБИНА_НАЧАЛА;
            endDpth = ГЛУБИНА_ОКОНЧАНИЯ;
          }
          else if (StartFinalActions.Contains(UidAction))
          {
            // Overwrites the default, so a null startDepth removes ГЛУБИНА_НАЧАЛА from the text.
            startDpth = startDepth;
            endDpth = finalDepth;
          }

          var result = ПРИЧИНА_НПВ;
          if (startDpth != null && endDpth != null && startDpth != endDpth)
            result += $" {startDpth}-{endDpth} м.";
          else if (startDpth != null)
            result += $" {startDpth} м.";
          else if (endDpth != null)
            result += $" {endDpth} м.";

          return result;
        }
      }

      /// <summary>
      /// Returns the same string as ОПЕРАЦИЯ_ИНТЕРВАЛ; the detailed description is not added.
      /// </summary>
      public string ОПЕРАЦИЯ_ИНТЕРВАЛ_ДЕТАЛЬНОЕ_ОПИСАНИЕ => ОПЕРАЦИЯ_ИНТЕРВАЛ;

      /// <summary>
      /// Concatenation treats a null part as empty, so the single space always remains: a comment
      /// alone yields a leading space.
      /// </summary>
      public string ДЕТАЛЬНОЕ_ОПИСАНИЕ_КОММЕНТЫ
        => ДЕТАЛЬНОЕ_ОПИСАНИЕ + " " + КОММЕНТАРИЙ;

      /// <summary>
      /// Share of the operation charged to one causer: the sum of kf, kf1 and kf2 over the slots
      /// whose UidLostTimeCauser equals the argument. If the causer is in slots 0 and 2, the result
      /// is kf + kf2; if it is in no slot, the result is 0.
      /// </summary>
      public double GetKf(Guid? uidLostTimeCauser)
      {
        // A null argument skips the slots and returns 1 for an operation with a lost-time reason
        // and 0 for any other. Because this returns early, null never matches unset slots.
        if (uidLostTimeCauser == null)
          return UidLostTimeReason != null ? 1 : 0;

        if (UidLostTimeCauser == uidLostTimeCauser)
          return UidLostTimeCauser1 == uidLostTimeCauser
            ? UidLostTimeCauser2 == uidLostTimeCauser
              ? kf + kf1 + kf2
              : kf + kf1
            : UidLostTimeCauser2 == uidLostTimeCauser
              ? kf + kf2
              : kf;

        // Slot 0 did not match. If neither slot 1 nor slot 2 matches either, 0 is returned.
        return UidLostTimeCauser1 != uidLostTimeCauser
          ? UidLostTimeCauser2 == uidLostTimeCauser ? kf2 : 0
          : UidLostTimeCauser2 == uidLostTimeCauser
            ? kf1 + kf2
            : kf1;
      }

      /// <summary>
      /// Computes the same slot-weight sum as GetKf, but matches against the three contractor slots
      /// while still using kf, kf1 and kf2.
      /// </summary>
      public double GetKf1(Guid? uidContractor)
      {
        // As in GetKf, a null contractor gives 1 for lost-time operations and 0 otherwise.
        if (uidContractor == null)
          return UidLostTimeReason != null ? 1 : 0;

        if (UidContractor == uidContractor)
          return UidContractor1 == uidContractor
            ? UidContractor2 == uidContractor
              ? kf + kf1 + kf2
              : kf + kf1
            : UidContractor2 == uidContractor
              ? kf + kf2
              : kf;

        return UidContractor1 != uidContractor
          ? UidContractor2 == uidContractor ? kf2 : 0
          : UidContractor2 == uidContractor
            ? kf1 + kf2
            : kf1;
      }
    }


    /// <summary>
    /// In-memory parameter value of a mud sample. It carries the wellbore, which mud_data lacks.
    /// </summary>
    internal class ParamItem{
      #pragma warning disable 1591
      public double? avgValue;
      public double? maxValue;
      public double? minValue;
      public double? realValue;
      public Guid uidParam;
      public Guid uidSample;
      public Guid? uidUnit;
      public Guid uidWellbore;
      #pragma warning restore 1591
    }

    /// <summary>
    /// LinqToDB mapping of table WS40.mud_data. Column attributes are not required, so every public
    /// field is mapped as a column, and dbid is the primary key.
    /// </summary>
    [Table(Schema = "WS40", Name = "mud_data", IsColumnAttributeRequired = false)]
    class mud_data{
      #pragma warning disable 1591
      [Nullable] public double? avgValue;
      [PrimaryKey(1)] public Guid dbid;
      [Nullable] public double? maxValue;
      [Nullable] public double? minValue;
      [Nullable] public double? realValue;
      [Nullable] public Guid? uidEvaluation;
      public Guid uidParam;
      public Guid uidSample;
      [Nullable] public Guid? uidUnit;
      #pragma warning restore 1591
    }

    /// <summary>
    /// One element of a drill string, linked to its run through UidRun.
    /// </summary>
    internal class DrillStringItem{
      #pragma warning disable 1591
      public Guid UidRun;
      public int НОМЕР_РЕЙСА;
      public int НОМЕР_ЭЛЕМЕНТА;
      public string ЭЛЕМЕНТ;
      public string ТИПЫ_ЭЛЕМЕНТА;
      public decimal? D_НАР;
      public decimal? D_ВНУТ;
      public decimal? ДЛИНА_М;
      public double? МАССА;
      public Guid UidEquipment;
      public Guid UidClass;
      public Guid? UidSet;
      public Guid[] UidTypes;
      public Guid? UidMaterial;
      public string ИЗГОТОВИТЕЛЬ;
      public string ВЛАДЕЛЕЦ;
      public string СЕРИЙНЫЙ_НОМЕР;
      public string ClassName;
      internal Guid uidComponent;
      public Guid uid_ЭКЗЕМПЛЯР;
      public string ThredModel;
      public double? MeterMass;
      public string MaterialName;
      public string ThreadTypeBottom;
      public string ThreadTypeTop;
      #pragma warning restore 1591
      public double? eLockDiameter;
      public double? bhm_Deflection;
      public double? КОЛ_ШАГОВ;
      public string ЗАХОДНОСТЬ;
      public double? Наработка_ч;
      public double? Наработка_м;
      public string bit_iadc;
    }


    /// <summary>
    /// A numbered nozzle with an optional diameter.
    /// </summary>
    internal class NozzleInfo{
      #pragma warning disable 1591
      public double? ДИАМЕТР;
      public int НОМЕР;
      #pragma warning restore 1591
    }

    /// <summary>
    /// One bit run of a wellbore. Its speed members read only ПРОХОДКА, ВРЕМЯ_БУРЕНИЯ and the two
    /// public dates.
    /// </summary>
    internal class RunInfo{
      #pragma warning disable 1591
      public Guid UidWell;
      public Guid UidWellbore;
      public Guid UidRun;
      public int RunNumber;
      public string ЦЕЛЬ;
      public string ПРИЧИНА_ОКОНЧАНИЯ;
      public string КОММЕНТАРИЙ;
      public string ТИП_ДОЛОТА;
      public string ИССТИННЫЙ_ТИП_ДОЛОТА;
      public decimal? ДИАМЕТР_ДОЛОТА_ММ;
      public string ИЗГОТОВИТЕЛЬ_ДОЛ;
      public string ВЛАДЕЛЕЦ_ДОЛ;
      public string СЕРИЙНЫЙ_НОМЕР;
      public Guid ЭКЗЕМПЛЯР_ДОЛОТА;
      
      public string ИЗНОС_ВНИИБТ_н;
      public string ИЗНОС_IADC_н;
      public string ИЗНОС_ВНИИБТ_к;
      public string ИЗНОС_IADC_к;
      public string ПРИЧИНА_ПОДЪЕМА;
      public double? ИНТЕРВАЛ_БУРЕНИЯ_ОТ;
      public double? ИНТЕРВАЛ_БУРЕНИЯ_ДО;
      internal double? sИНТЕРВАЛ_БУРЕНИЯ_ОТ;
      internal double? sИНТЕРВАЛ_БУРЕНИЯ_ДО;

      public double? vИНТЕРВАЛ_БУРЕНИЯ_ОТ;
      public double? vИНТЕРВАЛ_БУРЕНИЯ_ДО;

      public string WOB;
      public string BPM;
      public double? ПРОХОДКА;
      public DateTime? ДАТА_НАЧАЛА;
      public DateTime? ДАТА_ОКОНЧАНИЯ;
      internal DateTime? sДАТА_НАЧАЛА;
      internal DateTime? sДАТА_ОКОНЧАНИЯ;
      public double? ВРЕМЯ_БУРЕНИЯ;
      public double? ВРЕМЯ_ЦИРКУЛЯЦИИ;
      public double? ВРЕМЯ_ПРОРАБОТКИ;
      /// <summary>
      /// Drilled length per hour. ВРЕМЯ_БУРЕНИЯ is divided by 3600, so it is read as seconds: 90 m
      /// over 10800 s gives 90 / 3 = 30 m/h. The result is null when either input is missing or the
      /// time is zero.
      /// </summary>
      public double? МЕХ_СКОРОСТЬ_БУРЕНИЯ_МЧ =>
        ВРЕМЯ_БУРЕНИЯ != null && ПРОХОДКА != null && ВРЕМЯ_БУРЕНИЯ != 0 ? ПРОХОДКА / (ВРЕМЯ_БУРЕНИЯ / 3600) : (double?) null;

      /// <summary>
      /// Drilled length per hour over the run's span. ДАТА_ОКОНЧАНИЯ is used when it is set and the
      /// span is not zero according to FloatHelper.IsZero; otherwise endDate stands in. 120 m over
      /// 8 hours gives 15. With neither end available the result is null.
      /// </summary>
      public double? РЕЙСОВАЯ_СКОРОСТЬ_МЧ(DateTime? endDate = null)
      {
        if (ПРОХОДКА == null || ДАТА_НАЧАЛА == null)
          return null;

        if (ДАТА_ОКОНЧАНИЯ != null && !crs.Helpers.FloatHelper.IsZero((ДАТА_ОКОНЧАНИЯ.Value - ДАТА_НАЧАЛА.Value).TotalHours))
          return ПРОХОДКА / (ДАТА_ОКОНЧАНИЯ.Value - ДАТА_НАЧАЛА.Value).TotalHours;

        return endDate != null
          ? ПРОХОДКА / (endDate.Value - ДАТА_НАЧАЛА.Value).TotalHours
          : (double?) null;
      }

      /// <summary>
      /// Starts as an empty array, so reports can iterate it without a null check until a caller
      /// assigns items.
      /// </summary>
      public DrillStringItem[] DrillStrings = new DrillStringItem[0];
      #pragma warning restore 1591
    }


    /// <summary>
    /// One mud sample with its parameter values. ParamItems starts empty, just as
    /// RunInfo.DrillStrings does.
    /// </summary>
    internal class MudInfo{
      #pragma warning disable 1591
      public string Comments;
      public double? SampleDepth;
      public string SamplePlace;
      public DateTime? SampleTime;
      public Guid uidMudSample;
      public Guid UidWell;
      public Guid UidWellbore;
      public ParamItem[] ParamItems = new ParamItem[0];
      public string ТИП_РАСТВОРА;
      #pragma warning restore 1591
    }
  }
}
