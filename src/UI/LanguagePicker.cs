using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Three-way switch between French, English and Simplified Chinese in the title bar. A choice goes
/// through L.Select, which saves it and re-translates the interface.
/// </summary>
internal sealed class LanguagePicker : Border
{
    private static readonly (string Code, string Label)[] Languages = [("fr", "FR"), ("en", "EN"), ("zh-CN", "中文")];

    private readonly List<(string Code, Border Plate, LocalizedText Label)> _options = [];

    public LanguagePicker()
    {
        Height = 30;
        VerticalAlignment = VerticalAlignment.Center;
        Background = Theme.White04;
        BorderBrush = Theme.Line;
        BorderThickness = new Thickness(1);
        CornerRadius = new CornerRadius(15);
        Padding = new Thickness(2);
        ToolTip = Ui.Text("Langue du launcher", 12);
        AutomationProperties.SetName(this, L.T("Langue du launcher"));
        // The picker sits in the caption band; without this WindowChrome would take its clicks
        // as window drags.
        WindowChrome.SetIsHitTestVisibleInChrome(this, true);

        var row = Ui.HStack();
        foreach (var (code, label) in Languages)
        {
            var text = Ui.Raw(label, 11.5, Theme.InkMute, FontWeights.SemiBold);
            var plate = new Border
            {
                CornerRadius = new CornerRadius(12), Padding = new Thickness(9, 0, 9, 0),
                Child = Ui.Align(text, HorizontalAlignment.Center, VerticalAlignment.Center),
            };
            var option = new Button
            {
                Template = FxButton.Bare, Content = plate, Cursor = Cursors.Hand, FocusVisualStyle = null,
            };
            AutomationProperties.SetName(option, label);
            option.Click += (_, _) => L.Select(code);
            option.MouseEnter += (_, _) => Refresh();
            option.MouseLeave += (_, _) => Refresh();
            option.GotKeyboardFocus += (_, _) => Refresh();
            option.LostKeyboardFocus += (_, _) => Refresh();
            row.Children.Add(option);
            _options.Add((code, plate, text));
        }
        Child = row;

        // Subscribed only while loaded, so the static event does not keep a closed window alive.
        Loaded += (_, _) => { L.Changed += Refresh; Refresh(); };
        Unloaded += (_, _) => L.Changed -= Refresh;
        Refresh();
    }

    private void Refresh()
    {
        foreach (var (code, plate, label) in _options)
        {
            var selected = code == L.Language;
            var hot = plate.Parent is UIElement { IsMouseOver: true } || plate.Parent is UIElement { IsKeyboardFocused: true };
            plate.Background = selected ? Theme.White12 : hot ? Theme.White04 : Theme.Transparent;
            label.Foreground = selected ? Theme.Ink : hot ? Theme.InkDim : Theme.InkMute;
        }
    }
}
