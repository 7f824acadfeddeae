using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Small element factories and fluent setters shared by every view. The setters return the
/// element they were given, so they nest inside object initialisers and Children.Add calls.
/// </summary>
internal static class Ui
{
    /// <summary>
    /// A text block that follows the launcher language. Pass the French source text.
    /// </summary>
    public static LocalizedText Text(string text, double size = 13, Brush? color = null, FontWeight? weight = null,
        FontFamily? font = null, bool wrap = false, TextAlignment align = TextAlignment.Left)
        => Make(true, text, size, color, weight, font, wrap, align);

    /// <summary>
    /// Same as <see cref="Text"/> but shown exactly as given: usernames, versions, server data.
    /// </summary>
    public static LocalizedText Raw(string text, double size = 13, Brush? color = null, FontWeight? weight = null,
        FontFamily? font = null, bool wrap = false, TextAlignment align = TextAlignment.Left)
        => Make(false, text, size, color, weight, font, wrap, align);

    /// <summary>
    /// Localized text in the monospace face, for codes, versions and figures.
    /// </summary>
    public static LocalizedText Mono(string text, double size = 12, Brush? color = null, FontWeight? weight = null)
        => Make(true, text, size, color, weight, Theme.Mono, false, TextAlignment.Left);

    /// <summary>
    /// Localized text in the display face. The default size and weight suit a dialog title.
    /// </summary>
    public static LocalizedText Display(string text, double size = 22, Brush? color = null, FontWeight? weight = null)
        => Make(true, text, size, color, weight ?? FontWeights.SemiBold, Theme.Display, false, TextAlignment.Left);

    private static LocalizedText Make(bool translate, string text, double size, Brush? color, FontWeight? weight,
        FontFamily? font, bool wrap, TextAlignment align)
    {
        // Translate must be set before Text: the text is coerced (translated) when it is assigned.
        var block = new LocalizedText { Translate = translate };
        block.Text = text ?? "";
        block.FontSize = size;
        block.Foreground = color ?? Theme.Ink;
        if (weight is { } w) block.FontWeight = w;
        if (font != null) block.FontFamily = font;
        block.TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
        block.TextAlignment = align;
        return block;
    }

    public static T M<T>(T element, double left, double top, double right, double bottom) where T : FrameworkElement
    {
        element.Margin = new Thickness(left, top, right, bottom);
        return element;
    }

    /// <summary>
    /// Places the element in a Grid cell.
    /// </summary>
    public static T At<T>(T element, int row, int column = 0) where T : UIElement
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
        return element;
    }

    public static T Align<T>(T element, HorizontalAlignment horizontal, VerticalAlignment vertical) where T : FrameworkElement
    {
        element.HorizontalAlignment = horizontal;
        element.VerticalAlignment = vertical;
        return element;
    }

    public static StackPanel HStack(params UIElement[] children) => Stack(Orientation.Horizontal, children);

    public static StackPanel VStack(params UIElement[] children) => Stack(Orientation.Vertical, children);

    private static StackPanel Stack(Orientation orientation, UIElement[] children)
    {
        var stack = new StackPanel { Orientation = orientation };
        foreach (var child in children) stack.Children.Add(child);
        return stack;
    }

    /// <summary>
    /// A one-row Grid with the given column widths.
    /// </summary>
    public static Grid Columns(params GridLength[] widths)
    {
        var grid = new Grid();
        foreach (var width in widths) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
        return grid;
    }

    public static GridLength Auto => GridLength.Auto;

    public static GridLength Star(double weight = 1) => new(weight, GridUnitType.Star);

    public static GridLength Px(double pixels) => new(pixels, GridUnitType.Pixel);

    /// <summary>
    /// A filled circle of the given diameter, such as a status light.
    /// </summary>
    public static Border Dot(Brush color, double size) => new()
    {
        Width = size, Height = size, CornerRadius = new CornerRadius(size / 2), Background = color,
        VerticalAlignment = VerticalAlignment.Center,
    };
}
