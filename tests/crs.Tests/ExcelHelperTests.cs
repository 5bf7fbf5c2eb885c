/*
 * Tests the OpenXml and EPPlus implementations of the report Excel helper against small templates
 * written with EPPlus into a temporary directory. Each test opens a template, calls the helper,
 * saves, disposes, then reads the file or returned bytes with EPPlus or the OpenXml SDK. xUnit
 * creates a new instance for each test, so the constructor and Dispose give each test its own
 * directory and delete it afterwards. The tests check values, formulas, merges, shared formulas,
 * styles, column definitions, rich-text runs, the missing-template case, column letters and RTF
 * conversion.
 */
using System;
using System.IO;
using System.Linq;
using crs.reports;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OfficeOpenXml;
using Xunit;

namespace crs.Tests
{
	/// <summary>
	/// The Excel helpers as CrsExcelReportBuilderBase.BuildReport drives them: open a copy of a
	/// template, fill it, save, dispose, then read the saved workbook back.
	/// </summary>
	public class ExcelHelperTests : IDisposable
	{
		/// <summary>
		/// A fresh directory per instance keeps parallel tests from sharing template files.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "crs-xl-" + Guid.NewGuid().ToString("N"));

		public ExcelHelperTests() => Directory.CreateDirectory(_dir);

		public void Dispose() => Directory.Delete(_dir, true);

		/// <summary>A one-sheet template made with EPPlus, as a report template would be.</summary>
		private string MakeTemplate(Action<ExcelWorksheet> fill)
		{
			// A random file name lets one test make several templates, as the style test does.
			var path = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".xlsx");
			using (var p = new ExcelPackage())
			{
				var ws = p.Workbook.Worksheets.Add("Отчет");
				fill(ws);
				p.SaveAs(new FileInfo(path));
			}
			return path;
		}

		/// <summary>
		/// The caller owns and disposes the returned package.
		/// </summary>
		private static ExcelPackage Read(string path) => new ExcelPackage(new FileInfo(path));

		[Fact]
		public void OpenXmlHelper_FillsTemplateCopy_AndSavedFileHoldsTheValues()
		{
			var path = MakeTemplate(ws => { ws.Cells["A1"].Value = "Заголовок"; ws.Cells["A2"].Value = "Скважина"; });
			var helper = new CrsOpenXmlExcelHelper();

			// The helper writes into the file at path, so the test reads that same file after
			// disposing.
			Assert.True(helper.TryCreateExcelFromTemplate(path, 1049));
			var sheet = helper.GetWorksheet(1);
			helper.SetExcelValue(sheet, "B2", "Куст 7");
			// The numeric overload takes the column before the row: 3, 2 lands in C2.
			helper.SetExcelValue(sheet, 3, 2, 12.5);
			helper.SetExcelValue(sheet, "D2", (DateTime?)new DateTime(2024, 1, 31));
			// The array's first index is the row: the pair {"Факт", "=B4*2"} fills row 5, and a
			// string starting with "=" is written as the formula B4*2.
			helper.SetExcelValues(sheet, "A4:B5", new object[,] { { "План", 10d }, { "Факт", "=B4*2" } });
			helper.SetFontBold(sheet, "A4", true);
			// The OpenXml helper returns no bytes from SaveWorkbook; its result lives only in the
			// file.
			Assert.Null(helper.SaveWorkbook());
			helper.DisposeBuilder();

			using (var p = Read(path))
			{
				var ws = p.Workbook.Worksheets[1];
				Assert.Equal("Заголовок", ws.Cells["A1"].Text);
				Assert.Equal("Куст 7", ws.Cells["B2"].Value);
				Assert.Equal(12.5, Convert.ToDouble(ws.Cells["C2"].Value));
				Assert.Equal(new DateTime(2024, 1, 31).ToOADate(), Convert.ToDouble(ws.Cells["D2"].Value));
				Assert.Equal("Факт", ws.Cells["A5"].Value);
				Assert.Equal(10d, Convert.ToDouble(ws.Cells["B4"].Value));
				Assert.Equal("B4*2", ws.Cells["B5"].Formula);
				Assert.True(ws.Cells["A4"].Style.Font.Bold);
				Assert.False(ws.Cells["A5"].Style.Font.Bold);
			}
		}

		[Fact]
		public void EpPlusHelper_FillsTemplateCopy_ReturnsAndSavesTheWorkbook()
		{
			var path = MakeTemplate(ws =>
			{
				ws.Cells["A1"].Value = "Заголовок";
				ws.Cells["A2"].Value = "строка";
				ws.Cells["B2"].Formula = "C2*2";
				ws.Cells["A3"].Value = "Итого";
			});
			var helper = new CrsEpPlusExcelHelper();

			Assert.True(helper.TryCreateExcelFromTemplate(path, 1049));
			var sheet = helper.GetWorksheet(1);
			// One copy of row 2 goes in below it: "Итого" moves from row 3 to row 4, and the
			// copy's formula C2*2 becomes C3*2.
			helper.CopyExcelRows2(sheet, 2, 2, 1);
			helper.SetExcelValue(sheet, "C2", 1d);
			helper.SetExcelValue(sheet, 3, 3, 4d);
			helper.SetExcelValues(sheet, "D2:D3", new object[,] { { "=C2+1" }, { "x" } });
			helper.SetFontBold(sheet, "A4", true);
			// The EPPlus helper both saves the file and returns its bytes, which the next
			// assertion compares.
			var body = helper.SaveWorkbook();
			helper.DisposeBuilder();

			Assert.Equal(File.ReadAllBytes(path), body);
			using (var p = new ExcelPackage(new MemoryStream(body)))
			{
				var ws = p.Workbook.Worksheets[1];
				Assert.Equal("строка", ws.Cells["A3"].Value);
				Assert.Equal("C3*2", ws.Cells["B3"].Formula);
				Assert.Equal("Итого", ws.Cells["A4"].Value);
				Assert.True(ws.Cells["A4"].Style.Font.Bold);
				Assert.Equal(4d, Convert.ToDouble(ws.Cells["C3"].Value));
				// The leading "=" is trimmed because the stored formula may keep it.
				Assert.Equal("C2+1", ws.Cells["D2"].Formula.TrimStart('='));
				Assert.Equal("x", ws.Cells["D3"].Value);
			}
		}

		[Fact]
		public void OpenXmlCopyExcelRows_InsertsCopiesAndShiftsLaterRowsMergesAndSharedFormulas()
		{
			var path = MakeTemplate(ws =>
			{
				ws.Cells["A1"].Value = "Заголовок";
				ws.Cells["A2"].Value = "строка";
				ws.Cells["C2"].Value = 5;
				ws.Cells["A2:B2"].Merge = true;
				ws.Cells["A3"].Value = "Итого";
				ws.Cells["A3:B3"].Merge = true;
				ws.Cells["C3:C4"].Formula = "A3&\"!\""; // one shared formula over C3:C4
			});
			var helper = new CrsOpenXmlExcelHelper();
			Assert.True(helper.TryCreateExcelFromTemplate(path, 1049));
			// Two copies of row 2 push "Итого" from row 3 to row 5.
			helper.CopyExcelRows2(helper.GetWorksheet(1), 2, 2, 2);
			helper.SaveWorkbook();
			helper.DisposeBuilder();

			using (var p = Read(path))
			{
				var ws = p.Workbook.Worksheets[1];
				Assert.Equal("Заголовок", ws.Cells["A1"].Value);
				for (var r = 2; r <= 4; r++)
				{
					Assert.Equal("строка", ws.Cells[r, 1].Value);
					Assert.Equal(5d, Convert.ToDouble(ws.Cells[r, 3].Value));
				}
				Assert.Equal("Итого", ws.Cells["A5"].Value);
				// The row-2 merge is copied onto rows 3 and 4, and the old A3:B3 merge moves to
				// A5:B5.
				Assert.Equal(new[] { "A2:B2", "A3:B3", "A4:B4", "A5:B5" }, ws.MergedCells.OrderBy(m => m).ToArray());
			}
			using (var doc = SpreadsheetDocument.Open(path, false))
			{
				var cells = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);
				// The shared formula over C3:C4 moves down by two rows, keeps one shared index,
				// and leaves C3 without a formula because row 2 had none.
				Assert.Equal("C5:C6", cells["C5"].CellFormula.Reference.Value);
				Assert.Equal(cells["C5"].CellFormula.SharedIndex.Value, cells["C6"].CellFormula.SharedIndex.Value);
				Assert.Null(cells["C3"].CellFormula);
			}
		}

		[Fact]
		public void StyleCalls_GiveTheAskedBorderPositionsTextColourAndPattern()
		{
			var path = MakeTemplate(ws => { ws.Cells["A1:D1"].Value = 1; ws.Cells["A2"].Value = "x"; });
			var helper = new CrsOpenXmlExcelHelper();
			Assert.True(helper.TryCreateExcelFromTemplate(path, 1049));
			var sheet = helper.GetWorksheet(1);
			// The range runs from column 1 to column 2 on row 1. B1 must get the fill and a top
			// border only, leaving its left border unset.
			helper.SetCellStyle(sheet, 1, 1, 2, 1, System.Drawing.Color.Yellow.ToArgb(), borderPositions: new[] { CrsExcelHelperBase.BorderPosition.Top },
				borderLineType: CrsExcelHelperBase.LineType.Thin);
			helper.SetBordersInner(sheet, "C1:D1", CrsExcelHelperBase.BorderPosition.Bottom, CrsExcelHelperBase.LineType.Thin);
			helper.SetConditionRule(sheet, new[] { "A2" }, "A2=\"x\"", patternType: CrsExcelHelperBase.PatternTypes.DarkGray,
				textColor: System.Drawing.Color.Red.ToArgb(), backGroundColor: System.Drawing.Color.Blue.ToArgb());
			helper.SaveWorkbook();
			helper.DisposeBuilder();

			var epPath = MakeTemplate(ws => ws.Cells["A1"].Value = 1);
			var epHelper = new CrsEpPlusExcelHelper();
			Assert.True(epHelper.TryCreateExcelFromTemplate(epPath, 1049));
			epHelper.SetBordersInner(epHelper.GetWorksheet(1), "A1", CrsExcelHelperBase.BorderPosition.DiagonalUp, CrsExcelHelperBase.LineType.Thin);
			epHelper.SaveWorkbook();
			epHelper.DisposeBuilder();

			using (var p = Read(path))
			{
				var ws = p.Workbook.Worksheets[1];
				Assert.Equal("FFFFFF00", ws.Cells["B1"].Style.Fill.BackgroundColor.Rgb);
				Assert.Equal(OfficeOpenXml.Style.ExcelBorderStyle.Thin, ws.Cells["B1"].Style.Border.Top.Style);
				Assert.Equal(OfficeOpenXml.Style.ExcelBorderStyle.None, ws.Cells["B1"].Style.Border.Left.Style);
				Assert.Equal(OfficeOpenXml.Style.ExcelBorderStyle.Thin, ws.Cells["D1"].Style.Border.Bottom.Style);
				Assert.Equal(OfficeOpenXml.Style.ExcelBorderStyle.None, ws.Cells["D1"].Style.Border.Top.Style);
			}
			using (var doc = SpreadsheetDocument.Open(path, false))
			{
				// The conditional format's colours live in a differential format that FormatId
				// indexes, so they are read with the OpenXml SDK.
				var rule = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<ConditionalFormattingRule>().Single();
				var dxf = (DifferentialFormat)doc.WorkbookPart.WorkbookStylesPart.Stylesheet.DifferentialFormats.ElementAt((int)rule.FormatId.Value);
				Assert.Equal("FFFF0000", dxf.Font.Color.Rgb.Value);
				Assert.Equal(PatternValues.DarkGray, dxf.Fill.PatternFill.PatternType.Value);
			}
			using (var p = Read(epPath))
				Assert.True(p.Workbook.Worksheets[1].Cells["A1"].Style.Border.DiagonalUp);
		}

		[Fact]
		public void OpenXmlCopyExcelColumns_WithoutColumnDefinitions_ClipsTheCopiesLeftOfAMergeRunningPastTheBlock()
		{
			var path = MakeTemplate(ws =>
			{
				ws.Cells["C1"].Value = "Период";
				ws.Cells["C1:F1"].Merge = true;
			});
			var helper = new CrsOpenXmlExcelHelper();
			Assert.True(helper.TryCreateExcelFromTemplate(path, 1049));
			// Block B to D, three columns wide, is copied twice, pushing later columns right by
			// six, so F becomes L. The merge C1:F1 is clipped to the block in the original and
			// first copy (C1:D1, F1:G1), while the last copy runs to the shifted end (I1:L1).
			helper.CopyExcelColumns(helper.GetWorksheet(1), "B", "D", 2);
			helper.SaveWorkbook();
			helper.DisposeBuilder();

			using (var doc = SpreadsheetDocument.Open(path, false))
			{
				var ws = doc.WorkbookPart.WorksheetParts.Single().Worksheet;
				// The template has no column definitions, and copying must not add them.
				Assert.Null(ws.GetFirstChild<Columns>());
				Assert.Equal(new[] { "C1:D1", "F1:G1", "I1:L1" }, ws.Descendants<MergeCell>().Select(m => m.Reference.Value).OrderBy(m => m));
			}
		}

		[Fact]
		public void ColumnAndRichTextCalls_ShowAHiddenColumnSplitARangeAtItsStartAndKeepAskedBoldAndUnderline()
		{
			var path = MakeTemplate(ws =>
			{
				ws.Cells["A1"].Value = "Скважина 101";
				ws.Cells["A1"].Style.Font.Family = 2;
				ws.Column(2).Width = 15;
				// The template defines one column entry from B to F with width 15; hiding B must
				// leave exactly one entry starting at column 2, and no entry whose Min is above
				// its Max.
				ws.Column(2).ColumnMax = 6;
				ws.Column(8).Hidden = true;
			});
			var helper = new CrsOpenXmlExcelHelper();
			Assert.True(helper.TryCreateExcelFromTemplate(path, 1049));
			var sheet = helper.GetWorksheet(1);
			helper.HideExcelColumns(sheet, new[] { "B" }, true);
			helper.HideExcelColumns(sheet, new[] { "H" }, false);
			// Bolding the same characters twice must still leave a single bold run for the first
			// eight characters, "Скважина".
			helper.SetCharactersBold(sheet, "A1", 0, 8);
			helper.SetCharactersBold(sheet, "A1", 0, 8);
			helper.SetCharactersUnderline(sheet, 1, 1, 0, 8);
			helper.SaveWorkbook();
			helper.DisposeBuilder();

			using (var doc = SpreadsheetDocument.Open(path, false))
			{
				var cols = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Column>().ToArray();
				Assert.All(cols, c => Assert.True(c.Min.Value <= c.Max.Value));
				Assert.True(cols.Single(c => c.Min == 2).Hidden.Value);
				Assert.False(cols.Single(c => c.Min == 8).Hidden.Value);
				var span = doc.WorkbookPart.SharedStringTablePart.SharedStringTable.Descendants<Run>().Single(r => r.Text.Text == "Скважина");
				Assert.NotNull(span.RunProperties.GetFirstChild<Bold>());
				Assert.NotNull(span.RunProperties.GetFirstChild<Underline>());
			}
		}

		[Fact]
		public void TryCreateExcelFromTemplate_MissingFile_ReturnsFalse()
		{
			var missing = Path.Combine(_dir, "нет.xlsx");
			// Both helpers return false for a missing template instead of throwing.
			Assert.False(new CrsOpenXmlExcelHelper().TryCreateExcelFromTemplate(missing, 1049));
			Assert.False(new CrsEpPlusExcelHelper().TryCreateExcelFromTemplate(missing, 1049));
		}

		[Fact]
		public void GetColumnByNumber_CarriesPastZ()
		{
			// Letters form a base-26 numbering with no zero digit: 26 is Z, 27 carries to AA, 702
			// = 26 × 27 is ZZ and 703 is AAA; 0 gives an empty string.
			Assert.Equal(new[] { "", "A", "Z", "AA", "AZ", "BA", "ZZ", "AAA" },
				new[] { 0, 1, 26, 27, 52, 53, 702, 703 }.Select(Help.GetColumnByNumber).ToArray());
		}

		[Fact]
		public void RtfConverter_TurnsRtfIntoText_AndPassesPlainTextThrough()
		{
			var converter = new RtfConverterBase();
			var rtf = @"{\rtf1\ansi\ansicpg1251\deff0{\fonttbl{\f0\fnil\fcharset204 Arial;}}\f0 \'cf\'eb\'e0\'ed \b 1\b0\par}";
			// TrimEnd removes whatever the closing paragraph mark leaves at the end of the text;
			// plain text passes through unchanged and null stays null.
			Assert.Equal("План 1", converter.ConvertFromRtfIfNeeded(rtf).TrimEnd());
			Assert.Equal("обычный текст", converter.ConvertFromRtfIfNeeded("обычный текст"));
			Assert.Null(converter.ConvertFromRtfIfNeeded(null));
		}
	}
}
