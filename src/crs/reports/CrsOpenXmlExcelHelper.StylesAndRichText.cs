/*
 * Keeps the workbook stylesheet's cell formats and fonts and rewrites shared strings as rich text
 * for this Excel helper. Cell formats and fonts are appended to _stylesheet, and each append
 * resets the list's Count to its child count, so a new entry's zero-based id is Count - 1.
 * UniqueCellFormat lets a caller reuse an equivalent cell format instead of appending one. Integer
 * ARGB colours are turned into spreadsheet hex strings. SetSharedStringRichTextParameters splits a
 * cell's shared string into runs so that one character range gets its own colour, bold or
 * underline, taking the base font from the cell's format.
 */
namespace crs.reports
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DocumentFormat.OpenXml;
	using DocumentFormat.OpenXml.Packaging;
	using DocumentFormat.OpenXml.Spreadsheet;
	using LinqToDB.Common;
	using Color = DocumentFormat.OpenXml.Spreadsheet.Color;
	using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
	using Stylesheet = DocumentFormat.OpenXml.Spreadsheet.Stylesheet;

	internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
	{
		/// <summary>
		/// Resets Count after each append so that it stays equal to the number of formats and the
		/// new format's style index is Count - 1.
		/// </summary>
		private void AddCellFormat(CellFormat cFrmt)
		{
			_stylesheet.CellFormats.Append(cFrmt);
			_stylesheet.CellFormats.Count = (uint)_stylesheet.CellFormats.Descendants<CellFormat>().Count();
		}

		private uint? UniqueCellFormat(CellFormat newCellformat)
		{
			// Returns the index of the first existing format whose number format, font, border and
			// fill ids match, and whose alignment matches on each axis the existing format sets and
			// on wrap text; null when none matches.
			var cellFormats = _stylesheet.CellFormats.Descendants<CellFormat>();
			var possibleIndex = cellFormats.FirstOrDefault(cellformat =>
			{
				// A field the existing format lacks matches only when the new format lacks it too.
				// A field it has must appear in the new format with the same text.
				if(cellformat.NumberFormatId == null &&
					newCellformat.NumberFormatId != null)
					return false;
				if(cellformat.NumberFormatId != null &&
					newCellformat.NumberFormatId?.InnerText != cellformat.NumberFormatId.InnerText)
					return false;

				if(cellformat.FontId == null &&
					newCellformat.FontId != null)
					return false;
				if(cellformat.FontId != null &&
					newCellformat.FontId?.InnerText != cellformat.FontId.InnerText)
					return false;

				if(cellformat.BorderId == null &&
					newCellformat.BorderId != null)
					return false;
				if(cellformat.BorderId != null &&
					newCellformat.BorderId?.InnerText != cellformat.BorderId.InnerText)
					return false;

				if(cellformat.FillId == null &&
					newCellformat.FillId != null)
					return false;
				if(cellformat.FillId != null &&
					newCellformat.FillId?.InnerText != cellformat.FillId.InnerText)
					return false;

				if(cellformat.Alignment != null)
				{
					if(newCellformat.Alignment == null)
						return false;

					// An axis the existing format leaves unset matches any value, so an existing
					// format with only Vertical=Center matches a new one with Horizontal=Left and
					// Vertical=Center. Wrap text instead treats unset as false on both sides.
					if(cellformat.Alignment.Horizontal != null &&
						cellformat.Alignment.Horizontal != newCellformat.Alignment.Horizontal)
						return false;

					if(cellformat.Alignment.Vertical != null &&
						cellformat.Alignment.Vertical != newCellformat.Alignment.Vertical)
						return false;

					if((cellformat.Alignment.WrapText?.Value ?? false) !=
						(newCellformat.Alignment.WrapText?.Value ?? false))
						return false;
				}
				else if(newCellformat.Alignment != null)
				{
					return false;
				}

				return true;
			});

			// The match's position among the CellFormats children is the style index that cells
			// refer to.
			return possibleIndex != null
				? (uint)_stylesheet.CellFormats.ToList().IndexOf(possibleIndex)
				: (uint?)null;
		}

		/// <summary>
		/// Appends an empty font at once and hands it out. The element already sits in the
		/// stylesheet, so properties the caller sets afterwards end up there.
		/// </summary>
		private uint CreateFont(out Font font)
		{
			font = new Font();
			AddFont(font);
			// AddFont stores the number of fonts, so the new font's zero-based id is one less.
			uint fontId = _stylesheet.Fonts.Count.Value - 1;
			return fontId;
		}

		private void AddFont(Font font)
		{
			_stylesheet.Fonts.Append(font);
			_stylesheet.Fonts.Count = (uint)_stylesheet.Fonts.Descendants<Font>().Count();
		}

		/// <summary>
		/// Returns the font at a zero-based position among the Fonts children. It returns null,
		/// with a fatal log entry, when the index exceeds int.MaxValue or ElementAt throws; that
		/// exception is swallowed.
		/// </summary>
		private Font GetFont(uint index)
		{
			Font current = null;
			if(index <= int.MaxValue)
			{
				try
				{
					current = (Font)_stylesheet.Fonts.ElementAt((int)index);
				}
				catch
				{
				}

				if(current == null)
				{
					Logger.Log(NLog.LogLevel.Fatal, $"ExcelDocumentHelper.GetFontOFCell: Отсутствует формат по индексу {index}, проверьте структуру!");
				}
			}
			else
			{
				Logger.Log(NLog.LogLevel.Fatal, $"ExcelDocumentHelper.GetFontOFCell: Значение индекса uint ({index}) больше int - {int.MaxValue}!");
			}

			return current;
		}

		private Color GetSpreadsheetColor(int color)
		{
			var col = System.Drawing.Color.FromArgb(color);

			// Writes alpha first as AARRGGBB; for example, Color.Black.ToArgb() gives "FF000000".
			var hex = col.A.ToString("X2") + col.R.ToString("X2") + col.G.ToString("X2") + col.B.ToString("X2");
			return new Color
			{
				Rgb = new HexBinaryValue
				{
					Value = hex,
				},
			};
		}

		private static string GetColorHex(int color)
		{
			var col = System.Drawing.Color.FromArgb(color);
			// Drops alpha; for example, 0x80336699 gives "336699".
			return $"{col.R:X2}{col.G:X2}{col.B:X2}";
		}

		/// <summary>
		/// Gives characters charFrom to charFrom+count-1 of a shared-string cell their own colour,
		/// bold or underline, leaving the rest of the string as it was. A null option leaves that
		/// property untouched.
		/// </summary>
		private void SetSharedStringRichTextParameters
			( dynamic  worksheet
			, int      colCell
			, int      rowCell
			, int      charFrom
			, int      count
			, int?     color     = null
			, bool?    bold      = null
			, bool?    underline = null)
		{
			Cell cell = null;

			// Does nothing unless the row already exists in the worksheet, GetOrCreateCell returns
			// true and the cell holds a shared-string reference.
			if(colCell > 0 && rowCell > 0 && charFrom >= 0 && count > 0 &&
				((WorksheetPart)_excel.WorkbookPart.GetPartById(worksheet.Id)).Worksheet.Descendants<Row>().FirstOrDefault(f => (long)f.RowIndex == rowCell) != null &&
				GetOrCreateCell(worksheet, GetColumnByNumber(colCell), rowCell, out cell, false) && cell.DataType == CellValues.SharedString)
			{
				var stringTable = _excel.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();

				if(stringTable != null)
				{
					var itms = stringTable.SharedStringTable.Elements<SharedStringItem>();

					// For a shared-string cell, the cell value is the zero-based position of its
					// item in the shared string table.
					if(int.TryParse(cell.CellValue.Text, out var index))
					{
						var itmFinded = itms.ToList().ElementAt(index);

						if(itmFinded != null)
						{
							// This branch handles an item that is still plain text long enough for
							// the range; every other case goes to the run-splitting branch below.
							if(itmFinded.Text != null && !string.IsNullOrEmpty(itmFinded.Text.Text) && itmFinded.Text.Text.Length >= charFrom + count)
							{
								var fontSize  = new FontSize();
								var colorFont = GetSpreadsheetColor(System.Drawing.Color.Black.ToArgb());

								if(color.HasValue)
								{
									colorFont = GetSpreadsheetColor(color.Value);
								}

								var font    = new RunFont();
								var family  = new FontFamily();
								var charSet = new RunPropertyCharSet() { Val = Int32Value.FromInt32(204) };

								// The base properties copy size, name and family from the cell's
								// own font, so the unstyled parts keep the cell's look.
								if(cell.StyleIndex != null)
								{
									var styles    = _excel.WorkbookPart.WorkbookStylesPart.Stylesheet;
									var cellStyle = (CellFormat)styles.CellFormats.ElementAt((int)cell.StyleIndex.Value);

									if(cellStyle.FontId != null)
									{
										var fnt = (Font)styles.Fonts.ElementAt((int)cellStyle.FontId.Value);
										fontSize.Val = fnt.FontSize.Val;
										font.Val = fnt.FontName.Val;
										family.Val = fnt.FontFamilyNumbering.Val;
									}
								}

								var runProperties    = new RunProperties(fontSize, font, family, charSet);
								// Cloned before colour, bold or underline are added, so
								// runProperties stays plain for the text around the range.
								var runPropertiesNew = (RunProperties)runProperties.CloneNode(true);

								if(color.HasValue)
								{
									runPropertiesNew.AppendChild(colorFont);
								}

								if(bold.HasValue)
								{
									// runPropertiesNew is a fresh clone with no Bold, so true
									// appends one and false finds nothing to remove.
									if(bold.Value && !runPropertiesNew.Descendants<Bold>().Any())
									{
										runPropertiesNew.AppendChild(new Bold());
									}
									else
									{
										foreach(var b in runPropertiesNew.Descendants<Bold>())
										{
											b.Remove();
										}
									}
								}

								if(underline.HasValue)
								{
									if(underline.Value && !runPropertiesNew.Descendants<Underline>().Any())
									{
										runPropertiesNew.AppendChild(new Underline());
									}
									else
									{
										foreach(var u in runPropertiesNew.Descendants<Underline>())
										{
											u.Remove();
										}
									}
								}

								var txt = itmFinded.Text.Text;
								// Clears the plain text so the item holds only the runs appended
								// below.
								itmFinded.Text = null;

								// Example: "Hello world" with charFrom 6 and count 5 gives "Hello
								// " plain and "world" styled, and the empty third run is filtered
								// out. The third run gets its own clone because an OpenXml element
								// can have only one parent.
								var runs = new List<Run>
									{
										new Run
											{
												Text          = new Text(txt.Substring(0, charFrom)),
												RunProperties = runProperties,
											},
										new Run
											{
												Text          = new Text(txt.Substring(charFrom, count)),
												RunProperties = runPropertiesNew,
											},
										new Run
											{
												Text          = new Text(txt.Substring(charFrom           + count)),
												RunProperties = (RunProperties)runProperties.CloneNode(true),
											},
									}
									.Where(f => f.Text.Text.Length > 0);

								// Where is lazy; Append enumerates it here, once.
								itmFinded.Append(runs);
							}
							else
							{
								// The item is already split into runs. The styled run takes its
								// text by slicing the concatenation of all run texts at charFrom.
								Run   last     = new Run() { Text = new Text(string.Join("", itmFinded.Descendants<Run>().Select(f => f.Text.Text)).Substring(charFrom, count)) };
								// lastChar is the inclusive index of the last styled character.
								int   lastChar = (charFrom + count) - 1;
								var   clones   = new List<Run>();
								var   removes  = new List<Run>();
								int   size     = 0;

								foreach(Run run in itmFinded.Descendants<Run>())
								{
									size       += run.Text.Text.Length;
									// sizeC1 and sizeC2 are the run's first and last character
									// offsets in the whole string.
									var sizeC2 = size                - 1;
									var sizeC1 = size                - run.Text.Text.Length;

									// Selects the runs that overlap the range: the run holding
									// charFrom, the run holding lastChar, or a run in between.
									if(sizeC1 <= charFrom && sizeC2 >= charFrom ||
										(sizeC2 >= lastChar && lastChar >= sizeC1 ||
											sizeC2 > charFrom && sizeC1 < lastChar))
									{
										// The run holding charFrom lends its formatting to the
										// styled run before the requested changes are applied.
										if(sizeC1 <= charFrom && charFrom <= sizeC2)
										{
											last.RunProperties = (RunProperties)run.RunProperties.CloneNode(true);

											if(bold.HasValue)
											{
												if(bold.Value && !last.RunProperties.Descendants<Bold>().Any())
												{
													last.RunProperties.AppendChild(new Bold());
												}
												else if(!bold.Value)
												{
													foreach(var b in last.RunProperties.Descendants<Bold>())
													{
														b.Remove();
													}
												}

											}

											if(underline.HasValue)
											{
												if(underline.Value && !last.RunProperties.Descendants<Underline>().Any())
												{
													last.RunProperties.AppendChild(new Underline());
												}
												else if(!underline.Value)
												{
													foreach(var u in last.RunProperties.Descendants<Underline>())
													{
														u.Remove();
													}
												}
											}

											// Any existing colour is removed first so that the run
											// ends with exactly one colour.
											if(color.HasValue)
											{
												if(!last.RunProperties.Descendants<Color>().Any())
												{
													last.RunProperties.AppendChild(GetSpreadsheetColor(color.Value));
												}
												else
												{
													foreach(var c in last.RunProperties.Descendants<Color>())
													{
														c.Remove();
													}
													last.RunProperties.AppendChild(GetSpreadsheetColor(color.Value));
												}
											}
										}

										// Example: runs "Hello " (0–5) and "world" (6–10), with
										// charFrom 3 and count 5. The first run yields "Hel", then
										// "lo wo".
										if(sizeC1 < charFrom)
										{
											var before = (Run)run.CloneNode(true);
											before.Text.Text = run.Text.Text.Substring(0, charFrom - sizeC1);

											clones.Add(before);
											clones.Add(last);
										}
										else if(clones.Count == 0)
										{
											clones.Add(last);
										}

										// In the same example, the second run ends at 10, past
										// lastChar 7, so "rld" is kept after the styled part.
										if(sizeC2 > lastChar)
										{
											var after = (Run)run.CloneNode(true);
											after.Text.Text = run.Text.Text.Substring(lastChar - sizeC1 + 1);
											clones.Add(after);
										}

										removes.Add(run);
									}
								}

								// Chains the new runs in order after the first overlapping run,
								// using each inserted run as the next anchor.
								clones.Aggregate(removes.First(), (current, run) => (Run)itmFinded.InsertAfter(run, current));

								// Old runs are removed only after insertion, because the first of
								// them served as the anchor.
								foreach(var lr in removes)
								{
									lr.Remove();
								}
							}
						}
					}
				}
			}
		}
	}
}
