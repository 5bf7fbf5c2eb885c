/*
 * Provides the slide-editing helpers of a report builder whose template is a .pptx presentation,
 * working directly on its Open XML parts. GetSlideByNumber selects a slide into curSlideId and
 * curSlidePart, and ChangeTextInTexbox, CopySlide and GetTableByName then read that shared
 * selection, so each of them selects first and acts second. CopySlide and CreateSlide add a new
 * slide part, register it in the slide id list with the next free id and save the presentation
 * part. GetDrawRun and GetColorHex turn a RunElement with an optional color into a formatted
 * drawing run. The dictionaries map enum members to fixed Russian phrases.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using crs.model.Reports;
using crs.Helpers;
using System.Drawing;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Presentation;
using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;

#endregion

namespace crs.reports.FactReports
{
    [ReportGuidAttribute("{53D31F93-B26D-48E1-AE52-7CA179D67E48}")]
    sealed partial class КПЭ_По_Бурению_И_ЗБС : CrsExcelReportBuilderBase
    {
        #region NPV
        /// <summary>
        /// Holds NpvInfo values keyed by Guid.
        /// </summary>
        Dictionary<Guid, NpvInfo> NpvDictionary = new Dictionary<Guid, NpvInfo>();
        /// <summary>
        /// Maps each of the seven NpvEnum members to a fixed Russian noun phrase.
        /// </summary>
        Dictionary<NpvEnum, string> NpvRefs = new Dictionary<NpvEnum, string>
        {
            {NpvEnum.Avar, "аварийностью"},
            {NpvEnum.Brak, "браками"},
            {NpvEnum.Geol, "геол. осложнениями"},
            {NpvEnum.Osloz, "осложнениями"},
            {NpvEnum.Meteo, "простоями по метео"},
            {NpvEnum.Prostoi, "простоями"},
            {NpvEnum.Remont, "ремонтами"},
        };
        /// <summary>
        /// Maps each of the three CommentsEnum members to a fixed Russian phrase.
        /// </summary>
        Dictionary<CommentsEnum, string> CommentsRefs = new Dictionary<CommentsEnum, string>
        {
            {CommentsEnum.DeviationDrill, "бурением"},
            {CommentsEnum.DeviationNoMetrage, "безметражными р-ми"},
            {CommentsEnum.DeviationNPV, "НПВ"},
        };
        #endregion
        PresentationDocument pptxPresentation;
        /// <summary>
        /// Reads through pptxPresentation, so that field must be set before any slide method runs,
        /// or every access here fails on null.
        /// </summary>
        PresentationPart pPart { get { return pptxPresentation.PresentationPart; } }

        /// <summary>
        /// Set only by GetSlideByNumber. An invalid slide number leaves the previous selection in
        /// place.
        /// </summary>
        DocumentFormat.OpenXml.Packaging.SlidePart curSlidePart;
        A.SlideId curSlideId;

        public КПЭ_По_Бурению_И_ЗБС()
            : base()
        {
            // Gives the base class a factory that creates a CrsOpenXmlPptxHelper.
            BuilderCtor = () => new CrsOpenXmlPptxHelper();
        }

        public override string GetReportTemplate()
        {
            return "КПЭ по бурению.pptx";
        }

        /// <summary>
        /// Replaces the text of the first paragraph in the shape named shapeName with one run per
        /// entry of newText, separated by line breaks. For example, ["a","b"] yields run "a",
        /// break, run "b". Formatting is taken from the first existing run. Shapes are searched
        /// among all descendants of the shape tree, and other paragraphs are left untouched.
        /// </summary>
        void ChangeTextInTexbox(int slideNum, string shapeName, string[] newText)
        {
            // If slideNum is out of range, only a log entry is written, so the null check below
            // catches only the case where no slide was ever selected.
            GetSlideByNumber(slideNum);

            if (curSlidePart != null)
            {
                var choosedShape = curSlidePart.Slide.CommonSlideData.ShapeTree.Descendants<A.Shape>()
                    .FirstOrDefault(f => (string)f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == shapeName);
                if (choosedShape != null)
                {
                    var textBody = choosedShape.Elements<A.TextBody>().FirstOrDefault();
                    if (textBody != null)
                    {
                        // Only the first paragraph is rewritten. With an empty newText it is left
                        // with no runs at all.
                        var paragraph = textBody.Elements<DocumentFormat.OpenXml.Drawing.Paragraph>().FirstOrDefault();
                        if (paragraph != null)
                        {
                            // Non-run, non-break children are cloned before the paragraph is
                            // cleared. The paragraph properties go back first; the others, such as
                            // end-of-paragraph properties, after the new runs, so they stay last.
                            var paragraphsChilds = paragraph.ChildElements.Select(s => s.CloneNode(true)).Where(f => !(f is DocumentFormat.OpenXml.Drawing.Run) && !(f is DocumentFormat.OpenXml.Drawing.Break)).ToList();

                            // Runs are taken from direct children only, while breaks are gathered
                            // from all descendants.
                            var runs = paragraph.Elements<DocumentFormat.OpenXml.Drawing.Run>().Select(f => f.CloneNode(true)).ToList();
                            var breaks = paragraph.Descendants<DocumentFormat.OpenXml.Drawing.Break>().Select(f => f.CloneNode(true)).ToList();
                            paragraph.RemoveAllChildren();
                            DocumentFormat.OpenXml.Drawing.Run parapgraphRun = null;
                            // Chooses the template run. It is the first old run if one exists;
                            // otherwise a new empty-text run carrying the first break's run
                            // properties; otherwise a bare run.
                            if (runs.Any())
                                parapgraphRun = (DocumentFormat.OpenXml.Drawing.Run)runs.First();
                            else if (breaks.Any())
                            {
                                var breakRun = (DocumentFormat.OpenXml.Drawing.Break)breaks.First();
                                parapgraphRun = new DocumentFormat.OpenXml.Drawing.Run();
                                parapgraphRun.Text = new DocumentFormat.OpenXml.Drawing.Text();
                                if (breakRun.RunProperties != null)
                                {
                                    parapgraphRun.RunProperties = (DocumentFormat.OpenXml.Drawing.RunProperties)breakRun.RunProperties.CloneNode(true);
                                }
                            }
                            if (parapgraphRun == null) parapgraphRun = new DocumentFormat.OpenXml.Drawing.Run();
                            paragraph.Append(paragraphsChilds.Where(f => f is DocumentFormat.OpenXml.Drawing.ParagraphProperties));
                            // Counts down the remaining lines, so a break is added between lines
                            // but not after the last one.
                            int innerRowCounter = newText.Length;
                            foreach (var text in newText)
                            {
                                var run = (DocumentFormat.OpenXml.Drawing.Run)parapgraphRun.CloneNode(true);
                                run.Text = new DocumentFormat.OpenXml.Drawing.Text(text);
                                paragraph.AppendChild(run);
                                innerRowCounter--;
                                if (innerRowCounter != 0)
                                    paragraph.AppendChild(new DocumentFormat.OpenXml.Drawing.Break());
                            }
                            paragraph.Append(paragraphsChilds.Where(f => !(f is DocumentFormat.OpenXml.Drawing.ParagraphProperties)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a 1-based slide number into the matching SlideId and its SlidePart. Numbers
        /// below 1 or above the slide count are logged and ignored.
        /// </summary>
        void GetSlideByNumber(int number)
        {
            if ((number > 0) && (pPart.Presentation.SlideIdList.Count() >= number))
            {
                // The order of SlideIdList is the presentation order, so number 3 selects the
                // third entry.
                curSlideId = (A.SlideId)pPart.Presentation.SlideIdList.ElementAt(number - 1);
                curSlidePart = (DocumentFormat.OpenXml.Packaging.SlidePart)pPart.GetPartById(curSlideId.RelationshipId);
            }
            else
                CrsHelper.WriteEntry(Log, "КПЭ_По_Бурению_И_ЗБС ОШИБКА: Необходимо задать номер слайда, нумерация от 1.");
        }
        /// <summary>
        /// Appends a copy of slide slideNum at the end of the presentation. Both slideNum and count
        /// must be positive, or only a log entry is written.
        /// </summary>
        void CopySlide(int slideNum, int count = 1)
        {
            if ((slideNum > 0) && (count > 0))
            {
                GetSlideByNumber(slideNum);
                if (curSlidePart != null)
                {
                    // The deep-cloned slide XML keeps the relationship ids of the source, so the
                    // related parts below are attached under the same ids.
                    var slide = curSlidePart.Slide.CloneNode(true) as DocumentFormat.OpenXml.Presentation.Slide;
                    var slidepart = pPart.AddNewPart<DocumentFormat.OpenXml.Packaging.SlidePart>();
                    slide.Save(slidepart);
                    // Only slide layout and chart parts are handled here.
                    foreach (var xx in curSlidePart.Parts)
                    {
                        var xxx = curSlidePart.GetPartById(xx.RelationshipId);
                        if (xxx is DocumentFormat.OpenXml.Packaging.SlideLayoutPart)
                        {
                            // Links the existing layout part rather than copying it, then renames
                            // the new relationship to the source's id.
                            slidepart.ChangeIdOfPart(slidepart.AddPart(xxx), xx.RelationshipId);
                        }
                        if (xxx is DocumentFormat.OpenXml.Packaging.ChartPart)
                        {
                            // Creates a separate chart part under the source's relationship id, so
                            // the cloned graphic frame points to the copy and not to the original
                            // chart.
                            var chartPart = slidepart.AddNewPart<ChartPart>(xx.RelationshipId);

                            chartPart.ChartSpace = ((xxx as ChartPart).ChartSpace.CloneNode(true)) as DocumentFormat.OpenXml.Drawing.Charts.ChartSpace;
                            var externDataPart = (xxx as ChartPart).EmbeddedPackagePart;
                            
                            if (externDataPart != null)
                            {
                                var externData2 = chartPart.AddEmbeddedPackagePart(externDataPart.ContentType);
                                // Keeps the source chart's id for the embedded data package,
                                // matching the reference inside the cloned ChartSpace, then copies
                                // the package bytes into it.
                                chartPart.ChangeIdOfPart(externData2, xxx.GetIdOfPart(externDataPart));
                                externData2.FeedData(externDataPart.GetStream());
                            }
                        }
                    }

                    var slidelist = pPart.Presentation.SlideIdList;
                    // The new id is one above the largest existing id. For example, ids 256, 257
                    // and 260 give 261.
                    uint maxSlideId = 1;
                    foreach (A.SlideId slideid in slidelist.ChildElements)
                    {
                        if (slideid.Id > maxSlideId)
                        {
                            maxSlideId = slideid.Id;
                        }
                    }
                    maxSlideId = maxSlideId + 1;

                    A.SlideId newSlideId = slidelist.AppendChild(new A.SlideId());
                    newSlideId.Id = maxSlideId;
                    newSlideId.RelationshipId = pPart.GetIdOfPart(slidepart);

                    // Saves the changed slide id list back into the presentation part.
                    pPart.Presentation.Save();
                }
            }
            else
                CrsHelper.WriteEntry(Log, string.Format("КПЭ_По_Бурению_И_ЗБС ОШИБКА: Номер слайда {0}, число копий {1}.", slideNum, count));
        }
        /// <summary>
        /// Builds a blank slide with a title placeholder reading "New text" and an empty content
        /// placeholder at index 1. It registers the slide next to a reference slide and shares that
        /// slide's layout.
        /// </summary>
        void CreateSlide()
        {
            var slide = new A.Slide(
                new A.CommonSlideData(new A.ShapeTree()));

            // Shape ids are assigned in sequence: the group is 1, the title is 2 and the content
            // placeholder is 3.
            uint iddd = 1;

            var nvGroupStPr = slide.CommonSlideData.ShapeTree.AppendChild(new A.NonVisualGroupShapeProperties());
            nvGroupStPr.NonVisualDrawingProperties = new A.NonVisualDrawingProperties() { Id = 1, Name = "" };
            nvGroupStPr.NonVisualGroupShapeDrawingProperties = new A.NonVisualGroupShapeDrawingProperties();
            nvGroupStPr.ApplicationNonVisualDrawingProperties = new A.ApplicationNonVisualDrawingProperties();
            slide.CommonSlideData.ShapeTree.AppendChild(new A.GroupShapeProperties());

            var titlePh = slide.CommonSlideData.ShapeTree.AppendChild(new A.Shape());
            iddd++;
            var titlePhNvPr = new A.NonVisualShapeProperties(
                new A.NonVisualDrawingProperties() { Id = iddd, Name = "Title" },
                new A.NonVisualShapeDrawingProperties(new DocumentFormat.OpenXml.Drawing.ShapeLocks() { NoGrouping = true }),
                new A.ApplicationNonVisualDrawingProperties(new A.PlaceholderShape() { Type = A.PlaceholderValues.Title }));
            titlePh.NonVisualShapeProperties = titlePhNvPr;
            titlePh.ShapeProperties = new A.ShapeProperties();

            titlePh.TextBody = new A.TextBody(
                new DocumentFormat.OpenXml.Drawing.BodyProperties(),
                new DocumentFormat.OpenXml.Drawing.ListStyle(),
                new DocumentFormat.OpenXml.Drawing.Paragraph(
                    new DocumentFormat.OpenXml.Drawing.Run(
                        new DocumentFormat.OpenXml.Drawing.Text()
                        {
                            Text = "New text"
                        })));

            var body = slide.CommonSlideData.ShapeTree.AppendChild(new A.Shape());

            iddd++;

            var bodyNvPr = new A.NonVisualShapeProperties(
                new A.NonVisualDrawingProperties() { Id = iddd, Name = "Content Placeholder" },
                new A.NonVisualShapeDrawingProperties(new DocumentFormat.OpenXml.Drawing.ShapeLocks() { NoGrouping = true }),
                new A.ApplicationNonVisualDrawingProperties(new A.PlaceholderShape() { Index = 1 }));
            body.NonVisualShapeProperties = bodyNvPr;
            body.ShapeProperties = new A.ShapeProperties();

            // Specify the text of the slide.
            body.TextBody = new A.TextBody(new DocumentFormat.OpenXml.Drawing.BodyProperties(),
                    new DocumentFormat.OpenXml.Drawing.ListStyle(),
                new DocumentFormat.OpenXml.Drawing.Paragraph());

            // Save the new slide part.
            var slmd = pPart.AddNewPart<DocumentFormat.OpenXml.Packaging.SlidePart>();
            // Writes the slide XML into a newly added slide part before it is registered in the
            // slide id list.
            slide.Save(slmd);

            var slidelist = pPart.Presentation.SlideIdList;
            uint maxid = 1;
            DocumentFormat.OpenXml.Presentation.SlideId previousSlide = null;
            var spacerCounter = 0;
            foreach (A.SlideId slideid in slidelist.ChildElements)
            {
                if (slideid.Id > maxid)
                {
                    maxid = slideid.Id;
                }
                spacerCounter--;
                if (spacerCounter == 0)
                {
                    previousSlide = slideid;
                }
            }
            // Same rule as in CopySlide: the largest existing slide id plus one.
            maxid = maxid + 1;

            DocumentFormat.OpenXml.Packaging.SlidePart slidepart4;

            if (previousSlide != null)
            {
                slidepart4 = (DocumentFormat.OpenXml.Packaging.SlidePart)pPart.GetPartById(previousSlide.RelationshipId);
            }
            else
            {
                // With no reference slide found, the first slide in the list supplies the layout,
                // which assumes the presentation has at least one slide.
                slidepart4 = (DocumentFormat.OpenXml.Packaging.SlidePart)pPart.GetPartById(((A.SlideId)slidelist.ChildElements[0]).RelationshipId);
            }

            // The new slide shares the reference slide's layout part, when that slide has one.
            if (slidepart4.SlideLayoutPart != null)
            {
                slmd.AddPart(slidepart4.SlideLayoutPart);
            }

            // The new entry gets the computed id and the relationship id of the new slide part.
            A.SlideId newSlideId = slidelist.InsertAfter(new A.SlideId(), previousSlide);
            newSlideId.Id = maxid;
            newSlideId.RelationshipId = pPart.GetIdOfPart(slmd);

            pPart.Presentation.Save();
        }
        /// <summary>
        /// Returns the first drawing table inside the graphic frame named tableName on the given
        /// slide. It returns null if the frame or table is absent, and also if no slide was ever
        /// selected.
        /// </summary>
        DocumentFormat.OpenXml.Drawing.Table GetTableByName(int slideNum, string tableName)
        {
            DocumentFormat.OpenXml.Drawing.Table retvalue = null;
            GetSlideByNumber(slideNum);
            if (curSlidePart != null)
            {
                // Only direct graphic frame children of the shape tree are searched, so a table
                // inside a group shape is not found.
                var grFr = curSlidePart.Slide.CommonSlideData.ShapeTree.Elements<DocumentFormat.OpenXml.Presentation.GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == tableName);
                if (grFr != null)
                {
                    var table = grFr.Descendants<DocumentFormat.OpenXml.Drawing.Table>().FirstOrDefault();
                    if (table != null) retvalue = table;
                }
            }
            return retvalue;
        }
        /// <summary>
        /// Converts a packed ARGB int into an "RRGGBB" hex string and drops the alpha byte. For
        /// example, 16744448 (0x00FF8000) gives "FF8000".
        /// </summary>
        public static string GetColorHex(int color)
        {
            System.Drawing.Color c = System.Drawing.Color.FromArgb(color);
            return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Builds a drawing run from a RunElement. When clonedRun is given, its formatting is
        /// copied and the text is replaced. A null run returns an empty run with empty properties,
        /// and clonedRun is then ignored.
        /// </summary>
        DocumentFormat.OpenXml.Drawing.Run GetDrawRun(RunElement run, DocumentFormat.OpenXml.Drawing.Run clonedRun = null)
        {
            DocumentFormat.OpenXml.Drawing.Run returnValue = new DocumentFormat.OpenXml.Drawing.Run();
            returnValue.RunProperties = new DocumentFormat.OpenXml.Drawing.RunProperties();
            if (run != null)
            {
                // Cloning replaces the run created above, so the cloned run's properties are used.
                // If clonedRun has no RunProperties, empty ones are created for it.
                if (clonedRun != null) returnValue = (DocumentFormat.OpenXml.Drawing.Run)clonedRun.CloneNode(true);
                if (returnValue.RunProperties == null) returnValue.RunProperties = new DocumentFormat.OpenXml.Drawing.RunProperties();
                returnValue.Text = new DocumentFormat.OpenXml.Drawing.Text() { Text = run.Text };
                if (run.TextColor.HasValue)
                {
                    // An existing fill under the run properties is reused, so a color inherited
                    // from clonedRun is overwritten rather than duplicated.
                    DocumentFormat.OpenXml.Drawing.SolidFill solidFill1 = returnValue.RunProperties.Descendants<DocumentFormat.OpenXml.Drawing.SolidFill>().FirstOrDefault();
                    if (solidFill1 == null)
                    {
                        solidFill1 = new DocumentFormat.OpenXml.Drawing.SolidFill();
                        returnValue.RunProperties.Append(solidFill1);
                    }

                    // The color is written as six hex digits from GetColorHex, so any alpha in
                    // TextColor has no effect.
                    solidFill1.RgbColorModelHex = new DocumentFormat.OpenXml.Drawing.RgbColorModelHex() { Val = new HexBinaryValue() { Value = GetColorHex(run.TextColor.Value) } };
                }
            }
            return returnValue;
        }

        SpreadsheetDocument excel;
    }
}
