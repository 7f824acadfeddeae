/*
 * Draws a rounded progress track in OnRender. The track holds either a fill whose width follows
 * Fraction or, when Indeterminate is set, a single bar sliding across it. SetFraction tweens
 * Fraction and Reset clears it. Phase loops from 0 to 1 on a clock started at Loaded and stopped
 * at Unloaded. Both properties are registered with AffectsRender, so each animation tick redraws.
 * Phase drives both the indeterminate sweep and the shine moving across the determinate fill.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Custom progress bar. The fill tweens to the displayed fraction;
/// indeterminate mode sweeps one moving bar clipped to the track.
/// </summary>
internal sealed class ProgressBarFx : FrameworkElement
{
    /// <summary>
    /// AffectsRender makes every change of Fraction, including each tick of the tween started by
    /// SetFraction, schedule a new OnRender pass.
    /// </summary>
    public static readonly DependencyProperty FractionProperty = DependencyProperty.Register(
        nameof(Fraction), typeof(double), typeof(ProgressBarFx),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty PhaseProperty = DependencyProperty.Register(
        nameof(Phase), typeof(double), typeof(ProgressBarFx),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    private static readonly Brush Track = Theme.White08;

    private static readonly Brush Shine = Theme.Gradient(0, 0, 1, 0,
        (0.0, Color.FromArgb(0, 255, 255, 255)),
        (0.5, Color.FromArgb(120, 255, 255, 255)),
        (1.0, Color.FromArgb(0, 255, 255, 255)));

    /// <summary>
    /// Glow drawn at the leading edge of the fill, fading from an opaque warm centre to a
    /// transparent rim.
    /// </summary>
    private static readonly Brush Head = Theme.Radial(
        Color.FromArgb(210, 255, 170, 90), Color.FromArgb(0, 255, 106, 43), 0.5, 0.5, 0.5);

    /// <summary>
    /// Clock driving Phase. It is set back to null on Unloaded so that StartPhase can create a new
    /// one when the control is loaded again.
    /// </summary>
    private AnimationClock? _phaseClock;
    private bool _indeterminate;

    public ProgressBarFx()
    {
        Height = 8;
        IsHitTestVisible = false;
        Loaded += (_, _) => StartPhase();
        Unloaded += (_, _) => { Anim.StopClock(_phaseClock); _phaseClock = null; };
    }

    public double Fraction
    {
        get => (double)GetValue(FractionProperty);
        set => SetValue(FractionProperty, value);
    }

    // Kept as a DependencyProperty: a custom DP cannot be animated with a
    // value-less DoubleAnimation (it would snap to default(double) = 0 and
    // freeze the indeterminate bar), and rendering then runs on the animation
    // clock rather than per-frame invalidation.
    public double Phase
    {
        get => (double)GetValue(PhaseProperty);
        set => SetValue(PhaseProperty, value);
    }

    public bool Indeterminate
    {
        get => _indeterminate;
        // Indeterminate is a plain field rather than a dependency property, so the redraw has to
        // be requested explicitly here.
        set { _indeterminate = value; InvalidateVisual(); }
    }

    /// <summary>Animate the fill toward a 0–1 value.</summary>
    public void SetFraction(double value, int ms = 260)
    {
        // The target is clamped to 0–1 before animating. OnRender clamps again because Fraction
        // can also be assigned directly.
        Anim.To(this, FractionProperty, Math.Clamp(value, 0, 1), ms, easing: Anim.Out);
    }

    public void Reset()
    {
        // The animation must be removed first: while it holds FractionProperty, the local value
        // assigned next would stay hidden behind the animated value.
        BeginAnimation(FractionProperty, null);
        Fraction = 0;
    }

    private void StartPhase()
    {
        // Loaded can fire more than once, and this guard keeps a second loop from starting on top
        // of a running clock.
        if (_phaseClock is not null) return;
        var loop = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(1.7)));
        _phaseClock = Anim.Loop(this, PhaseProperty, loop, null);
    }

    protected override void OnRender(DrawingContext dc)
    {
        var width = ActualWidth;
        var height = ActualHeight;
        // Before layout has given the element a size there is nothing to draw.
        if (width <= 0 || height <= 0) return;
        var radius = height / 2;
        var whole = new Rect(0, 0, width, height);
        dc.DrawRoundedRectangle(Track, null, whole, radius, radius);

        if (_indeterminate)
        {
            var sweep = width * 0.32;
            // The bar is 32% of the track wide and travels from fully off the left edge to fully
            // off the right. With width 200, sweep is 64 and travel runs from -64 at Phase 0 to
            // 200 at Phase 1.
            var travel = -sweep + Phase * (width + sweep);
            // Clipping to the rounded track hides the parts of the moving bar that extend past
            // either end.
            dc.PushClip(new RectangleGeometry(whole, radius, radius));
            dc.DrawRoundedRectangle(Theme.EmberGradientH, null, new Rect(travel, 0, sweep, height), radius, radius);
            dc.Pop();
            return;
        }

        var fill = Math.Clamp(Fraction, 0, 1);
        if (fill <= 0.0001) return;
        // The fill is never narrower than its height, so it keeps a full pill shape. With height 8
        // and width 400, a fraction of 0.01 still draws 8 wide instead of 4.
        var fillWidth = Math.Max(height, width * fill);
        var rect = new Rect(0, 0, fillWidth, height);
        dc.DrawRoundedRectangle(Theme.EmberGradientH, null, rect, radius, radius);
        dc.PushClip(new RectangleGeometry(rect, radius, radius));
        var shineWidth = Math.Max(60, fillWidth * 0.3);
        // The shine is at least 60 wide. It sweeps from just left of the fill to just past its
        // right end in step with Phase, clipped to the fill.
        dc.DrawRectangle(Shine, null, new Rect(-shineWidth + Phase * (fillWidth + shineWidth), 0, shineWidth, height));
        dc.Pop();
        // The glow is centred one radius inside the fill's right end with radii of 2.4 heights, so
        // it spills well outside the bar.
        dc.DrawEllipse(Head, null, new Point(fillWidth - radius, radius), height * 2.4, height * 2.4);
    }
}
