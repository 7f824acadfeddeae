/*
 * Shows text through the launcher's localizer: coercion on Text replaces the assigned string with
 * its translation unless Translate is false, and coercion on FontFamily swaps in the CJK face when
 * the resulting text holds a CJK character. While loaded, each Localizer.Changed re-runs both
 * coercions.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZALRATEC.Next.UI;

/// <summary>
/// A text block that re-translates itself when the launcher language changes.
/// </summary>
internal sealed class LocalizedText : TextBlock
{
    /// <summary>
    /// Read inside the Text coercion; changing it alone does not re-run that coercion.
    /// </summary>
    public bool Translate { get; set; } = true;

    /// <summary>
    /// Any text that contains CJK characters is shown in the CJK body face.
    /// </summary>
    private static readonly FontFamily Chinese = new("Microsoft YaHei UI, Microsoft YaHei, Segoe UI");

    static LocalizedText()
    {
        // Coercion keeps the assigned string as the base value, so each re-coercion translates the
        // source string again rather than the previous translation.
        TextProperty.OverrideMetadata(typeof(LocalizedText), new FrameworkPropertyMetadata(
            string.Empty,
            FrameworkPropertyMetadataOptions.Inherits,
            (obj, _) => obj.CoerceValue(FontFamilyProperty),
            (obj, value) => ((LocalizedText)obj).Translate ? Core.Localizer.Localize((string)value) : value));

        // Text here is the translated value, so a translation into Chinese switches the face even
        // when the source string was Latin.
        FontFamilyProperty.OverrideMetadata(typeof(LocalizedText), new FrameworkPropertyMetadata(
            Theme.Body,
            FrameworkPropertyMetadataOptions.Inherits,
            null,
            (obj, value) => ((LocalizedText)obj).Text.Any(IsCjk) ? Chinese : value));
    }

    public LocalizedText()
    {
        Loaded += (_, _) =>
        {
            Core.Localizer.Changed += Refresh;
            Refresh();
        };
        // Unsubscribing on Unloaded stops Localizer.Changed from referencing detached blocks; the
        // refresh on Loaded catches changes made meanwhile.
        Unloaded += (_, _) => Core.Localizer.Changed -= Refresh;
    }

    /// <summary>
    /// Covers ideographs from U+3400 to U+9FFF; kana below and Hangul syllables above fall outside.
    /// </summary>
    private static bool IsCjk(char c) => c >= '\u3400' && c <= '\u9FFF';

    private void Refresh()
    {
        // Text is coerced first so the font check sees the new translation.
        CoerceValue(TextProperty);
        CoerceValue(FontFamilyProperty);
    }
}
