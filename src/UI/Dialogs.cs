using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// The modal dialogs of the shell: confirmation, error with its technical details, patch note.
/// </summary>
internal static class Dialogs
{
    private const string ChevronDown = "M6 9.5 12 15.5l6-6";
    private const string ChevronUp = "M6 14.5 12 8.5l6 6";

    /// <summary>
    /// Resolves to true only when the confirm button is used; Escape, the cancel button or a
    /// dialog replacing this one resolve to false.
    /// </summary>
    public static Task<bool> Confirm(ModalHost modal, string title, string message, string confirm,
        string cancel = "Annuler", string? detail = null, string icon = Icons.Download)
    {
        // Continuations run later, so an awaiting caller cannot re-enter the host mid-call.
        var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var yes = new FxButton(confirm, ButtonKind.Primary, height: 42);
        var no = new FxButton(cancel, ButtonKind.Ghost, height: 42);
        yes.Click += (_, _) => { answer.TrySetResult(true); modal.Hide(); };
        no.Click += (_, _) => modal.Hide();

        var stack = Ui.VStack(
            Header(icon, Theme.EmberColor, title),
            Ui.M(Ui.Text(message, 13.5, Theme.InkDim, wrap: true), 0, 14, 0, 0));
        if (!string.IsNullOrWhiteSpace(detail))
            stack.Children.Add(Ui.M(Box(Ui.Text(detail, 12.5, Theme.Ink, wrap: true)), 0, 14, 0, 0));
        stack.Children.Add(Footer(null, Ui.HStack(no, Ui.M(yes, 8, 0, 0, 0))));

        modal.Show(Frame(480, stack), true, () => answer.TrySetResult(false));
        return answer.Task;
    }

    /// <summary>
    /// Shows an error with its hint and code. Retry appears only with a retry action; the
    /// technical details hold the report line and the Detail text, with a copy button.
    /// </summary>
    public static void Error(ModalHost modal, LauncherError error, Action? retry, Action export, Action report)
    {
        var stack = Ui.VStack(
            Header(Icons.Warning, Theme.ErrColor, error.Title, error.Code),
            Ui.M(Ui.Text(error.Message, 13.5, Theme.Ink, wrap: true), 0, 14, 0, 0));
        if (!string.IsNullOrWhiteSpace(error.Hint))
        {
            var hint = Ui.Columns(Ui.Auto, Ui.Star());
            hint.Children.Add(Ui.At(Ui.M(Icons.Make(Icons.Info, Theme.Gold, 16, 1.8), 0, 1, 10, 0), 0, 0));
            hint.Children.Add(Ui.At(Ui.Text(error.Hint, 12.5, Theme.InkDim, wrap: true), 0, 1));
            stack.Children.Add(Ui.M(Box(hint), 0, 14, 0, 0));
        }

        // Technical details: collapsed at first, holding the text sent to support.
        var reportText = L.T(error.Report()) + (string.IsNullOrWhiteSpace(error.Detail) ? "" : "\n\n" + error.Detail);
        var viewer = new TextBox
        {
            Text = reportText, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 150,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = Theme.Bg, Foreground = Theme.InkDim, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
            Padding = new Thickness(10), FontFamily = Theme.Mono, FontSize = 11.5,
        };
        var copy = new FxButton("Copier le rapport", ButtonKind.Secondary, Icons.Copy, 32, 12.5)
        {
            HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 8, 0, 0),
        };
        copy.Click += (_, _) =>
        {
            // The clipboard can be held by another program; the copy is then simply not made.
            try { Clipboard.SetText(reportText); copy.Text = "Copié ✓"; }
            catch (Exception ex) { Log.Warn("copie du rapport impossible", ex); }
        };
        var details = Ui.VStack(viewer, copy);
        details.Margin = new Thickness(0, 8, 0, 0);
        details.Visibility = Visibility.Collapsed;
        var toggle = new FxButton("Détails techniques", ButtonKind.Ghost, ChevronDown, 30, 12.5)
        {
            HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(-12, 12, 0, 0),
        };
        toggle.Click += (_, _) =>
        {
            var open = details.Visibility != Visibility.Visible;
            details.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
            toggle.SetIcon(open ? ChevronUp : ChevronDown);
        };
        stack.Children.Add(toggle);
        stack.Children.Add(details);

        var exportButton = new FxButton("Exporter", ButtonKind.Secondary, Icons.Download, 40);
        exportButton.Click += (_, _) => export();
        var reportButton = new FxButton("Envoyer au support", ButtonKind.Secondary, Icons.External, 40)
        {
            Margin = new Thickness(8, 0, 0, 0),
        };
        // The support form replaces this dialog in the host.
        reportButton.Click += (_, _) => report();
        var close = new FxButton("Fermer", ButtonKind.Ghost, height: 40);
        close.Click += (_, _) => modal.Hide();
        var right = Ui.HStack(close);
        if (retry != null)
        {
            var again = new FxButton("Réessayer", ButtonKind.Primary, Icons.Refresh, 40, 14) { Margin = new Thickness(8, 0, 0, 0) };
            again.Click += (_, _) => { modal.Hide(); retry(); };
            right.Children.Add(again);
        }
        stack.Children.Add(Footer(Ui.HStack(exportButton, reportButton), right));

        modal.Show(Frame(640, stack), true);
    }

    /// <summary>
    /// Shows a patch note in full: kicker with the date, title, then the body, scrolled when long.
    /// </summary>
    public static void Note(ModalHost modal, PatchNote note)
    {
        var date = note.PublishedAt.ToLocalTime().ToString("D", L.Culture);
        var kicker = Ui.HStack(
            Ui.Text("Notes de patch", 12, Theme.EmberHi, FontWeights.SemiBold),
            Ui.Raw(" · " + date, 12, Theme.InkMute));
        var title = Ui.Display(note.Title, 26, Theme.Ink);
        title.TextWrapping = TextWrapping.Wrap;
        var body = Ui.Text(note.Body.Replace("\r\n", "\n").Trim(), 13.5, Theme.InkDim, wrap: true);
        body.LineHeight = 22;
        var scroll = new ScrollViewer
        {
            Content = body, MaxHeight = 360, Margin = new Thickness(0, 16, 0, 0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        var close = new FxButton("Fermer", ButtonKind.Secondary, height: 40);
        close.Click += (_, _) => modal.Hide();

        var stack = Ui.VStack(kicker, Ui.M(title, 0, 6, 0, 0),
            Ui.M(new Border { Height = 1, Background = Theme.Line }, 0, 16, 0, 0), scroll);
        stack.Children.Add(Footer(null, close));
        modal.Show(Frame(640, stack), true);
    }

    // ---------------------------------------------------------------- building blocks

    private static Card Frame(double width, UIElement content) => new(18)
    {
        Width = width, Padding = new Thickness(26, 24, 26, 22), Background = Theme.CardHi, BorderBrush = Theme.LineHi,
        Child = content,
    };

    /// <summary>
    /// Tinted icon disc, wrapped title and an optional error code on the right.
    /// </summary>
    private static Grid Header(string icon, Color tint, string title, string? code = null)
    {
        var disc = new Border
        {
            Width = 42, Height = 42, CornerRadius = new CornerRadius(21), VerticalAlignment = VerticalAlignment.Center,
            Background = Theme.WithAlpha(tint, 36), BorderBrush = Theme.WithAlpha(tint, 90), BorderThickness = new Thickness(1),
            Child = Ui.Align(Icons.Make(icon, Theme.WithAlpha(tint, 255), 20, 1.8), HorizontalAlignment.Center, VerticalAlignment.Center),
        };
        var text = Ui.Display(title, 22, Theme.Ink);
        text.TextWrapping = TextWrapping.Wrap;
        text.VerticalAlignment = VerticalAlignment.Center;
        var grid = Ui.Columns(Ui.Auto, Ui.Star(), Ui.Auto);
        grid.Children.Add(Ui.At(Ui.M(disc, 0, 0, 14, 0), 0, 0));
        grid.Children.Add(Ui.At(text, 0, 1));
        if (!string.IsNullOrEmpty(code))
        {
            var chip = new Border
            {
                Background = Theme.White08, CornerRadius = new CornerRadius(7), Padding = new Thickness(8, 3, 8, 4),
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0),
                Child = Ui.Mono(code, 11.5, Theme.InkDim),
            };
            grid.Children.Add(Ui.At(chip, 0, 2));
        }
        return grid;
    }

    /// <summary>
    /// A quiet framed panel for hints and details.
    /// </summary>
    private static Border Box(UIElement content) => new()
    {
        Background = Theme.White04, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(10), Padding = new Thickness(12, 10, 12, 11), Child = content,
    };

    /// <summary>
    /// Button row: optional secondary actions on the left, the answer buttons on the right.
    /// </summary>
    private static Grid Footer(UIElement? left, UIElement right)
    {
        var grid = Ui.Columns(Ui.Auto, Ui.Star(), Ui.Auto);
        grid.Margin = new Thickness(0, 22, 0, 0);
        if (left != null) grid.Children.Add(Ui.At(left, 0, 0));
        grid.Children.Add(Ui.At(right, 0, 2));
        return grid;
    }
}
