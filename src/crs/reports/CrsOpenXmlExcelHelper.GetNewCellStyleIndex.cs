/*
 * Derives a cell style index from an existing one by deep-cloning its cell format and overriding
 * only the fill, font, border and wrap settings the caller passes. The fill, font and border
 * sections all follow the same path: clone the entry the format currently references, edit the
 * clone, look through the matching stylesheet collection for an entry equal on a fixed set of
 * attributes, add the clone if none is found, and point the format at that entry's position. The
 * finished cell format is then matched against existing formats through UniqueCellFormat, or added
 * through AddCellFormat, and its index in CellFormats is returned. Every section reads and grows
 * the shared _stylesheet, so collections only gain entries and existing indexes stay valid.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Linq;
using FontStyle = System.Drawing.FontStyle;

namespace crs.reports
{
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Null arguments mean "keep what the old style has". PatternTypes.DntRead leaves the fill
        /// alone unless backGroundColor is given, and an empty or null borderPositions leaves the
        /// border alone. The return value is a position in CellFormats that a cell's StyleIndex can
        /// use.
        /// </summary>
        private UInt32Value GetNewCellStyleIndex(UInt32Value oldStyleIndex,
            int? backGroundColor = null,
            bool? wrapText = null, int? newFontColor = null, string nNewFontType = null,
            double? newFontSize = null, FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead,
            int? patternColor = null,
            BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null)
        {
            // The old format is deep-cloned so that cells already sharing that style keep their
            // look. A null oldStyleIndex starts from an empty CellFormat, which has no FillId,
            // FontId or BorderId.
            CellFormat newCellFormat = (oldStyleIndex == null ? new CellFormat() : (CellFormat)GetCellFormat(oldStyleIndex.Value).CloneNode(true));
            // The fill is rebuilt only when a pattern change or a background color is requested.
            if (patternType != PatternTypes.DntRead || backGroundColor != null)
            {
                Fills fills = _stylesheet.Fills;
                // FillId is used as a position among the Fills children, and that fill is cloned
                // for the same reason as the format. When the format has no FillId, newFill starts
                // as null.
                Fill newFill = (newCellFormat.FillId != null ? (Fill)(fills).ElementAt((int)newCellFormat.FillId.Value).CloneNode(true) : null);
                if (patternType != PatternTypes.DntRead)
                {
                    // SwitchOffPattern only clears ApplyFill. The cloned fill is kept and still
                    // goes through the matching step below, so FillId is kept as well.
                    if (patternType == PatternTypes.SwitchOffPattern)
                    {
                        newCellFormat.ApplyFill = null;
                    }
                    else if (patternType == PatternTypes.SwitchOffBackground)
                    {
                        // SwitchOffBackground drops the fill reference completely. With newFill
                        // null, the matching step is skipped and FillId stays null, unless
                        // backGroundColor is also given, in which case a fresh fill is built
                        // below.
                        newCellFormat.ApplyFill = null;
                        newFill = null;
                        newCellFormat.FillId = null;
                    }
                    else
                    {
                        // A patternType whose integer value falls inside the PatternValues range
                        // is cast straight across, and any value outside that range becomes Solid.
                        var pattern = ((int)patternType >= (int)PatternValues.None && (int)patternType <= (int)PatternValues.Gray0625 ? (PatternValues)patternType : PatternValues.Solid);
                        if (newFill == null)
                        {
                            newFill = new Fill();
                        }
                        if (newFill.PatternFill == null)
                        {
                            newFill.PatternFill = new PatternFill();
                        }
                        newFill.PatternFill.PatternType = pattern;
                        // patternColor goes into the pattern's foreground color, and it may be
                        // overwritten below when a background color is also set on a solid fill.
                        if (patternColor != null)
                            newFill.PatternFill.ForegroundColor = new ForegroundColor()
                            {
                                Rgb = new HexBinaryValue() { Value = GetColorHex((int)patternColor) }
                            };
                        newCellFormat.ApplyFill = true;
                    }
                }
                // This runs after the pattern branch, so with both arguments it recomputes and
                // reapplies the same pattern type and then adds the background color on top.
                if (backGroundColor != null)
                {
                    if (newFill == null)
                    {
                        newFill = new Fill();
                    }
                    var pattern = ((int)patternType >= (int)PatternValues.None && (int)patternType <= (int)PatternValues.Gray0625 ? (PatternValues)patternType : PatternValues.Solid);
                    if (newFill.PatternFill == null)
                    {
                        newFill.PatternFill = new PatternFill();
                    }
                    newFill.PatternFill.PatternType = pattern;

                    if (patternColor != null)
                        newFill.PatternFill.ForegroundColor = new ForegroundColor()
                        {
                            Rgb = new HexBinaryValue() { Value = GetColorHex((int)patternColor) }
                        };
                    // FromArgb reads the int as packed ARGB, and the hex string is built as
                    // AARRGGBB. For example, -65536 (0xFFFF0000) gives A=FF, R=FF, G=00, B=00,
                    // which becomes "FFFF0000".
                    System.Drawing.Color backColor = System.Drawing.Color.FromArgb(((int)backGroundColor));
                    string hexValue = (backColor.A.ToString("X2") + backColor.R.ToString("X2")
                        + backColor.G.ToString("X2") + backColor.B.ToString("X2"));
                    // A None pattern shows no color, so it is raised to Solid to make the
                    // background visible.
                    if (newFill.PatternFill.PatternType == PatternValues.None)
                    {
                        newFill.PatternFill.PatternType = PatternValues.Solid;
                    }
                    // In SpreadsheetML a solid fill paints its foreground color, so the color goes
                    // there. Any other pattern gets it as the background color behind the pattern,
                    // which leaves patternColor as the foreground.
                    if (newFill.PatternFill.PatternType == PatternValues.Solid)
                    {
                        newFill.PatternFill.ForegroundColor = new ForegroundColor
                        { Rgb = new HexBinaryValue { Value = hexValue } };
                    }
                    else
                    {
                        newFill.PatternFill.BackgroundColor = new BackgroundColor()
                        { Rgb = new HexBinaryValue { Value = hexValue } };
                    }
                }
                if (newFill != null)
                {
                    // The first existing fill equal on these gradient and pattern attributes is
                    // reused. Attributes not listed here, such as gradient stops or indexed
                    // colors, are not compared.
                    var fillItem = fills.Descendants<Fill>().FirstOrDefault(f =>
                            f.HasAttributes == newFill.HasAttributes &&
                            f.GradientFill?.Bottom?.Value == newFill.GradientFill?.Bottom?.Value &&
                            f.GradientFill?.Degree?.Value == newFill.GradientFill?.Degree?.Value &&
                            f.GradientFill?.Left?.Value == newFill.GradientFill?.Left?.Value &&
                            f.GradientFill?.Right?.Value == newFill.GradientFill?.Right?.Value &&
                            f.GradientFill?.Top?.Value == newFill.GradientFill?.Top?.Value &&
                            f.GradientFill?.Type?.Value == newFill.GradientFill?.Type?.Value &&
                            f.PatternFill?.PatternType?.Value == newFill.PatternFill?.PatternType?.Value &&
                            f.PatternFill?.BackgroundColor?.Rgb?.Value == newFill.PatternFill?.BackgroundColor?.Rgb?.Value &&
                            f.PatternFill?.BackgroundColor?.Auto?.Value == newFill.PatternFill?.BackgroundColor?.Auto?.Value &&
                            f.PatternFill?.ForegroundColor?.Auto?.Value == newFill.PatternFill?.ForegroundColor?.Auto?.Value &&
                            f.PatternFill?.ForegroundColor?.Rgb?.Value == newFill.PatternFill?.ForegroundColor?.Rgb?.Value &&
                            f.PatternFill?.ForegroundColor?.Theme == newFill.PatternFill?.ForegroundColor?.Theme &&
                            f.PatternFill?.ForegroundColor?.Tint == newFill.PatternFill?.ForegroundColor?.Tint);
                    if (fillItem == null)
                    {
                        // Count is recomputed from the actual number of Fill elements so the
                        // attribute stays consistent with the children after the append.
                        fills.Append(newFill);
                        fills.Count = (UInt32Value)(UInt32)fills.Descendants<Fill>().Count();

                    }
                    else
                    {
                        // Switching to the stored instance matters because the IndexOf below
                        // compares by reference. The clone itself is not in the collection.
                        newFill = fillItem;
                    }


                    // If the fill were not in the list, IndexOf would return -1 and
                    // Convert.ToUInt32 would throw an OverflowException.
                    newCellFormat.FillId = Convert.ToUInt32(fills.ToList().IndexOf(newFill));
                }
            }
            // The font is rebuilt only when at least one font property is requested.
            if (newFontColor != null || nNewFontType != null || newFontSize != null || fontStyle != null)
            {
                // The current font is cloned so other styles that use it are not changed. A format
                // without FontId starts from an empty Font.
                Font font = newCellFormat.FontId != null
                    ? (Font)GetFont(newCellFormat.FontId.Value).CloneNode(true)
                    : new Font();
                // Setting a size replaces any size inherited from the cloned font.
                if (newFontSize != null)
                {
                    font.FontSize = new FontSize()
                    { Val = newFontSize.Value }; ;
                }
                if (newFontColor != null)
                {
                    font.Color = GetSpreadsheetColor((int)newFontColor);
                }
                if (nNewFontType != null)
                {
                    font.FontName = new FontName() { Val = nNewFontType };
                }
                // Styles are only ever added here. A font that was already bold stays bold even
                // when fontStyle lists only Italic, and an empty array changes nothing.
                if (fontStyle != null && fontStyle.Any())
                {
                    if (fontStyle.Contains(FontStyle.Underline))
                    {
                        font.Underline = new Underline { Val = UnderlineValues.Single };
                    }
                    if (fontStyle.Contains(FontStyle.Bold))
                    {
                        font.Bold = new Bold();
                    }
                    if (fontStyle.Contains(FontStyle.Italic))
                    {
                        font.Italic = new Italic() { Val = true };
                    }
                }
                // Bold is compared both by presence and by Val, because a Bold element with no Val
                // still means bold, so presence alone tells two fonts apart.
                var fontItem = _stylesheet.Fonts.Descendants<Font>().FirstOrDefault(f =>
                    f.FontCharSet?.Val?.Value == font.FontCharSet?.Val?.Value &&
                    (f.Bold != null) == (font.Bold != null) &&
                    f.Bold?.Val?.Value == ((Bold)font.Bold)?.Val?.Value &&
                    f.Color?.Rgb?.Value == font.Color?.Rgb?.Value &&
                    f.Condense?.Val?.Value == font.Condense?.Val?.Value &&
                    f.Extend?.Val?.Value == font.Extend?.Val?.Value &&
                    f.FontCharSet?.Val?.Value == font.FontCharSet?.Val?.Value &&
                    f.FontFamilyNumbering?.Val?.Value == font.FontFamilyNumbering?.Val?.Value &&
                    f.FontName?.Val?.Value == font.FontName?.Val?.Value &&
                    f.FontScheme?.Val?.Value == font.FontScheme?.Val?.Value &&
                    f.FontSize?.Val?.Value == font.FontSize?.Val?.Value &&
                    f.Italic?.Val?.Value == font.Italic?.Val?.Value &&
                    f.Outline?.Val?.Value == font.Outline?.Val?.Value &&
                    f.Shadow?.Val?.Value == font.Shadow?.Val?.Value &&
                    f.Strike?.Val?.Value == font.Strike?.Val?.Value &&
                    f.Underline?.Val?.Value == font.Underline?.Val?.Value &&
                    f.VerticalTextAlignment?.Val?.Value == font.VerticalTextAlignment?.Val?.Value
                    );
                if (fontItem == null)
                {
                    // No equal font was found, so the clone is added through AddFont before its
                    // position is taken.
                    this.AddFont(font);
                }
                else
                {
                    font = fontItem;
                }
                // The position is found by reference, which is why the matched instance replaced
                // the clone above.
                newCellFormat.FontId = Convert.ToUInt32(_stylesheet.Fonts.ToList().IndexOf(font));
            }
            // The border is rebuilt only when at least one position is given.
            if (borderPositions != null && borderPositions.Any())
            {
                Borders borders = _stylesheet.Borders;
                // BorderId is used as a position among the Borders children, and the referenced
                // border is cloned. Without one, the work starts from an empty Border.
                Border border = (newCellFormat.BorderId != null ?
                    (Border)borders.ElementAt((int)newCellFormat.BorderId.Value).CloneNode(true) : new Border());
                if (borderPositions.Any())
                {
                    // If the array contains BorderPosition.None anywhere, the border reference is
                    // removed entirely and no sides are drawn.
                    if (!borderPositions.Contains(BorderPosition.None))
                    {
                        newCellFormat.ApplyBorder = true;
                        // Black is the default line color, and borderColor replaces it when given.
                        var color = GetSpreadsheetColor(System.Drawing.Color.Black.ToArgb());
                        if (borderColor != null)
                        {
                            color = GetSpreadsheetColor(borderColor.Value);
                        }
                        // LineType.Empty and LineType.None both leave the style at None, and in
                        // that case each listed position is removed rather than drawn.
                        var lineStyle = BorderStyleValues.None;
                        if (borderLineType != LineType.Empty)
                        {
                            switch (borderLineType)
                            {
                                case LineType.None:
                                    lineStyle = BorderStyleValues.None;
                                    break;
                                case LineType.Thin:
                                    lineStyle = BorderStyleValues.Thin;
                                    break;
                                case LineType.Medium:
                                    lineStyle = BorderStyleValues.Medium;
                                    break;
                                case LineType.Dashed:
                                    lineStyle = BorderStyleValues.Dashed;
                                    break;
                                case LineType.Dotted:
                                    lineStyle = BorderStyleValues.Dotted;
                                    break;
                                case LineType.Thick:
                                    lineStyle = BorderStyleValues.Thick;
                                    break;
                                case LineType.Double:
                                    lineStyle = BorderStyleValues.Double;
                                    break;
                                case LineType.Hair:
                                    lineStyle = BorderStyleValues.Hair;
                                    break;
                                case LineType.MediumDashed:
                                    lineStyle = BorderStyleValues.MediumDashed;
                                    break;
                                case LineType.DashDot:
                                    lineStyle = BorderStyleValues.DashDot;
                                    break;
                                case LineType.MediumDashDot:
                                    lineStyle = BorderStyleValues.MediumDashDot;
                                    break;
                                case LineType.DashDotDot:
                                    lineStyle = BorderStyleValues.DashDotDot;
                                    break;
                                case LineType.MediumDashDotDot:
                                    lineStyle = BorderStyleValues.MediumDashDotDot;
                                    break;
                                case LineType.SlantDashDot:
                                    lineStyle = BorderStyleValues.SlantDashDot;
                                    break;
                            }
                        }
                        // Positions are applied in array order onto the same Border. For example,
                        // {Left, Around} ends with all four sides set.
                        foreach (BorderPosition borderPosition in borderPositions)
                        {
                            switch (borderPosition)
                            {
                                case BorderPosition.Top:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        // Each side gets its own clone of the color because an
                                        // OpenXml element can belong to only one parent, and
                                        // reusing the same Color node under several sides is not
                                        // allowed.
                                        border.TopBorder = new TopBorder() { Style = lineStyle, Color = (Color)color.CloneNode(true) };
                                    }
                                    else
                                    {
                                        border.TopBorder = null;
                                    }
                                    break;
                                case BorderPosition.Bottom:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        border.BottomBorder = new BottomBorder() { Style = lineStyle, Color = (Color)color.CloneNode(true) };
                                    }
                                    else
                                    {
                                        border.BottomBorder = null;
                                    }
                                    break;
                                case BorderPosition.Left:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        border.LeftBorder = new LeftBorder() { Style = lineStyle, Color = (Color)color.CloneNode(true) };
                                    }
                                    else
                                    {
                                        border.LeftBorder = null;
                                    }
                                    break;
                                case BorderPosition.Right:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        border.RightBorder = new RightBorder() { Style = lineStyle, Color = (Color)color.CloneNode(true) };
                                    }
                                    else
                                    {
                                        border.RightBorder = null;
                                    }
                                    break;
                                // Around writes or removes all four straight sides together. It
                                // does not touch the diagonal.
                                case BorderPosition.Around:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        // Fresh side elements replace whatever the cloned border
                                        // had, so no old color or style is carried over.
                                        border.TopBorder = new TopBorder();
                                        border.BottomBorder = new BottomBorder();
                                        border.LeftBorder = new LeftBorder();
                                        border.RightBorder = new RightBorder();
                                        border.TopBorder.Style = lineStyle;
                                        border.TopBorder.Color = (Color)color.CloneNode(true);

                                        border.BottomBorder.Style = lineStyle;
                                        border.BottomBorder.Color = (Color)color.CloneNode(true);

                                        border.LeftBorder.Style = lineStyle;
                                        border.LeftBorder.Color = (Color)color.CloneNode(true);

                                        border.RightBorder.Style = lineStyle;
                                        border.RightBorder.Color = (Color)color.CloneNode(true);
                                    }
                                    else
                                    {
                                        border.TopBorder = null;
                                        border.BottomBorder = null;
                                        border.LeftBorder = null;
                                        border.RightBorder = null;
                                    }
                                    break;
                                // Diagonal turns on both diagonal directions, which share the
                                // single DiagonalBorder element for style and color.
                                case BorderPosition.Diagonal:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        border.DiagonalUp = true;
                                        border.DiagonalDown = true;
                                        if (border.DiagonalBorder == null)
                                            border.DiagonalBorder = new DiagonalBorder();
                                        border.DiagonalBorder.Style = lineStyle;
                                        border.DiagonalBorder.Color = (Color)color.CloneNode(true);
                                    }
                                    else
                                    {
                                        // Only the direction flags are cleared here. The
                                        // DiagonalBorder element itself is left in place.
                                        border.DiagonalUp = null;
                                        border.DiagonalDown = null;
                                    }
                                    break;
                                case BorderPosition.DiagonalUp:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        // A DiagonalBorder that already exists is restyled rather
                                        // than replaced, so it is shared with a DiagonalDown set
                                        // on the same border.
                                        border.DiagonalUp = true;
                                        if (border.DiagonalBorder == null)
                                            border.DiagonalBorder = new DiagonalBorder();
                                        border.DiagonalBorder.Style = lineStyle;
                                        border.DiagonalBorder.Color = (Color)color.CloneNode(true);
                                    }
                                    else
                                    {
                                        border.DiagonalUp = null;
                                    }
                                    break;
                                case BorderPosition.DiagonalDown:
                                    if (lineStyle != BorderStyleValues.None)
                                    {
                                        border.DiagonalDown = true;
                                        if (border.DiagonalBorder == null)
                                            border.DiagonalBorder = new DiagonalBorder();
                                        border.DiagonalBorder.Style = lineStyle;
                                        border.DiagonalBorder.Color = (Color)color.CloneNode(true);
                                    }
                                    else
                                    {
                                        border.DiagonalDown = null;
                                    }
                                    break;
                                case BorderPosition.None:
                                    border.TopBorder = null;
                                    border.BottomBorder = null;
                                    border.LeftBorder = null;
                                    border.RightBorder = null;
                                    border.DiagonalUp = null;
                                    border.DiagonalDown = null;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Clearing BorderId makes the cell fall back to the stylesheet's default
                        // border.
                        newCellFormat.BorderId = null;
                        newCellFormat.ApplyBorder = false;
                    }
                }
                // Only a format that applies its border gets matched and referenced. This holds
                // after the sides were set above, or when the flag was inherited from the cloned
                // format.
                if (newCellFormat.ApplyBorder)
                {
                    // The first existing border equal on the diagonal flags, each side's style and
                    // color, and the outline flag is reused. Side colors are compared by Auto and
                    // Rgb only.
                    var borderItem =
                        borders.Descendants<Border>().FirstOrDefault(f =>
                        f.DiagonalDown?.Value == border.DiagonalDown?.Value &&
                        f.DiagonalUp?.Value == border.DiagonalUp?.Value &&
                        f.TopBorder?.Style?.Value == border.TopBorder?.Style?.Value &&
                        f.TopBorder?.Color?.Auto?.Value == border.TopBorder?.Color?.Auto?.Value &&
                        f.TopBorder?.Color?.Rgb?.Value == border.TopBorder?.Color?.Rgb?.Value &&
                        f.BottomBorder?.Style?.Value == border.BottomBorder?.Style?.Value &&
                        f.BottomBorder?.Color?.Auto?.Value == border.BottomBorder?.Color?.Auto?.Value &&
                        f.BottomBorder?.Color?.Rgb?.Value == border.BottomBorder?.Color?.Rgb?.Value &&
                        f.LeftBorder?.Style?.Value == border.LeftBorder?.Style?.Value &&
                        f.LeftBorder?.Color?.Auto?.Value == border.LeftBorder?.Color?.Auto?.Value &&
                        f.LeftBorder?.Color?.Rgb?.Value == border.LeftBorder?.Color?.Rgb?.Value &&
                        f.RightBorder?.Style?.Value == border.RightBorder?.Style?.Value &&
                        f.RightBorder?.Color?.Auto?.Value == border.RightBorder?.Color?.Auto?.Value &&
                        f.RightBorder?.Color?.Rgb?.Value == border.RightBorder?.Color?.Rgb?.Value &&
                        f.Outline?.Value == border.Outline?.Value);

                    if (borderItem == null)
                    {
                        // _stylesheet.Borders is the same collection as the local borders, so the
                        // count taken from borders includes the element just appended.
                        _stylesheet.Borders.Append(border);
                        _stylesheet.Borders.Count = (UInt32Value)(UInt32)(borders.Descendants<Border>().Count
                            ());

                    }
                    else
                    {
                        border = borderItem;
                    }
                    // The index is taken by reference, so border must be the stored instance:
                    // either the one just appended or the match found above.
                    newCellFormat.BorderId = new UInt32Value((UInt32)borders.ToList().IndexOf(border));
                }
            }

            // wrapText is applied even when it is false, so passing false switches off wrapping
            // that was inherited from the old format.
            if (wrapText != null)
            {
                if (newCellFormat.Alignment == null)
                {
                    newCellFormat.Alignment = new Alignment();
                }
                // Setting WrapText on an Alignment that already exists keeps the other alignment
                // settings from the old format.
                newCellFormat.Alignment.WrapText = wrapText.Value;
                newCellFormat.ApplyAlignment = true;
            }

            // UniqueCellFormat yields the index of an existing equivalent format, or null when
            // there is none. In that case the new format is added.
            UInt32? cellStyleIndex = UniqueCellFormat(newCellFormat);
            if (cellStyleIndex == null)
            {
                AddCellFormat(newCellFormat);
                // IndexOf looks for this exact newCellFormat instance in CellFormats after
                // AddCellFormat has run.
                cellStyleIndex = (UInt32)_stylesheet.CellFormats.ToList().IndexOf(newCellFormat);
            }
            // Every branch that leaves cellStyleIndex null has just assigned it, so .Value is
            // always read from a set value.
            return cellStyleIndex.Value;
        }
    }
}
