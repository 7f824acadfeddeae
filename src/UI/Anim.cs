using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Animation helpers. One-shot animations hold their end value; with animations turned off the
/// end value is set at once and completion callbacks still run. Looping clocks belong to a
/// <see cref="LoopGroup"/>, which pauses them when they are not wanted.
/// </summary>
internal static class Anim
{
    private static bool _suspended;

    /// <summary>
    /// False when the user asked for reduced motion.
    /// </summary>
    public static bool Enabled => !Settings.ReduceMotion;

    /// <summary>
    /// Set by the window while it is minimized or inactive; looping clocks pause meanwhile.
    /// </summary>
    public static bool Suspended
    {
        get => _suspended;
        set
        {
            if (_suspended == value) return;
            _suspended = value;
            LoopGroup.RecomputeAll();
        }
    }

    public static readonly IEasingFunction Expo = Frozen(new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 6 });
    public static readonly IEasingFunction Out = Frozen(new CubicEase { EasingMode = EasingMode.EaseOut });
    public static readonly IEasingFunction Back = Frozen(new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.35 });
    public static readonly IEasingFunction InOut = Frozen(new SineEase { EasingMode = EasingMode.EaseInOut });

    private static IEasingFunction Frozen(EasingFunctionBase easing)
    {
        // Frozen easings can be shared by every animation.
        easing.Freeze();
        return easing;
    }

    private static Duration Ms(double ms) => new(TimeSpan.FromMilliseconds(Math.Max(0, ms)));

    /// <summary>
    /// Animates a double property from its current value to <paramref name="to"/>.
    /// </summary>
    public static void To(IAnimatable target, DependencyProperty property, double to, double ms, double delay = 0,
        IEasingFunction? easing = null, Action? done = null)
    {
        if (!Enabled || (ms <= 0 && delay <= 0))
        {
            // The held animation would otherwise override the local value.
            target.BeginAnimation(property, null);
            ((DependencyObject)target).SetValue(property, to);
            done?.Invoke();
            return;
        }
        var animation = new DoubleAnimation(to, Ms(ms))
        {
            BeginTime = TimeSpan.FromMilliseconds(Math.Max(0, delay)),
            EasingFunction = easing ?? Out,
        };
        if (done != null) animation.Completed += (_, _) => done();
        target.BeginAnimation(property, animation);
    }

    public static void Fade(UIElement element, double to, double ms, double delay = 0, Action? done = null)
        => To(element, UIElement.OpacityProperty, to, ms, delay, Out, done);

    /// <summary>
    /// Animates the colour of a brush. The brush must not be frozen (not a Theme brush).
    /// </summary>
    public static void ColorTo(SolidColorBrush brush, Color to, double ms)
    {
        if (!Enabled || ms <= 0)
        {
            brush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            brush.Color = to;
            return;
        }
        brush.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation(to, Ms(ms)) { EasingFunction = Out });
    }

    /// <summary>
    /// Breathes the opacity between <paramref name="to"/> and <paramref name="from"/>, one full
    /// cycle per <paramref name="ms"/>. At rest (animations off) the element shows
    /// <paramref name="to"/>. The loop stops when the element is unloaded.
    /// </summary>
    public static AnimationClock Pulse(UIElement element, double from, double to, double ms, LoopGroup? group = null)
    {
        // Time zero is the "to" value, so a clock held at zero leaves the element fully lit.
        var clock = Loop(element, UIElement.OpacityProperty,
            new DoubleAnimation(to, from, Ms(ms / 2)) { AutoReverse = true, EasingFunction = InOut }, group);
        if (element is FrameworkElement fe)
        {
            void Unloaded(object sender, RoutedEventArgs e)
            {
                fe.Unloaded -= Unloaded;
                StopLoop(fe, UIElement.OpacityProperty, clock);
            }
            fe.Unloaded += Unloaded;
        }
        return clock;
    }

    /// <summary>
    /// Entrance: fades the element in while it slides up by <paramref name="offset"/> pixels.
    /// </summary>
    public static void Rise(UIElement element, double delay, double offset, double ms)
    {
        if (element.RenderTransform is not TranslateTransform move || move.IsFrozen)
            element.RenderTransform = move = new TranslateTransform();
        if (!Enabled)
        {
            To(element, UIElement.OpacityProperty, 1, 0);
            To(move, TranslateTransform.YProperty, 0, 0);
            return;
        }
        // The start values are set locally first, so nothing shows during the delay.
        element.BeginAnimation(UIElement.OpacityProperty, null);
        element.Opacity = 0;
        move.BeginAnimation(TranslateTransform.YProperty, null);
        move.Y = offset;
        To(element, UIElement.OpacityProperty, 1, ms, delay, Out);
        To(move, TranslateTransform.YProperty, 0, ms, delay, Expo);
    }

    /// <summary>
    /// Turns the element around its centre, one turn per <paramref name="ms"/>.
    /// </summary>
    public static AnimationClock Spin(UIElement element, double ms)
    {
        element.RenderTransformOrigin = new Point(0.5, 0.5);
        var rotate = new RotateTransform();
        element.RenderTransform = rotate;
        return Loop(rotate, RotateTransform.AngleProperty, new DoubleAnimation(0, 360, Ms(ms)));
    }

    /// <summary>
    /// Repeats the animation forever on the property. Without a group the loop belongs to the
    /// default group, which is always active. Stop it with <see cref="StopLoop"/> or
    /// <see cref="StopClock"/>.
    /// </summary>
    public static AnimationClock Loop(IAnimatable target, DependencyProperty property, AnimationTimeline animation,
        LoopGroup? group = null)
    {
        animation.RepeatBehavior = RepeatBehavior.Forever;
        var clock = animation.CreateClock();
        target.ApplyAnimationClock(property, clock);
        (group ?? LoopGroup.Default).Add(clock);
        return clock;
    }

    /// <summary>
    /// Stops a clock; its property goes back to the base value. Null is ignored.
    /// </summary>
    public static void StopClock(AnimationClock? clock)
    {
        if (clock == null) return;
        LoopGroup.Forget(clock);
        clock.Controller?.Stop();
    }

    /// <summary>
    /// Stops a loop and detaches every clock from the property.
    /// </summary>
    public static void StopLoop(IAnimatable target, DependencyProperty property, AnimationClock? clock)
    {
        StopClock(clock);
        target.ApplyAnimationClock(property, null);
    }
}

/// <summary>
/// A set of looping clocks that run only while the group is active, animations are enabled and
/// the window is not suspended. A view pauses its loops when it is hidden.
/// </summary>
internal sealed class LoopGroup
{
    private static readonly List<WeakReference<LoopGroup>> Groups = [];

    /// <summary>
    /// Holds loops started without a group.
    /// </summary>
    internal static readonly LoopGroup Default = new();

    private readonly List<Entry> _clocks = [];
    private bool _active = true;

    public LoopGroup()
    {
        Groups.RemoveAll(g => !g.TryGetTarget(out _));
        Groups.Add(new WeakReference<LoopGroup>(this));
    }

    public bool Active
    {
        get => _active;
        set
        {
            if (_active == value) return;
            _active = value;
            Recompute();
        }
    }

    private bool Running => _active && Anim.Enabled && !Anim.Suspended;

    /// <summary>
    /// Pauses or resumes every group's clocks after a change of the motion setting, the
    /// suspension or a group's activity.
    /// </summary>
    public static void RecomputeAll()
    {
        foreach (var group in Live()) group.Recompute();
    }

    internal void Add(AnimationClock clock)
    {
        _clocks.RemoveAll(e => !e.Clock.TryGetTarget(out _));
        var entry = new Entry(new WeakReference<AnimationClock>(clock));
        _clocks.Add(entry);
        Apply(entry, Running);
    }

    internal static void Forget(AnimationClock clock)
    {
        foreach (var group in Live())
            group._clocks.RemoveAll(e => !e.Clock.TryGetTarget(out var c) || ReferenceEquals(c, clock));
    }

    private static List<LoopGroup> Live()
    {
        var live = new List<LoopGroup>();
        foreach (var weak in Groups)
            if (weak.TryGetTarget(out var group)) live.Add(group);
        return live;
    }

    private void Recompute()
    {
        var run = Running;
        foreach (var entry in _clocks.ToArray()) Apply(entry, run);
    }

    private static void Apply(Entry entry, bool run)
    {
        if (!entry.Clock.TryGetTarget(out var clock) || clock.Controller is not { } controller) return;
        if (run)
        {
            if (entry.Paused) controller.Resume();
            entry.Paused = false;
            entry.Rested = false;
            return;
        }
        if (!entry.Paused) controller.Pause();
        entry.Paused = true;
        // With animations turned off the loop rests on its first frame rather than wherever it
        // was paused.
        if (!Anim.Enabled && !entry.Rested)
        {
            controller.Seek(TimeSpan.Zero, TimeSeekOrigin.BeginTime);
            entry.Rested = true;
        }
    }

    private sealed class Entry(WeakReference<AnimationClock> clock)
    {
        public WeakReference<AnimationClock> Clock { get; } = clock;
        public bool Paused { get; set; }
        public bool Rested { get; set; }
    }
}
