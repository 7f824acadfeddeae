/*
 * Builds a button whose look comes entirely from its content: an outer grid stacks the plate
 * (_root) and a focus ring, and the plate holds an optional sheen, a white hover wash and a
 * centred icon-and-label row. The kind chooses the brushes and label style, and only Primary gets
 * the sweeping sheen and the ember glow. Mouse and focus overrides animate the wash, glow, ring
 * and a press scale on the plate. IsBusy swaps the icon slot for a spinning glyph and blocks
 * clicks, and _iconData remembers the requested icon so it can be restored afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Shape = System.Windows.Shapes.Shape;

namespace ZALRATEC.Next.UI;

/// <summary>
/// The workhorse control: ring + sweeping sheen + hover wash and an ember glow.
/// Reads as a physical plate that presses in when engaged.
/// </summary>
internal sealed class FxButton : Button
{
    private readonly ButtonKind _kind;
    private readonly Border _root;
    private readonly Border _hover;
    private readonly Border _ring;
    private readonly Grid _row;
    private readonly TextBlock _label;
    private readonly DropShadowEffect _glow;
    private readonly Rectangle _sheen;
    /// <summary>
    /// Holds whatever occupies column 0 of the row: the requested icon or, while busy, the spinner.
    /// </summary>
    private Icon _icon;
    private bool _busy;
    /// <summary>
    /// These clocks are kept so the sheen loop and the spinner can be stopped before being
    /// replaced.
    /// </summary>
    private AnimationClock _sheenClock;
    private AnimationClock _spinClock;
    private string _iconData;
    private readonly bool _iconOnly;
    // Press - scales the plate; the sheen rides along.
    private readonly ScaleTransform _scale = new(1, 1);
    /// <summary>
    /// The sheen loop animates this X offset, which is applied after the sheen's skew.
    /// </summary>
    private readonly TranslateTransform _sheenMove = new();

    public FxButton(string text, ButtonKind kind = ButtonKind.Secondary, string icon = null, double height = 40, double fontSize = 0)
    {
        _kind = kind;
        // The bare template keeps only a ContentPresenter, so none of Button's default chrome
        // draws and the visuals come from Content alone.
        Template = Bare;
        Height = height;
        Cursor = Cursors.Hand;
        FocusVisualStyle = null;
        Focusable = true;
        Padding = new Thickness(0);
        // Whole-pixel bodies: the plate is a filled border on a translucent
        // window, and a fractional edge bleeds into the Backdrop as a shadow.
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;

        var radius = new CornerRadius(kind == ButtonKind.Primary ? 11 : 10);
        _root = new Border
        {
            CornerRadius = radius,
            Background = kind switch
            {
                ButtonKind.Primary => Theme.EmberGradient,
                ButtonKind.Secondary => Theme.CardGradient,
                ButtonKind.Danger => Theme.WithAlpha(Theme.ErrColor, 28),
                _ => Theme.Transparent
            },
            BorderThickness = new Thickness(kind == ButtonKind.Ghost ? 0 : 1),
            // A primary plate is a lit bevel, top-left catching the window's
            // own light and the bottom shaded - not a flat tinted border.
            BorderBrush = kind switch
            {
                ButtonKind.Primary => Theme.Gradient(0, 0, 0, 1, (0, Color.FromArgb(120, 255, 255, 255)), (1, Color.FromArgb(24, 255, 255, 255))),
                ButtonKind.Danger => Theme.WithAlpha(Theme.ErrColor, 90),
                _ => Theme.Line
            },
            ClipToBounds = true,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = _scale
        };
        _hover = new Border { CornerRadius = radius, Background = Brushes.White, Opacity = 0, IsHitTestVisible = false };
        // The ring extends 1 pixel beyond the plate. It is excluded from hit testing so it never
        // catches the mouse.
        _ring = new Border { CornerRadius = radius, BorderThickness = new Thickness(2), BorderBrush = Theme.WithAlpha(Theme.GoldColor, 230), Opacity = 0, IsHitTestVisible = false, Margin = new Thickness(-1) };
        // Primary labels are upper-cased in the display face at 15 by default. Other kinds use 13,
        // and red for Danger.
        _label = kind == ButtonKind.Primary
            ? Ui.Display(text.ToUpperInvariant(), fontSize > 0 ? fontSize : 15, Brushes.White, FontWeights.SemiBold)
            : Ui.Text(text, fontSize > 0 ? fontSize : 13, kind == ButtonKind.Danger ? Theme.Err : Theme.Ink, FontWeights.SemiBold, null, false, TextAlignment.Left);
        _label.TextTrimming = TextTrimming.CharacterEllipsis;
        // The second column is reset to Auto just below, so the row sizes to its content and stays
        // centred.
        _row = Ui.Columns(Ui.Auto, Ui.Star());
        _row.HorizontalAlignment = HorizontalAlignment.Center;
        _row.VerticalAlignment = VerticalAlignment.Center;
        _row.ColumnDefinitions[1].Width = Ui.Auto;
        // An empty text gives a bare icon with no side margins and no gap after it. This must be
        // set before SetIcon, which reads it.
        _iconOnly = text.Length == 0;
        _row.Margin = _iconOnly ? new Thickness(0) : new Thickness(18, 0, 18, 0);
        Ui.At(_label, 0, 1);
        _row.Children.Add(_label);
        if (icon != null)
            SetIcon(icon);

        var body = new Grid();
        // Only Primary creates the sheen and glow. In the other kinds these fields stay null,
        // which the later checks rely on.
        if (kind == ButtonKind.Primary)
        {
            _sheen = new Rectangle
            {
                Width = 64,
                Fill = Theme.Gradient(0, 0, 1, 0, (0, Color.FromArgb(0, 255, 255, 255)), (0.5, Color.FromArgb(70, 255, 255, 255)), (1, Color.FromArgb(0, 255, 255, 255))),
                RenderTransform = new TransformGroup { Children = { new SkewTransform(-20, 0), _sheenMove } },
                HorizontalAlignment = HorizontalAlignment.Left,
                IsHitTestVisible = false,
                Opacity = 0
            };
            // Children are added in order, so the sheen lies under the hover wash, and the label
            // row is on top.
            body.Children.Add(_sheen);
            _glow = new DropShadowEffect { Color = Theme.EmberColor, BlurRadius = 26, ShadowDepth = 0, Opacity = 0.34 };
            // The effect sits on the button itself rather than on the clipped plate, so the glow
            // can spread outside the corners.
            Effect = _glow;
        }
        body.Children.Add(_hover);
        body.Children.Add(_row);
        _root.Child = body;

        var layers = new Grid();
        layers.Children.Add(_root);
        layers.Children.Add(_ring);

        Content = layers;
        IsEnabledChanged += (_, _) => Opacity = IsEnabled ? 1 : 0.45;
        Loaded += (_, _) => StartSheen();
        Unloaded += (_, _) => StopSheen();
        // The sheen's travel distance follows width.
        SizeChanged += (_, _) => { if (IsLoaded) StartSheen(); };
    }

    /// <summary>
    /// The setter upper-cases Primary text to match what the constructor does.
    /// </summary>
    public string Text { get => _label.Text; set => _label.Text = _kind == ButtonKind.Primary ? value.ToUpperInvariant() : value; }

    /// <summary>Replaces the leading icon, e.g. a status glyph swapped on change.</summary>
    public void SetIcon(string data)
    {
        // The data is kept even when null, so leaving the busy state can restore it. While busy
        // the spinner keeps the icon's slot.
        _iconData = data;
        // While busy, only _iconData changes. The spinner stays until IsBusy is cleared.
        if (_busy)
            return;
        if (_icon != null)
            _row.Children.Remove(_icon);
        _icon = null;
        if (data == null)
            return;
        var brush = _kind switch { ButtonKind.Primary => Brushes.White, ButtonKind.Danger => Theme.Err, _ => Theme.InkDim };
        // The icon is 20 on Primary and 17 otherwise.
        _icon = Icons.Make(data, brush, _kind == ButtonKind.Primary ? 20 : 17, 1.8, data == Icons.Play);
        // A 9-pixel gap separates the icon from the label unless the button is icon-only.
        _icon.Margin = new Thickness(0, 0, _iconOnly ? 0 : 9, 0);
        Ui.At(_icon, 0);
        _row.Children.Add(_icon);
    }

    public bool IsBusy
    {
        get => _busy;
        set
        {
            if (_busy == value)
                return;
            _busy = value;
            // A busy button ignores the mouse, and OnClick drops Space and Enter, so it cannot be
            // clicked again while it works.
            IsHitTestVisible = !value;
            // Any running spin clock is stopped on every change, so entering busy twice can never
            // leave two spinners turning.
            Anim.StopClock(_spinClock);
            _spinClock = null;
            if (value)
            {
                if (_icon != null)
                    _row.Children.Remove(_icon);
                // The spinner takes column 0 without touching _iconData, which lets the else
                // branch restore the original icon through SetIcon.
                var spinner = Icons.Make(Icons.Refresh, _kind == ButtonKind.Primary ? Brushes.White : Theme.InkDim, 18, 1.8, false);
                spinner.Margin = new Thickness(0, 0, 9, 0);
                Ui.At(spinner, 0);
                _icon = spinner;
                _row.Children.Add(spinner);
                _spinClock = Anim.Spin(spinner, 1100);
            }
            else
            {
                SetIcon(_iconData);
            }
        }
    }

    protected override void OnClick()
    {
        if (!_busy)
            base.OnClick();
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        if (!IsEnabled)
            return;
        // The hover wash is white, at 0.14 on Primary and 0.07 otherwise. A disabled button gets
        // none, but leaving always fades it out.
        Anim.Fade(_hover, _kind == ButtonKind.Primary ? 0.14 : 0.07, 140, 0);
        if (_glow != null)
            Anim.To(_glow, DropShadowEffect.OpacityProperty, 0.68, 200, 0);
        if (_kind == ButtonKind.Secondary)
            _root.BorderBrush = Theme.LineHi;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        Anim.Fade(_hover, 0, 200, 0);
        if (_glow != null)
            Anim.To(_glow, DropShadowEffect.OpacityProperty, 0.34, 260, 0);
        if (_kind == ButtonKind.Secondary)
            _root.BorderBrush = Theme.Line;
        // Releasing the press on leave keeps the plate from staying shrunk when the pointer is
        // dragged off while held.
        Press(false);
    }

    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonDown(e);
        // Preview events are used so the press follows the mouse even when a child handles the
        // button events.
        Press(true);
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);
        Press(false);
    }

    private void Press(bool down)
    {
        // Pressing shrinks the plate to 97.2%, about 5.6 pixels on a 200-pixel-wide plate. It goes
        // in over 80 ms and returns over 220 ms with the Back easing.
        var s = down ? 0.972 : 1;
        Anim.To(_scale, ScaleTransform.ScaleXProperty, s, down ? 80 : 220, 0, down ? Anim.Out : Anim.Back);
        Anim.To(_scale, ScaleTransform.ScaleYProperty, s, down ? 80 : 220, 0, down ? Anim.Out : Anim.Back);
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        // The ring appears only when the keyboard brought the focus, so clicking does not show it.
        if (InputManager.Current.MostRecentInputDevice is KeyboardDevice)
            Anim.Fade(_ring, 1, 120, 0);
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        Anim.Fade(_ring, 0, 120, 0);
    }

    private void StartSheen()
    {
        StopSheen();
        // Stopping first keeps a resize restart from stacking loops. Nothing runs on non-primary
        // kinds, when animation is off, or below a width of 40.
        if (_sheen == null || !Anim.Enabled || ActualWidth < 40)
            return;
        _sheen.Opacity = 1;
        // Each 5.2 s cycle jumps to -90, left of the plate, sweeps to width + 40 in 1.15 s, then
        // waits off the right edge. For a 200-wide button that is -90 to 240.
        var travel = ActualWidth;
        var loop = new DoubleAnimationUsingKeyFrames { Duration = new Duration(TimeSpan.FromSeconds(5.2)) };
        loop.KeyFrames.Add(new DiscreteDoubleKeyFrame(-90, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        loop.KeyFrames.Add(new EasingDoubleKeyFrame(travel + 40, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.15)), Anim.InOut));
        loop.KeyFrames.Add(new DiscreteDoubleKeyFrame(travel + 40, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(5.2))));
        _sheenClock = Anim.Loop(_sheenMove, TranslateTransform.XProperty, loop);
    }

    private void StopSheen()
    {
        // The clock is dropped once stopped, so a later StartSheen begins fresh.
        Anim.StopLoop(_sheenMove, TranslateTransform.XProperty, _sheenClock);
        _sheenClock = null;
    }

    /// <summary>
    /// The template is parsed once and shared by every FxButton.
    /// </summary>
    internal static readonly ControlTemplate Bare = (ControlTemplate)XamlReader.Parse("<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'><ContentPresenter/></ControlTemplate>");
}
