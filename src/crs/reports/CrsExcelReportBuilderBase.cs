/*
 * Builds Excel reports by copying a template workbook to a temporary file, opening it through an
 * interchangeable helper, and letting a derived class fill it from a database context. It returns
 * the saved bytes together with the template's file extension. The helper is created lazily
 * through a replaceable factory. That factory defaults to the OpenXml helper, and the constructor
 * switches it to the EPPlus helper when the UseEPPlus app setting is true. The protected wrappers
 * all forward to the same cached Builder, so they act on the workbook that BuildReport has loaded.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using CodeJam;
using LinqToDB.Data;
using crs.Helpers;
using crs.model.Reports;
using NLog;

namespace crs.reports
{
  internal abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
  {
    #region Private Data
    /// <summary>
    /// Created on the first Builder read and reused afterwards, so BuildReport and every wrapper
    /// work on one workbook.
    /// </summary>
    private CrsExcelHelperBase _builder;
    private Func<CrsExcelHelperBase> _builderCtor = () => new CrsOpenXmlExcelHelper();
    private bool? _useEpPlus;

    #endregion Private Data

    #region Public properties

    /// <summary>
    /// Replacing the factory only affects a helper not yet created; once Builder has been read, the
    /// cached instance stays. Null is rejected so Builder can always invoke it.
    /// </summary>
    public Func<CrsExcelHelperBase> BuilderCtor
    {
      get { return _builderCtor; }
      set
      {
        if (value == null)
          throw new ArgumentNullException();
        _builderCtor = value;
      }
    }
    public bool? UseEpPlus
    {
      get
      {
        // The setting is read once and cached. A missing, blank or unparsable value ends as false,
        // because TryParse leaves its out value false on failure: "True" gives true, "yes" gives
        // false. Assigning null makes the next read consult the setting again.
        if (_useEpPlus == null)
        {
          var useEpPlus = ConfigurationManager.AppSettings["UseEPPlus"];
          var useEppResult = false;
          if (string.IsNullOrWhiteSpace(useEpPlus) || !bool.TryParse(useEpPlus, out useEppResult))
          {
            _useEpPlus = false;
          }
          _useEpPlus = useEppResult;
        }
        return _useEpPlus;
      }
      set { _useEpPlus = value; }
    }
    public CrsExcelHelperBase Builder
    {
      get
      {
        if (_builder == null)
        {
          _builder = BuilderCtor();
        }
        return _builder;
      }
    }
    public string ReportId { get; }
    public string ReportName => GetReportTemplate();
    public string TemplateFile { get; set; }
    public int Lcid { get; set; }

    protected readonly Dictionary<int, string> Lcid2Name = new Dictionary<int, string>();


    #endregion Public properties

    //---------------------------------------------------------------------------

    #region Ctor

    protected CrsExcelReportBuilderBase()
    {
      // The hash of the report name is used only when the class carries no ReportGuidAttribute;
      // inherited attributes count too.
      var defaultReportId = ReportName.GetHashCode().ToString();
      var attrReportId = GetType().GetCustomAttributes(typeof(ReportGuidAttribute), true).Cast<ReportGuidAttribute>().FirstOrDefault();
      ReportId = attrReportId != null ? attrReportId.ReportId.ToString() : defaultReportId;

      var tplFolder = ReportBuilderBase.TemplateFolder;
      // Searches the template folder and all its subfolders, using the report name as the file
      // pattern, and keeps the first match. If nothing matches, TemplateFile stays null, the copy
      // in BuildReport fails, and the result is an empty ReportInfo.
      TemplateFile = Directory.EnumerateFiles(tplFolder, ReportName, SearchOption.AllDirectories).FirstOrDefault(f => f.Contains(ReportName));
      // Only an explicit true switches to EPPlus. Nothing has read Builder yet, so the first
      // helper created already uses this factory.
      if (UseEpPlus == true)
      {
        BuilderCtor = () => new CrsEpPlusExcelHelper();
      }
    }

    #endregion Ctor

    //---------------------------------------------------------------------------
    #region Overriden

    protected abstract void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages);

    /// <summary>
    /// Never throws to the caller: any failure is logged and answered with an empty ReportInfo.
    /// Order: log args, overwrite the temp file with the template, load it with the args' LCID,
    /// fill, save, dispose the helper.
    /// </summary>
    public sealed override ReportInfo BuildReport(ReportBuilderArg args)
    {
      try
      {
        try
        {

          using (var tmpDir = TempData.CreateFile())
          {
            CrsHelper.WriteEntry(Log, JsonHelper.FormatJson(args));
            File.Copy(TemplateFile, tmpDir.Path, true);
            byte[] body = null;
            if (!Builder.TryCreateExcelFromTemplate(tmpDir.Path, args.Lcid))
              throw new Exception("Не удалось создать объект Open XML.");
            try
            {
              using (var ctx = CrsDataHelper.CreateWellsiteContext())
              {
                // A failure in the derived filling is logged and swallowed here, so the workbook
                // is still saved with whatever was written before the error.
                try
                {
                  LogMessage("DoBuildReport " + GetDebugReportBuilderName());
                  DoBuildReport(ctx, Builder.Workbook, args.DtMinInclusive, args.DtMaxExclusive, args.Objects.AsQueryable(), args.ObjectType, args);
                  LogMessage(GetDebugReportBuilderName() + " построен");
                  CrsHelper.FlushLog();

                }
                catch (Exception ex)
                {
                  LogMessage($"Ошибка {GetDebugReportBuilderName()}:\n{ex.ToDiagnosticString()}");
                  CrsHelper.WriteEntry(Logger, $"DoBuildReport {tmpDir.Path}");
                  CrsHelper.WriteException(Log, ex, ex.ToDiagnosticString());
                }

              }
              CrsHelper.WriteEntry(Logger, $"Before body = Builder.SaveWorkbook() {tmpDir.Path}");
              // If this returns null, the body is read back from the temp file below instead.
              body = Builder.SaveWorkbook(args.XlFileFormat);
              CrsHelper.WriteEntry(Logger, "After body = Builder.SaveWorkbook()");

            }
            catch (Exception e)
            {
              LogMessage(GetDebugReportBuilderName() + " ОШИБКА:\n" + e);
              CrsHelper.FlushLog();
              TraceError(e);
              CrsHelper.WriteEntry(Logger, $"Builder.SaveWorkbook {tmpDir.Path}");
              CrsHelper.WriteException(Log, e, e.ToDiagnosticString());
              // Rethrown to the enclosing catch, which logs again and falls through to the empty
              // ReportInfo at the end.
              throw;

            }
            finally
            {
              // Runs even when saving fails, so the temporary file is always released.
              Builder.DisposeBuilder();
            }
            // Format comes from the template's extension, e.g. ".xlsx", whatever XlFileFormat was
            // passed to the save.
            return new ReportInfo
            {
              Format = Path.GetExtension(TemplateFile),
              Body = body ?? File.ReadAllBytes(tmpDir.Path),
            };
          }
        }
        catch (Exception e)
        {
          CrsHelper.WriteException(Log, e);
        }
      }
      catch (Exception e)
      {
        // Reached only when the inner catch handler itself throws, since that handler takes
        // everything raised inside its try.
        CrsHelper.WriteEntry(Logger, "Ошибка создания tmpDir");
        CrsHelper.WriteException(Log, e, e.ToDiagnosticString());
      }
      return new ReportInfo();
    }
    #endregion Overriden

    private void LogMessage(string message)
    {
      Console.WriteLine(message);
      CrsHelper.WriteEntry(Log, message);
    }
    private string GetDebugReportBuilderName() => GetType().Name;

    /// <summary>
    /// Forwards to the cached helper, creating it if needed; how the index is counted depends on
    /// the helper.
    /// </summary>
    protected object GetWorksheet(int index)
    {
      return Builder.GetWorksheet(index);
    }

    protected string GetWorksheetName(dynamic worksheet)
    {
      return Builder.GetWorksheetName(worksheet);
    }

    /// <summary>
    /// Every optional setting is passed through unchanged, leaving nulls for the helper to
    /// interpret. Because worksheet is dynamic, the call on Builder is bound at run time.
    /// </summary>
    protected void ExcelDrawShape(dynamic worksheet, int row, int colBegin, int colEnd, int? colBeginOffset = null,
        int? colEndOffset = null, int? rowBeginOffset = null, int? rowEndOffset = null, int? borderColor = null,
        int? backColor = null, int? patternFill = null, int? patternColor = null, int? borderThickness = null, int? fontSize = null,
        int? fontColor = null, string fontName = null, string str = null)
    {
      Builder.ExcelDrawShape(worksheet, row, colBegin, colEnd, colBeginOffset,
    colEndOffset, rowBeginOffset, rowEndOffset, borderColor,
    backColor, patternFill, patternColor, borderThickness, fontSize,
    fontColor, fontName, str);
    }

    /// <summary>
    /// Addresses one cell; the overloads below take an address-string range or a rectangle given by
    /// corner rows and columns.
    /// </summary>
    protected void SetBackgroundPatternFill(dynamic worksheet, int row, int col, CrsExcelHelperBase.PatternTypes patternType,
        int? patternColor = null)
    {
      Builder.SetBackgroundPatternFill(worksheet, row, col, patternType,
    patternColor);
    }
    protected void SetBackgroundPatternFill(dynamic worksheet, string range, CrsExcelHelperBase.PatternTypes patternType,
        int? patternColor = null)
    {
      Builder.SetBackgroundPatternFill(worksheet, range, patternType,
    patternColor);
    }
    protected void SetBackgroundPatternFill(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, CrsExcelHelperBase.PatternTypes patternType,
        int? patternColor = null)
    {
      Builder.SetBackgroundPatternFill(worksheet, rowFrom, colFrom, rowTo, colTo, patternType,
    patternColor);
    }
  }
}
