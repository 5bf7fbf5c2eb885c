/*
 * Draws a rectangle on an Excel worksheet through the Open XML SDK and marks columns for best-fit
 * width. ExcelDrawShape looks up the worksheet part from the passed object's Id and stores it in
 * the shared _sheet field. It makes sure the sheet has a drawings part, builds a two-cell anchor
 * holding a shape with optional fill, border and text, and appends that anchor to the drawing.
 * SetColumnAutoFit ignores its worksheet argument and works on whatever sheet _sheet last held, so
 * it depends on an earlier call such as ExcelDrawShape having set it.
 */
using System;
using System.Drawing;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using LinqToDB.Common;

using Color = System.Drawing.Color;
using Worksheet = DocumentFormat.OpenXml.Spreadsheet.Worksheet;
using Drawing = DocumentFormat.OpenXml.Spreadsheet.Drawing;
using Shape = DocumentFormat.OpenXml.Drawing.Spreadsheet.Shape;
using ShapeProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties;
using NonVisualShapeProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualShapeProperties;
using NonVisualShapeDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualShapeDrawingProperties;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties;
using TextBody = DocumentFormat.OpenXml.Drawing.Spreadsheet.TextBody;
using PatternFill = DocumentFormat.OpenXml.Drawing.PatternFill;
using ForegroundColor = DocumentFormat.OpenXml.Drawing.ForegroundColor;
using BackgroundColor = DocumentFormat.OpenXml.Drawing.BackgroundColor;
using Outline = DocumentFormat.OpenXml.Drawing.Outline;
using Run = DocumentFormat.OpenXml.Drawing.Run;
using RunProperties = DocumentFormat.OpenXml.Drawing.RunProperties;
using Text = DocumentFormat.OpenXml.Drawing.Text;
using Column = DocumentFormat.OpenXml.Spreadsheet.Column;

namespace crs.reports
{
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        public override void ExcelDrawShape(object worksheet, int row, int colBegin, int colEnd,
            int? colBeginOffset = null, int? colEndOffset = null, int? rowBeginOffset = null, int? rowEndOffset = null,
            int? borderColor = null, int? backColor = null, int? patternFill = null, int? patternColor = null,
            int? borderThickness = null, int? fontSize = null, int? fontColor = null, string fontName = null,
            string str = null)
        {
            // The worksheet object is read dynamically. Its Id is taken as a relationship id
            // within the workbook part. Assigning _sheet here also changes the sheet that
            // SetColumnAutoFit acts on.
            _sheet = (WorksheetPart)_excel.WorkbookPart.GetPartById(((dynamic)worksheet).Id);

            var drawingsPart = _sheet.DrawingsPart;
            // Only the first shape on a sheet creates the drawings part, an empty
            // WorksheetDrawing, and a Drawing element in the worksheet that points to that part's
            // relationship id. Later calls reuse the existing part.
            if (drawingsPart == null)
            {
                drawingsPart = _sheet.AddNewPart<DrawingsPart>();
                drawingsPart.WorksheetDrawing = new DocumentFormat.OpenXml.Drawing.Spreadsheet.WorksheetDrawing();
                _sheet.Worksheet.Append(new Drawing
                {
                    Id = _sheet.GetIdOfPart(drawingsPart),
                });
            }

            // Callers pass 1-based row and column numbers, but anchor markers use 0-based ids. For
            // example, row 3 and colBegin 2 become RowId 2 and ColumnId 1.
            row     = row - 1;
            colBegin = colBegin - 1;
            colEnd  = colEnd - 1;

            // Missing offsets default to 0. All four offsets are then converted from pixels to EMU
            // through PixelsToEmu before they are written into the markers.
            rowBeginOffset = rowBeginOffset ?? 0;
            rowEndOffset   = rowEndOffset ?? 0;
            colBeginOffset = colBeginOffset ?? 0;
            colEndOffset   = colEndOffset ?? 0;

            var anchor = new TwoCellAnchor();
            rowBeginOffset = PixelsToEmu(rowBeginOffset.Value);
            rowEndOffset   = PixelsToEmu(rowEndOffset.Value);
            colBeginOffset = PixelsToEmu(colBeginOffset.Value);
            colEndOffset   = PixelsToEmu(colEndOffset.Value);

            anchor.FromMarker = new DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker(new OpenXmlElement[]
            {
                new ColumnId(colBegin.ToString()),
                new ColumnOffset(colBeginOffset.ToString()),
                new RowId(row.ToString()),
                new RowOffset(rowBeginOffset.ToString())
            });

            // The end marker uses the next 0-based row, so the shape covers exactly one row: row 3
            // spans RowId 2 to RowId 3, plus rowEndOffset. colEnd is not incremented. With
            // colBegin 2 and colEnd 5, the shape runs from the left edge of column B to the left
            // edge of column E, plus colEndOffset.
            row = row + 1;

            anchor.ToMarker = new DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker(new OpenXmlElement[]
            {
                new ColumnId(colEnd.ToString()),
                new ColumnOffset(colEndOffset.ToString()),
                new RowId(row.ToString()),
                new RowOffset(rowEndOffset.ToString())
            });

            var shape = new Shape();
            anchor.Append(shape);
            // The anchor's children follow the schema order: the shape first, then the ClientData
            // element.
            anchor.Append(new ClientData());

            shape.ShapeProperties = new ShapeProperties();
            shape.ShapeProperties.Append(new PresetGeometry
            {
                Preset          = ShapeTypeValues.Rectangle,
                AdjustValueList = new AdjustValueList(),
            });

            shape.NonVisualShapeProperties                              = new NonVisualShapeProperties();
            shape.NonVisualShapeProperties.NonVisualShapeDrawingProperties = new NonVisualShapeDrawingProperties();
            shape.NonVisualShapeProperties.NonVisualDrawingProperties = new NonVisualDrawingProperties
            {
                Id   = 2,
                Name = "Прямоугольник",
            };

            // A solid fill is used only when there is no pattern. When a pattern is given,
            // backColor becomes the pattern's background colour instead.
            if (backColor.HasValue && !patternFill.HasValue)
            {
                var fill = new SolidFill
                {
                    RgbColorModelHex = new RgbColorModelHex
                    {
                        Val = GetColorHex(backColor ?? Color.White.ToArgb()),
                    },
                };
                shape.ShapeProperties.Append(fill);
            }

            // patternFill is a 1-based index into PlanPatterns, so 1 selects PlanPatterns[0].
            // Zero, negative or too-large values add no pattern. Because the solid fill above was
            // also skipped, the shape then gets no explicit fill.
            if (patternFill.HasValue && patternFill - 1 < PlanPatterns.Length && patternFill > 0)
            {
                var fill = new PatternFill
                {
                    Preset = PlanPatterns[patternFill.Value - 1],
                };
                // Foreground and background colours are written only when patternColor is present.
                // In that case the background falls back to white if backColor is null.
                if (patternColor.HasValue)
                {
                    fill.ForegroundColor = new ForegroundColor
                    {
                        RgbColorModelHex = new RgbColorModelHex
                        {
                            Val = GetColorHex(patternColor ?? Color.Black.ToArgb()),
                        },
                    };
                    fill.BackgroundColor = new BackgroundColor
                    {
                        RgbColorModelHex = new RgbColorModelHex
                        {
                            Val = GetColorHex(backColor ?? Color.White.ToArgb()),
                        },
                    };
                }

                shape.ShapeProperties.Append(fill);
            }

            // Outline width is in EMU, and 12700 EMU equal one point. A borderThickness of 2 gives
            // 25400, which is 2pt. Without a thickness the width is 1pt, and without a colour the
            // border is black.
            if (borderColor.HasValue || borderThickness.HasValue)
            {
                var line = new Outline
                {
                    Width = 12700 * (borderThickness ?? 1),
                };

                var lineFill = new SolidFill
                {
                    RgbColorModelHex = new RgbColorModelHex
                    {
                        Val = GetColorHex(borderColor ?? Color.Black.ToArgb()),
                    },
                };

                line.Append(lineFill);
                shape.ShapeProperties.Append(line);
            }

            // Text is added only for a non-empty string. It is anchored to the vertical centre,
            // aligned left, and clipped in both directions instead of overflowing the rectangle.
            if (!string.IsNullOrEmpty(str))
            {
                var text = new TextBody
                {
                    ListStyle      = new ListStyle(),
                    BodyProperties = new BodyProperties
                    {
                        Anchor           = TextAnchoringTypeValues.Center,
                        HorizontalOverflow = TextHorizontalOverflowValues.Clip,
                        VerticalOverflow   = TextVerticalOverflowValues.Clip,
                    },
                };

                var paragraph = new Paragraph();
                text.Append(paragraph);
                paragraph.ParagraphProperties = new ParagraphProperties();
                paragraph.ParagraphProperties.Alignment = TextAlignmentTypeValues.Left;

                var run = new Run();
                run.RunProperties = new RunProperties();
                run.Text          = new Text(str);
                paragraph.Append(run);

                // A font colour is set only when one is supplied. Otherwise the run keeps empty
                // properties and the default colour.
                if (fontColor.HasValue)
                {
                    var font = new SolidFill
                    {
                        RgbColorModelHex = new RgbColorModelHex
                        {
                           Val = GetColorHex(fontColor.Value),
                        },
                    };
                    run.RunProperties.AppendChild(font);
                }

                shape.Append(text);
            }

            // The anchor is attached to the drawing only after the shape is fully built.
            var worksheetDrawing = drawingsPart.WorksheetDrawing;
            worksheetDrawing.Append(anchor);
        }

        public override void SetColumnAutoFit(object worksheet, int colFrom, int colTo)
        {
            // A Column element is flagged only when its whole Min..Max range lies inside
            // colFrom..colTo. For example, Min 3 and Max 5 with colFrom 2 and colTo 4 is skipped.
            // Columns that have no Column element are not touched.
            _sheet.Worksheet
                .Descendants<Column>()
                .Where(c => c.Min >= colFrom && c.Max <= colTo)
                .ForEach(c => c.BestFit = true);
        }
    }
}
