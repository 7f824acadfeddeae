/*
 * Apply folds two inputs, IsSelected and IsMouseOver, into the look of this sidebar button.
 * Setting IsSelected calls it, and so do mouse enter and leave; it recolours icon and label and
 * animates the plate. Page records which page the entry stands for. A gold ring over the content
 * fades in on keyboard focus and out when focus is lost.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZALRATEC.Next.UI;

/// <summary>
/// One sidebar entry: icon and label on a plate that lights on hover and when selected. The
/// ember indicator beside it belongs to the window.
/// </summary>
internal sealed class NavItem : Button
{
    /// <summary>
    /// The plate is white at alpha 0, 12 or 22 out of 255, so it is transparent at rest and a
    /// selected item reads brighter than a hovered one.
    /// </summary>
    private static readonly Color Rest = Color.FromArgb(0, 255, 255, 255);
    private static readonly Color Hover = Color.FromArgb(12, 255, 255, 255);
    private static readonly Color Selected = Color.FromArgb(22, 255, 255, 255);

    private readonly SolidColorBrush _plate = new(Rest);
    private readonly Border _ring;
    private readonly Icon _icon;
    private readonly LocalizedText _label;
    private bool _selected;

    public NavItem(Page page, string text, string icon)
    {
        Page = page;
        Template = FxButton.Bare;
        Height = 40;
        Cursor = Cursors.Hand;
        // The default focus rectangle is switched off; _ring stands in for it.
        FocusVisualStyle = null;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        AutomationProperties.SetName(this, L.T(text));

        _icon = Icons.Make(icon, Theme.InkMute, 18, 1.7);
        _label = Ui.Text(text, 13.5, Theme.InkDim, FontWeights.Medium);
        _label.VerticalAlignment = VerticalAlignment.Center;
        var row = Ui.HStack(Ui.M(_icon, 0, 0, 12, 0), _label);
        row.VerticalAlignment = VerticalAlignment.Center;
        row.Margin = new Thickness(14, 0, 10, 0);

        // The ring is the last grid child, so it draws over the plate and the row. It ignores hit
        // testing and starts at opacity 0.
        _ring = new Border
        {
            CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1.5),
            BorderBrush = Theme.WithAlpha(Theme.GoldColor, 200), Opacity = 0, IsHitTestVisible = false,
        };
        Content = new Grid
        {
            Children =
            {
                new Border { CornerRadius = new CornerRadius(10), Background = _plate },
                row,
                _ring,
            },
        };
    }

    public Page Page { get; }

    public bool IsSelected
    {
        get => _selected;
        set
        {
            // Setting the same value returns early, so Apply and its colour animation do not
            // restart.
            if (_selected == value) return;
            _selected = value;
            Apply();
        }
    }

    private void Apply()
    {
        // Selected outranks hover and hover outranks rest, so a selected item stays lit when the
        // mouse leaves. The label is full ink when either holds.
        _icon.Color = _selected ? Theme.EmberHi : IsMouseOver ? Theme.InkDim : Theme.InkMute;
        _label.Foreground = _selected || IsMouseOver ? Theme.Ink : Theme.InkDim;
        _label.FontWeight = _selected ? FontWeights.SemiBold : FontWeights.Medium;
        Anim.ColorTo(_plate, _selected ? Selected : IsMouseOver ? Hover : Rest, 160);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        Apply();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        Apply();
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // As on FxButton, the ring marks keyboard focus only.
        if (InputManager.Current.MostRecentInputDevice is KeyboardDevice) Anim.Fade(_ring, 1, 120);
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        // Unlike the fade-in, losing focus hides the ring whatever device caused it.
        Anim.Fade(_ring, 0, 120);
    }
}
