/*
 * Holds shared fonts, control sizes and a background colour for option and configuration controls,
 * plus helpers that turn character counts into point sizes. All members are static and mutable, so
 * a change made anywhere affects every later reader.
 */
using System.Drawing;

namespace Obratia.Ico
{
  public static class LookAndFeel
  {
    public static string baseFontFamily = "Segoe UI";

    /// <summary>
    /// Each font is created once from baseFontFamily when the class is first used; changing
    /// baseFontFamily afterwards leaves these fonts unchanged.
    /// </summary>
    public static Font optionTextFont = new Font(baseFontFamily, 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
    public static Font optionLabelFont = new Font(baseFontFamily, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
    public static Font optionTitleFont = new Font(baseFontFamily, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
    public static Font optionGroupTitleFont = new Font(baseFontFamily, 8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));

    public static Font configurationGroupFont = new Font(baseFontFamily, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
    public static Font configurationGroupSelectedFont = new Font(baseFontFamily, 8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));

    public static Font configurationTabFont = new Font(baseFontFamily, 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

    public static int defaultWidthInChars = 29;
    public static int defaultHeightInChars = 0;
    public static int charWidthInPoints = 5;
    public static int charHeightInPoints = 12;

    public static int optionTextBoxHeight = 20;
    public static int optionLabelHeight = 14;
    public static int optionComboBoxHeight = 21;
    public static int optionTrackBarHeight = 30;
    public static int optionButtonHeight = 20;
    public static int optionCheckBoxWidth = 18;
    public static int optionCheckBoxHeight = 18;

    public static int horizontalPaddingCompensation = 8;

    public static int optionRowHeightMargin = 5;

    public static Color inspectorBackColor = Color.FromArgb(250, 250, 250);

    /// <summary>
    /// Adds a fixed padding to the character widths: the default 29 characters gives 8 + 5 × 29 =
    /// 153.
    /// </summary>
    public static int GetWidthInPoints(int widthInChars) { return horizontalPaddingCompensation + charWidthInPoints * widthInChars; }
    /// <summary>
    /// Has no padding term; the default height of 0 characters yields 0.
    /// </summary>
    public static int GetHeightInPoints(int heightInChars) { return charHeightInPoints * heightInChars; }
  }
}
