using System;
using System.Linq;
using System.Windows.Forms;

namespace crs.reports{
  /// <summary>
  /// класс для конвертации RTF
  /// </summary>
  class RtfConverterBase{

    /// <summary>
    /// One RichTextBox per instance, created only on the first conversion.
    /// </summary>
    readonly Lazy<RichTextBox> _richTextBox = new Lazy<RichTextBox>(() => new RichTextBox());

    /// <summary>
    /// Convert from possible RTF to Text if possible.
    /// </summary>
    public string ConvertFromRtfIfNeeded(string possibleRtf)
    {
      return ConvertFromRtfIfNeeded(_richTextBox.Value, possibleRtf);
    }

    /// <summary>
    /// Convert from possible RTF to Text if possible, using the given RichTextBox.
    /// </summary>
    internal static string ConvertFromRtfIfNeeded(RichTextBox rtb, string possibleRtf)
    {
      // Text without '{' cannot be RTF, so it is returned unchanged, including null and
      // whitespace.
      if (string.IsNullOrWhiteSpace(possibleRtf) || possibleRtf.Contains('{') == false)
        return possibleRtf;

      // If parsing the RTF fails, the input is returned unchanged, as plain text.
      try
      {
        rtb.Rtf = possibleRtf;
        possibleRtf = rtb.Text;
      }
      catch
      {
        return possibleRtf;
      }

      return possibleRtf;
    }
  }
}
