/*
 * Pill-shaped on/off switch whose white knob slides across a track colored by state. The
 * constructor shows the initial state without animation; a click, Space or Enter flips it with
 * animation and raises Toggled, while setting IsOn animates but raises nothing.
 */
namespace ZALRATEC.Next.UI;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>切替トグル (トラック46×26, 球20, Back.easeOut 240ms)。</summary>
internal sealed class FxToggle : Border
{
    private readonly TranslateTransform _slide = new();
    private readonly Border _knob;
    private readonly SolidColorBrush _track = new(Theme.LineHiColor);
    private bool _on;
    public event Action<bool>? Toggled;

    public FxToggle(bool initial)
    {
        Width = 46; Height = 26; CornerRadius = new CornerRadius(13);
        Background = _track; Cursor = Cursors.Hand; Focusable = true;
        FocusVisualStyle = null;
        _knob = new Border {
            Width = 20, Height = 20, CornerRadius = new CornerRadius(10),
            Background = Brushes.White,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 0, 0),
            RenderTransform = _slide,
            Effect = new DropShadowEffect { BlurRadius = 6, ShadowDepth = 1, Opacity = 0.4, Color = Colors.Black },
        };
        Child = _knob;
        _on = initial;
        Apply(false);
        MouseLeftButtonUp += (_, _) => Flip();
        KeyDown += (_, e) => { if (e.Key is Key.Space or Key.Enter) { Flip(); e.Handled = true; } };
    }

    /// <summary>
    /// Animates even if the value is unchanged, and never raises Toggled.
    /// </summary>
    public bool IsOn { get => _on; set { _on = value; Apply(true); } }

    private void Flip()
    {
        _on = !_on;
        Apply(true);
        Toggled?.Invoke(_on);
    }

    private void Apply(bool animate)
    {
        // Travel is 46 track minus 20 knob minus 3 margin on each side, which is 20, so when on
        // the knob sits at 23, 3 from the right edge.
        var x = _on ? 20 : 0;
        var c = _on ? Theme.EmberColor : Theme.LineHiColor;
        // Direct assignment, used at construction so no animation plays when the control first
        // appears.
        if (!animate) { _slide.X = x; _track.Color = c; return; }
        Anim.To(_slide, TranslateTransform.XProperty, x, 240, 0, Anim.Back);
        Anim.ColorTo(_track, c, 200);
    }
}
