using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZALRATEC.Next.UI;

/// <summary>One top-level destination inside the shell, or a full-screen drilldown pushed over it.
/// Subclasses override the small template-method shims (Title/TitleStrong/Changed/Activated/
/// Deactivated) and navigate through the INavigator handed in at construction.</summary>
internal abstract class View : Grid
{
    /// <summary>
    /// These are fixed at construction. The view subscribes to App.Changed in the constructor and
    /// never unsubscribes.
    /// </summary>
    protected readonly LauncherApp App;
    protected readonly INavigator Nav;
    protected readonly LoopGroup Loops = new();

    protected View(LauncherApp app, INavigator nav)
    {
        App = app;
        Nav = nav;
        // Loops start paused. Only Activated resumes them, so a view that is built but not yet
        // shown runs no background work.
        Loops.Active = false;
        // Marshal to the UI thread ourselves: Changed can fire on a background worker thread.
        app.Changed += OnAppChanged;
    }

    public abstract string Title { get; }

    /// <summary>Second half of the window title — a pushed review names what it's reviewing
    /// ("Launcher — Charte maternelle"). Null for top-level panes.</summary>
    public virtual string TitleStrong => null;

    protected abstract void Changed(string what);

    /// <summary>True while this view is the shell's current destination. Async/background results
    /// check it so a tab switched away mid-flight lands silently instead of repainting over the
    /// next tab's pane.</summary>
    public bool IsCurrent { get; private set; }

    /// <summary>Called after the shell flips this view's host visible. Resumes loops.</summary>
    public virtual void Activated() { IsCurrent = true; Loops.Active = true; }

    /// <summary>Called just before the shell hides this view's host. Pauses loops.</summary>
    public virtual void Deactivated() { IsCurrent = false; Loops.Active = false; }

    private void OnAppChanged(string what)
    {
        // Changed may be raised on a background thread, and WPF elements may be touched only from
        // the thread that owns their Dispatcher. Re-posting the same call with BeginInvoke queues
        // it without blocking the raising thread, so Changed always runs on the UI thread.
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(() => OnAppChanged(what)); return; }
        Changed(what);
    }

    #region Shared building blocks

    protected static ScrollViewer Scroller(UIElement content, Thickness? padding = null) =>
        new()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = content,
            Padding = padding ?? new Thickness(0),
            CanContentScroll = false, // pixel smooth, not item snapped
        };

    protected static TextBlock SectionTitle(string text) =>
        Ui.M(Ui.Text(text, 14, Theme.InkDim, FontWeights.SemiBold), 2, 0, 0, 10);

    protected static Border Chip(string text, Brush foreground = null, Brush background = null, Brush border = null, double size = 11.5) =>
        new()
        {
            Background = background ?? Theme.White08,
            BorderBrush = border ?? Brushes.Transparent,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(9, 3, 9, 4),
            Child = Ui.Text(text, size, foreground ?? Theme.InkDim, FontWeights.SemiBold, null, false, TextAlignment.Left),
            VerticalAlignment = VerticalAlignment.Center,
        };

    /// <summary>Track-the-element rounded clip. Padding on the Border doesn't clip children
    /// (WPF draws under the border), and the window has no rounded corner to inherit — without an
    /// explicit geometry clip the lift view's thumbnail visibly overshoots its own frame.</summary>
    public static void RoundClip(FrameworkElement element, double radius)
    {
        // The clip is a fixed rectangle in pixels and does not scale with the element, so it must
        // be rebuilt on every size change. Before the first layout pass ActualWidth and
        // ActualHeight are 0, which gives an empty clip until SizeChanged fires.
        void Apply() => element.Clip = new System.Windows.Media.RectangleGeometry(
            new Rect(0, 0, element.ActualWidth, element.ActualHeight), radius, radius);
        // The handler captures the element and is never removed, so every call to RoundClip on the
        // same element adds another handler.
        element.SizeChanged += (_, _) => Apply();
        Apply();
    }

    /// <summary>
    /// The action is optional. When it is null, the stack holds only the icon disc, the title and
    /// the text.
    /// </summary>
    protected static FrameworkElement EmptyState(string icon, string title, string text, FxButton action = null)
    {
        StackPanel stack = new()
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 40, 0, 40),
            MaxWidth = 420,
            Children =
            {
                new Border
                {
                    // A CornerRadius of half the 76 size turns the border into a circle.
                    Width = 76, Height = 76, CornerRadius = new CornerRadius(38),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Background = Theme.White04, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
                    Child = Ui.Align(Icons.Make(icon, Theme.InkMute, 30, 1.6, false), HorizontalAlignment.Center, VerticalAlignment.Center),
                },
                Ui.Align(Ui.M(Ui.Display(title, 20, Theme.Ink, null), 0, 18, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Center),
                Ui.M(Ui.Text(text, 13, Theme.InkDim, null, null, true, TextAlignment.Center), 0, 8, 0, 0),
            },
        };
        if (action is not null)
        {
            stack.Children.Add(Ui.Align(Ui.M(action, 0, 18, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Center));
        }
        return stack;
    }

    protected static FrameworkElement ErrorState(Core.LauncherError error, Action retry)
    {
        FxButton button = new("Réessayer", ButtonKind.Secondary, Icons.Refresh, 38, 13);
        button.Click += (_, _) => retry();
        // The hint is appended on its own line, so each line is localized on its own, and only when
        // it is non-null. An empty hint still adds an empty line.
        FrameworkElement state = EmptyState(Icons.Warning, error.Title, error.Message + (error.Hint is null ? "" : "\n" + error.Hint), button);
        // EmptyState always returns a StackPanel, so this check only guards the cast. The code
        // line is added after the retry button, which places it last in the stack.
        if (state is StackPanel stack)
        {
            stack.Children.Add(Ui.Align(Ui.M(Ui.Mono(error.Code, 11, Theme.InkMute), 0, 12, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Center));
        }
        return state;
    }

    #endregion
}
