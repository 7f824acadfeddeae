using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace ZALRATEC.Next.UI;

/// <summary>
/// The overlay that holds one modal dialog at a time over a dimmed frame. The scrim swallows the
/// mouse, and keyboard focus cycles inside the dialog.
/// </summary>
internal sealed class ModalHost : Grid
{
    private readonly Border _slot;
    private readonly ScaleTransform _zoom = new(1, 1);
    private Action? _cancel;
    private bool _dismissible;
    private int _generation;
    private IInputElement? _restoreFocus;

    public ModalHost()
    {
        Visibility = Visibility.Collapsed;
        Background = Theme.Scrim;
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Cycle);
        KeyboardNavigation.SetControlTabNavigation(this, KeyboardNavigationMode.Cycle);
        KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Contained);
        _slot = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = _zoom,
        };
        Children.Add(_slot);
    }

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Shows the content, replacing any dialog already open. <paramref name="cancel"/> runs once
    /// when this content leaves the host by any path (Hide, Escape, or a newer dialog), so a
    /// caller can end pending work there. A dismissible dialog closes with Escape.
    /// </summary>
    public void Show(UIElement content, bool dismissible, Action? cancel = null)
    {
        var previous = _cancel;
        if (!IsOpen) _restoreFocus = Keyboard.FocusedElement;
        IsOpen = true;
        _generation++;
        _dismissible = dismissible;
        _cancel = cancel;
        _slot.Child = content;

        if (Visibility != Visibility.Visible)
        {
            Visibility = Visibility.Visible;
            BeginAnimation(OpacityProperty, null);
            Opacity = 0;
        }
        Anim.Fade(this, 1, 170);
        _zoom.BeginAnimation(ScaleTransform.ScaleXProperty, null);
        _zoom.BeginAnimation(ScaleTransform.ScaleYProperty, null);
        _zoom.ScaleX = _zoom.ScaleY = 0.965;
        Anim.To(_zoom, ScaleTransform.ScaleXProperty, 1, 300, 0, Anim.Expo);
        Anim.To(_zoom, ScaleTransform.ScaleYProperty, 1, 300, 0, Anim.Expo);

        // The replaced dialog was not answered: its cancel runs after the new one is in place.
        previous?.Invoke();
        // The content is measured and focusable only after layout.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(EnsureFocus));
    }

    /// <summary>
    /// Closes the dialog (if any) and runs its cancel callback.
    /// </summary>
    public void Hide()
    {
        if (!IsOpen) return;
        IsOpen = false;
        var cancel = _cancel;
        _cancel = null;
        var generation = ++_generation;
        Anim.Fade(this, 0, 150, 0, () =>
        {
            // A dialog shown during the fade keeps the host.
            if (generation != _generation) return;
            Visibility = Visibility.Collapsed;
            _slot.Child = null;
        });
        if (_restoreFocus is UIElement { IsVisible: true } previous) previous.Focus();
        _restoreFocus = null;
        cancel?.Invoke();
    }

    /// <summary>
    /// Moves keyboard focus into the dialog when it is elsewhere, so keys never reach the page
    /// behind it.
    /// </summary>
    public void EnsureFocus()
    {
        if (!IsOpen || IsKeyboardFocusWithin) return;
        if (!MoveFocus(new TraversalRequest(FocusNavigationDirection.First)))
        {
            // A dialog without focusable parts still takes the keys through the host itself.
            Focusable = true;
            FocusVisualStyle = null;
            Focus();
        }
    }

    /// <summary>
    /// Escape closes a dismissible dialog. Returns true when the key was used.
    /// </summary>
    public bool HandleKey(KeyEventArgs e)
    {
        if (!IsOpen || e.Key != Key.Escape || !_dismissible) return false;
        e.Handled = true;
        Hide();
        return true;
    }
}

/// <summary>
/// Stack of short notices in the bottom-right corner. Each hides itself after a few seconds
/// (longer with an action or for an error) and stays while the pointer is over it.
/// </summary>
internal sealed class ToastHost : StackPanel
{
    private const int MaxVisible = 3;

    public ToastHost()
    {
        // No background: clicks beside the toasts reach the window below.
        HorizontalAlignment = HorizontalAlignment.Right;
        VerticalAlignment = VerticalAlignment.Bottom;
        Margin = new Thickness(0, 0, 24, 22);
        Width = 360;
    }

    public void Show(ToastKind kind, string title, string? message = null, string? code = null,
        Action? action = null, string? actionLabel = null)
    {
        var (accent, icon) = kind switch
        {
            ToastKind.Success => (Theme.Ok, Icons.Check),
            ToastKind.Warning => (Theme.Gold, Icons.Warning),
            ToastKind.Error => (Theme.Err, Icons.Warning),
            _ => (Theme.Info, Icons.Info),
        };
        var timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(action != null || kind == ToastKind.Error ? 9 : 5),
        };

        var text = Ui.VStack(Ui.Text(title, 13.5, Theme.Ink, FontWeights.SemiBold, wrap: true));
        if (!string.IsNullOrWhiteSpace(message))
            text.Children.Add(Ui.M(Ui.Text(message, 12.5, Theme.InkDim, wrap: true), 0, 3, 0, 0));
        if (!string.IsNullOrWhiteSpace(code))
            text.Children.Add(Ui.M(Ui.Mono(code, 11, Theme.InkMute), 0, 5, 0, 0));

        var badge = new Border
        {
            Width = 30, Height = 30, CornerRadius = new CornerRadius(15), VerticalAlignment = VerticalAlignment.Top,
            Background = Theme.WithAlpha(((SolidColorBrush)accent).Color, 34),
            Child = Ui.Align(Icons.Make(icon, accent, 16, 2), HorizontalAlignment.Center, VerticalAlignment.Center),
        };
        var close = new FxButton("", ButtonKind.Ghost, Icons.Close, 26, 11)
        {
            Width = 26, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(6, -2, -4, 0),
        };
        System.Windows.Automation.AutomationProperties.SetName(close, L.T("Fermer"));

        var row = Ui.Columns(Ui.Auto, Ui.Star(), Ui.Auto);
        row.Children.Add(Ui.At(Ui.M(badge, 0, 0, 12, 0), 0, 0));
        row.Children.Add(Ui.At(text, 0, 1));
        row.Children.Add(Ui.At(close, 0, 2));

        var toast = new Card(14)
        {
            Background = Theme.CardHi, BorderBrush = Theme.LineHi, Padding = new Thickness(14, 13, 12, 14),
            Margin = new Thickness(0, 10, 0, 0),
            Effect = new DropShadowEffect { Color = Colors.Black, BlurRadius = 24, ShadowDepth = 6, Opacity = 0.5 },
        };
        var body = Ui.VStack(row);
        if (action != null)
        {
            var button = new FxButton(actionLabel ?? "Voir", ButtonKind.Secondary, height: 32, fontSize: 12.5)
            {
                HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(42, 10, 0, 0),
            };
            button.Click += (_, _) => { Dismiss(toast, timer); action(); };
            body.Children.Add(button);
        }
        toast.Child = body;

        close.Click += (_, _) => Dismiss(toast, timer);
        timer.Tick += (_, _) => Dismiss(toast, timer);
        toast.MouseEnter += (_, _) => timer.Stop();
        toast.MouseLeave += (_, _) => { if (Children.Contains(toast)) timer.Start(); };

        Children.Add(toast);
        // The oldest toasts make room; newest sits at the bottom.
        while (Children.Count > MaxVisible) Children.RemoveAt(0);
        Anim.Rise(toast, 0, 14, 320);
        timer.Start();
    }

    private void Dismiss(FrameworkElement toast, DispatcherTimer timer)
    {
        timer.Stop();
        if (!Children.Contains(toast) || !toast.IsHitTestVisible) return;
        toast.IsHitTestVisible = false;
        Anim.Fade(toast, 0, 200, 0, () => Children.Remove(toast));
    }
}
