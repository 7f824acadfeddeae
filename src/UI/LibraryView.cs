/*
 * Presents the game client's state and any running transfer, driven by the app's properties and
 * its change notifications. Button clicks start App operations without awaiting them; the app then
 * raises "client", "transfer", "play" or "session", and Changed refreshes the card through
 * UpdateClient and the transfer panel through UpdateTransfer. UpdateClient derives labels and
 * enabled buttons from App.Client and App.IsBusy. UpdateTransfer shows the panel only during
 * install, verify, repair and uninstall operations and fills it from App.Transfer and App.Paused.
 * Fields remember the last state, chip and icons drawn, so these are rebuilt only when their value
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Bibliothèque: the game client card (state, versions, folder, install/update, verify, repair,
/// uninstall) and, while an operation runs, the transfer panel with its progress and controls.
/// </summary>
internal sealed class LibraryView : View
{
    // Client card.
    private readonly Border _stateChip = new();
    /// <summary>
    /// The version and folder texts start empty; UpdateClient fills them from the app.
    /// </summary>
    private readonly LocalizedText _installed = Ui.Mono("", 14, Theme.Ink, FontWeights.SemiBold);
    private readonly LocalizedText _published = Ui.Mono("", 14, Theme.Ink, FontWeights.SemiBold);
    private readonly LocalizedText _folder = Ui.Raw("", 12.5, Theme.InkDim, font: Theme.Mono);
    private readonly FxButton _change = new("Changer…", ButtonKind.Secondary, Icons.Folder, 34, 12.5);
    private readonly FxButton _main = new("Installer le jeu", ButtonKind.Primary, Icons.Download, 46, 15) { MinWidth = 200 };
    private readonly FxButton _verify = new("Vérifier les fichiers", ButtonKind.Secondary, Icons.Check, 40);
    private readonly FxButton _repair = new("Réparer", ButtonKind.Secondary, Icons.Wrench, 40);
    private readonly FxButton _uninstall = new("Désinstaller le client", ButtonKind.Danger, null, 40);

    // Transfer panel.
    private readonly Card _transfer = new() { Padding = new Thickness(24, 20, 24, 20) };
    private readonly LocalizedText _opTitle = Ui.Display("", 20, Theme.Ink);
    private readonly Border _phaseChip = new();
    private readonly LocalizedText _message = Ui.Text("", 13, Theme.InkDim);
    private readonly ProgressBarFx _bar = new() { Height = 10 };
    private readonly LocalizedText _percent = Ui.Mono("", 13, Theme.Ink, FontWeights.SemiBold);
    private readonly LocalizedText _amounts = Ui.Text("", 12, Theme.InkMute);
    private readonly LocalizedText _speed = Ui.Text("", 12, Theme.InkMute);
    private readonly FxButton _pause = new("Pause", ButtonKind.Secondary, Icons.Pause, 36);
    private readonly FxButton _cancel = new("Annuler", ButtonKind.Ghost, Icons.Close, 36);
    /// <summary>
    /// True from the moment the panel is shown until it starts hiding; it flips before the
    /// fade-out, so an operation starting mid-fade can stop the pending collapse.
    /// </summary>
    private bool _transferShown;
    /// <summary>
    /// Last client state drawn in the chip; UpdateClient compares against it to skip rebuilding the
    /// chip.
    /// </summary>
    private ClientState _shownState;
    /// <summary>
    /// Icons currently set on the main and pause buttons; SetIcon is called only when the wanted
    /// icon differs.
    /// </summary>
    private string? _mainIcon = Icons.Download, _pauseIcon = Icons.Pause;

    public LibraryView(LauncherApp app, INavigator nav) : base(app, nav)
    {
        _change.Click += (_, _) => _ = App.ChangeClientFolderAsync();
        _main.Click += (_, _) => OnMain();
        // Verify and Repair call the same method, passing false and true respectively.
        _verify.Click += (_, _) => _ = App.VerifyAsync(false);
        _repair.Click += (_, _) => _ = App.VerifyAsync(true);
        _uninstall.Click += (_, _) => _ = App.UninstallClientAsync();
        // A single button toggles: it resumes when the app reports a pause, and pauses otherwise.
        _pause.Click += (_, _) => { if (App.Paused) App.ResumeTransfer(); else App.PauseTransfer(); };
        _cancel.Click += (_, _) => App.CancelOperation();

        // The transfer panel is built before the page is assembled, and the two updates then set
        // the starting state of the card and panel.
        BuildTransfer();
        var page = Ui.VStack(ClientCard(), Ui.M(_transfer, 0, 18, 0, 0));
        Children.Add(Scroller(page, new Thickness(30, 6, 30, 30)));
        UpdateClient();
        UpdateTransfer();
    }

    public override string Title => "Bibliothèque";

    protected override void Changed(string what)
    {
        // IsBusy follows the operation, which any of these notifications may have changed.
        if (what is "client" or "transfer" or "play" or "session") UpdateClient();
        // The transfer panel depends only on the client and transfer notifications.
        if (what is "client" or "transfer") UpdateTransfer();
    }

    // ---------------------------------------------------------------- client card

    private Card ClientCard()
    {
        var tile = new Border
        {
            Width = 54, Height = 54, CornerRadius = new CornerRadius(14), Background = Theme.EmberGradient,
            Child = Ui.Align(Icons.Make(Icons.Crown, Brushes.White, 26, 1.6), HorizontalAlignment.Center, VerticalAlignment.Center),
        };
        var head = Ui.Columns(Ui.Auto, Ui.Star(), Ui.Auto);
        head.Children.Add(tile);
        head.Children.Add(Ui.At(Ui.Align(Ui.M(Ui.VStack(
            Ui.Display("Client du jeu", 22, Theme.Ink),
            Ui.Text("Pré-saison 3 · client PS3 authentique", 12.5, Theme.InkMute)), 16, 0, 0, 0),
            HorizontalAlignment.Left, VerticalAlignment.Center), 0, 1));
        head.Children.Add(Ui.At(Ui.Align(_stateChip, HorizontalAlignment.Right, VerticalAlignment.Center), 0, 2));

        var versions = Ui.Columns(Ui.Star(), Ui.Px(12), Ui.Star());
        versions.Children.Add(Fact("Version installée", _installed));
        versions.Children.Add(Ui.At(Fact("Version publiée", _published), 0, 2));

        var open = new FxButton("Ouvrir le dossier", ButtonKind.Secondary, Icons.External, 34, 12.5);
        // ClientDir is read at click time, so the button follows a folder change.
        open.Click += (_, _) => PageKit.OpenFolder(GameFiles.ClientDir);
        // Long paths are cut with an ellipsis; UpdateClient puts the full path in the tooltip.
        _folder.TextTrimming = TextTrimming.CharacterEllipsis;
        var folder = Ui.Columns(Ui.Star(), Ui.Auto, Ui.Auto);
        folder.Children.Add(Ui.Align(Ui.VStack(Ui.Text("Dossier d'installation", 11.5, Theme.InkMute, FontWeights.SemiBold), Ui.M(_folder, 0, 5, 12, 0)),
            HorizontalAlignment.Stretch, VerticalAlignment.Center));
        folder.Children.Add(Ui.At(_change, 0, 1));
        folder.Children.Add(Ui.At(Ui.M(open, 8, 0, 0, 0), 0, 2));
        var folderBox = new Border
        {
            Background = Theme.White04, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12), Padding = new Thickness(14, 11, 12, 11), Child = folder,
        };

        var actions = Ui.Columns(Ui.Auto, Ui.Auto, Ui.Auto, Ui.Star(), Ui.Auto);
        actions.Children.Add(_main);
        actions.Children.Add(Ui.At(Ui.M(Ui.Align(_verify, HorizontalAlignment.Left, VerticalAlignment.Center), 12, 0, 0, 0), 0, 1));
        actions.Children.Add(Ui.At(Ui.M(Ui.Align(_repair, HorizontalAlignment.Left, VerticalAlignment.Center), 8, 0, 0, 0), 0, 2));
        actions.Children.Add(Ui.At(Ui.Align(_uninstall, HorizontalAlignment.Right, VerticalAlignment.Center), 0, 4));

        var card = new Card { Padding = new Thickness(24, 22, 24, 22) };
        card.Child = Ui.VStack(head, Ui.M(versions, 0, 20, 0, 0), Ui.M(folderBox, 0, 12, 0, 0), Ui.M(actions, 0, 20, 0, 0));
        Anim.Rise(card, 0, 12, 480);
        return card;
    }

    private static Border Fact(string label, FrameworkElement value) => new()
    {
        Background = Theme.White04, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(12), Padding = new Thickness(14, 11, 14, 12),
        Child = Ui.VStack(Ui.Text(label, 11.5, Theme.InkMute, FontWeights.SemiBold), Ui.M(value, 0, 5, 0, 0)),
    };

    private void UpdateClient()
    {
        var client = App.Client;
        // The chip is rebuilt only when the state changed, or when it has no child yet; without
        // the null check, a first state equal to the enum's default value would leave the chip
        // empty.
        if (client != _shownState || _stateChip.Child is null)
        {
            _shownState = client;
            var (label, color) = PageKit.Describe(client);
            _stateChip.Child = Chip(label, color, Theme.White04, Theme.Line, 12);
        }
        // A missing version is shown as an em dash.
        _installed.Text = App.InstalledVersion ?? "—";
        _published.Text = App.PublishedVersion ?? "—";
        _folder.Text = GameFiles.ClientDir;
        _folder.ToolTip = GameFiles.ClientDir;

        var (text, icon) = PageKit.MainAction(client);
        _main.Text = text;
        // The assignment inside the call records the new icon in the same step as it is set.
        if (icon != _mainIcon) _main.SetIcon(_mainIcon = icon);

        // While any operation runs, every action is disabled. Verify, Repair and Uninstall also
        // need an installed client (Ready or UpdateAvailable), and the main button stays off
        // during Checking.
        var idle = !App.IsBusy;
        var installed = client is ClientState.Ready or ClientState.UpdateAvailable;
        _main.IsEnabled = idle && client != ClientState.Checking;
        _verify.IsEnabled = _repair.IsEnabled = _uninstall.IsEnabled = idle && installed;
        _change.IsEnabled = idle;
    }

    private void OnMain()
    {
        // The conditions are checked again at click time, since the state may change after the
        // buttons were enabled: Ready plays, and any other state except Checking installs or
        // updates.
        if (App.IsBusy) return;
        if (App.Client == ClientState.Ready) _ = App.PlayAsync();
        else if (App.Client != ClientState.Checking) _ = App.InstallOrUpdateAsync();
    }

    // ---------------------------------------------------------------- transfer panel

    private void BuildTransfer()
    {
        var head = Ui.Columns(Ui.Star(), Ui.Auto);
        head.Children.Add(_opTitle);
        head.Children.Add(Ui.At(Ui.Align(_phaseChip, HorizontalAlignment.Right, VerticalAlignment.Center), 0, 1));

        var bar = Ui.Columns(Ui.Star(), Ui.Auto);
        bar.Children.Add(Ui.Align(_bar, HorizontalAlignment.Stretch, VerticalAlignment.Center));
        bar.Children.Add(Ui.At(Ui.M(_percent, 14, 0, 0, 0), 0, 1));

        var figures = Ui.Columns(Ui.Star(), Ui.Auto);
        figures.Children.Add(_amounts);
        figures.Children.Add(Ui.At(_speed, 0, 1));

        _message.TextTrimming = TextTrimming.CharacterEllipsis;
        var buttons = Ui.Align(Ui.HStack(_pause, Ui.M(_cancel, 8, 0, 0, 0)), HorizontalAlignment.Right, VerticalAlignment.Center);
        _transfer.Child = Ui.VStack(head, Ui.M(_message, 0, 8, 0, 0), Ui.M(bar, 0, 16, 0, 0), Ui.M(figures, 0, 10, 0, 0), Ui.M(buttons, 0, 16, 0, 0));
        // The panel starts collapsed; UpdateTransfer reveals it.
        _transfer.Visibility = Visibility.Collapsed;
    }

    private void UpdateTransfer()
    {
        var op = App.Op;
        // Any operation outside the four transfer kinds hides the panel, for example once an
        // operation ends.
        if (!IsTransferOp(op))
        {
            // Already hidden: nothing to do, so repeated notifications do not restart the fade.
            if (!_transferShown) return;
            _transferShown = false;
            Anim.Fade(_transfer, 0, 200, 0, () =>
            {
                // An operation started during the fade keeps the panel.
                if (_transferShown) return;
                _transfer.Visibility = Visibility.Collapsed;
                // The bar is reset only after the panel has collapsed at the end of the fade.
                _bar.Reset();
            });
            return;
        }
        if (!_transferShown)
        {
            _transferShown = true;
            _transfer.Visibility = Visibility.Visible;
            Anim.Rise(_transfer, 0, 10, 360);
        }

        var t = App.Transfer;
        var paused = App.Paused;
        // Installing falls to the default arm, since IsTransferOp lets only the four transfer
        // kinds reach this point.
        _opTitle.Text = op switch
        {
            Operation.Verifying => "Vérification",
            Operation.Repairing => "Réparation",
            Operation.Uninstalling => "Désinstallation",
            _ => "Installation",
        };
        // A pause reported by App.Paused overrides whatever phase the transfer reports, and a null
        // transfer reads as preparation.
        var phase = paused ? "En pause" : t?.Phase switch
        {
            TransferPhase.Analyzing => "Analyse",
            TransferPhase.Downloading => "Téléchargement",
            TransferPhase.Verifying => "Vérification",
            TransferPhase.Extracting => "Extraction",
            TransferPhase.Installing => "Installation",
            TransferPhase.Cleaning => "Nettoyage",
            TransferPhase.Done => "Terminé",
            TransferPhase.Uninstalling => "Désinstallation",
            TransferPhase.Paused => "En pause",
            _ => "Préparation",
        };
        _phaseChip.Child = Chip(phase, paused ? Theme.Gold : Theme.EmberHi, Theme.WithAlpha(paused ? Theme.GoldColor : Theme.EmberColor, 26), Theme.Line);
        _message.Text = paused ? "Téléchargement en pause" : t?.Message ?? "Préparation…";

        // The bar is indeterminate unless the transfer reports a determinate fraction, but it
        // stays still while paused.
        _bar.Indeterminate = t is not { Determinate: true } && !paused;
        if (t is { Determinate: true })
        {
            _bar.SetFraction(t.Fraction);
            // Fraction is scaled by 100 and rounded; for example, 0.437 shows as "44 %".
            _percent.Text = $"{t.Fraction * 100:0} %";
            _amounts.Text = $"{Fmt.Size(t.BytesDone)} / {Fmt.Size(t.BytesTotal)} · {t.FilesDone}/{t.FilesTotal} fichiers";
        }
        else
        {
            _percent.Text = "";
            // Without byte figures, the file count is still shown when known, for example "3/12
            // fichiers", and nothing otherwise.
            _amounts.Text = t is { FilesTotal: > 0 } ? $"{t.FilesDone}/{t.FilesTotal} fichiers" : "";
        }
        // Speed and time left appear only during an unpaused download with a positive rate.
        _speed.Text = !paused && t is { Phase: TransferPhase.Downloading, BytesPerSecond: > 0 }
            ? $"{Fmt.Speed(t.BytesPerSecond)} · {Fmt.Eta(t.Eta)}"
            : "";

        // Pause only makes sense while files are read or downloaded; the deletions of an
        // uninstall run to their end once started.
        _pause.Visibility = op == Operation.Uninstalling ? Visibility.Collapsed : Visibility.Visible;
        _pause.Text = paused ? "Reprendre" : "Pause";
        var pauseIcon = paused ? Icons.Play : Icons.Pause;
        if (pauseIcon != _pauseIcon) _pause.SetIcon(_pauseIcon = pauseIcon);
        // Cancel is disabled once the transfer reports the uninstall phase.
        _cancel.IsEnabled = t?.Phase != TransferPhase.Uninstalling;
    }

    /// <summary>
    /// Operations that bring up the transfer panel; every other operation leaves it hidden.
    /// </summary>
    private static bool IsTransferOp(Operation op) =>
        op is Operation.Installing or Operation.Verifying or Operation.Repairing or Operation.Uninstalling;
}
