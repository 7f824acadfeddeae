/*
 * Builds the home page: a hero banner holding the Play button and its status line, then a
 * two-column row with the player's rank card and the latest patch notes. The constructor builds
 * the layout once, and Changed redraws only the part tied to each change key. UpdatePlay and
 * OnPlay read the same App state (Op, Client, Play, Transfer), so the button's label always
 * matches what a click will do. RenderRank and RenderNotes rebuild their card's whole child each
 * time, with skeletons while loading and a fallback when loading fails. PageKit holds helpers that
 * other pages share.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Accueil: the season banner with the Play button and its status, the rank card of the
/// signed-in player and the latest patch notes.
/// </summary>
internal sealed class HomeView : View
{
    private readonly FxButton _play = new("Jouer", ButtonKind.Primary, Icons.Play, 58, 19) { MinWidth = 240 };
    private readonly Border _playDot = Ui.Dot(Theme.InkMute, 8);
    private readonly LocalizedText _playStatus = Ui.Text("", 12.5, Theme.InkDim);
    private readonly LocalizedText _playAttempt = Ui.Text("", 12.5, Theme.Gold);
    /// <summary>
    /// The icon last given to the button. It starts as Play to match the icon the button is built
    /// with, so UpdatePlay calls SetIcon only when the icon really changes.
    /// </summary>
    private string? _playIcon = Icons.Play;
    private readonly Card _rank = new() { Padding = new Thickness(22, 20, 22, 20) };
    private readonly Card _news = new() { Padding = new Thickness(22, 20, 22, 16) };

    public HomeView(LauncherApp app, INavigator nav) : base(app, nav)
    {
        _play.Click += (_, _) => OnPlay();
        Anim.Pulse(_playDot, 0.45, 1, 1600, Loops);

        // Rank column at 1.15 star, an 18 px gap, then the notes at 1 star. _rank is added without
        // a position, so it takes the grid's default column 0.
        var columns = Ui.Columns(Ui.Star(1.15), Ui.Px(18), Ui.Star());
        columns.Children.Add(_rank);
        columns.Children.Add(Ui.At(_news, 0, 2));
        Children.Add(Scroller(Ui.VStack(Hero(), Ui.M(columns, 0, 18, 0, 0)), new Thickness(30, 6, 30, 30)));

        // Fills every part from the current state, so the page is complete before any change
        // notification arrives.
        UpdatePlay();
        RenderRank();
        RenderNotes();
    }

    public override string Title => "Bon retour,";

    /// <summary>
    /// Prefers the loaded profile's username, then the session account's, then nothing. The leading
    /// space separates it from Title.
    /// </summary>
    public override string TitleStrong => " " + (App.Profile.Value?.Username ?? App.Session?.Account.Username ?? "");

    protected override void Changed(string what)
    {
        switch (what)
        {
            // Any change to the client, play, transfer or session state can alter the button's
            // label, icon, enabled state or status line.
            case "client" or "play" or "transfer" or "session": UpdatePlay(); break;
            case "profile" or "leaderboard": RenderRank(); break;
            case "notes": RenderNotes(); break;
        }
    }

    // ---------------------------------------------------------------- banner and Play

    private FrameworkElement Hero()
    {
        var text = Ui.VStack(
            Ui.Align(Chip("Pré-saison 3 · battle royale", Theme.EmberHi, Theme.WithAlpha(Theme.EmberColor, 30), Theme.WithAlpha(Theme.EmberColor, 80)),
                HorizontalAlignment.Left, VerticalAlignment.Top),
            Ui.M(Ui.Display("CROWN OF THE KING", 40, Theme.Ink, FontWeights.Bold), 0, 12, 0, 0),
            Ui.M(Ui.Text("Le dernier survivant porte la couronne. Atterrissez, pillez, survivez — le classement se joue maintenant.",
                13.5, Theme.InkDim, wrap: true), 0, 6, 0, 0),
            Ui.M(Ui.HStack(Chip("SOLO"), Ui.M(Chip("150 JOUEURS MAX"), 8, 0, 0, 0), Ui.M(Chip("CARTE Z2"), 8, 0, 0, 0)), 0, 16, 0, 0));
        text.MaxWidth = 470;

        var status = Ui.HStack(Ui.M(_playDot, 0, 0, 9, 0), _playStatus, Ui.M(_playAttempt, 8, 0, 0, 0));
        var play = Ui.Align(Ui.VStack(_play, Ui.Align(Ui.M(status, 0, 12, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Top)),
            HorizontalAlignment.Right, VerticalAlignment.Bottom);

        // A grid without rows or columns stacks both children in one cell. The text is capped at
        // 470 px on the left and the Play block is pinned bottom-right, so they share the card
        // without a column split.
        var grid = new Grid { Children = { text, play } };
        var hero = new Card(16)
        {
            Padding = new Thickness(30, 28, 30, 26), MinHeight = 240, Child = grid,
            Background = Theme.Gradient(0, 0, 1, 1, (0, Theme.C("#2a140d")), (0.55, Theme.C("#151217")), (1, Theme.C("#101014"))),
        };
        Anim.Rise(hero, 0, 12, 480);
        return hero;
    }

    private void UpdatePlay()
    {
        var op = App.Op;
        var client = App.Client;
        // Launching and Playing override the label. Any other operation falls back to the label
        // and icon of the client state.
        var (text, icon) = op switch
        {
            Operation.Launching => ("Démarrage…", Icons.Play),
            Operation.Playing => ("En jeu", Icons.Play),
            _ => PageKit.MainAction(client),
        };
        _play.Text = text;
        // The spinner of a busy button holds the icon slot: the icon is swapped only when idle,
        // and only when it changes.
        _play.IsBusy = op == Operation.Launching;
        if (!_play.IsBusy && icon != _playIcon) _play.SetIcon(_playIcon = icon);
        // The `is` pattern binds before &&, so this reads (None or Launching) and not Checking.
        // The button is disabled while playing, during any other operation, and while versions are
        // being checked.
        _play.IsEnabled = op is Operation.None or Operation.Launching && client != ClientState.Checking;

        // Cleared first so the attempt counter shows only when the play branch below sets it
        // again.
        _playAttempt.Text = "";
        // Order of the status line: play progress, then any transfer, then the client state.
        // Example: Attempt 2 with MaxAttempts 3 shows "Tentative 2/3", and a first attempt shows
        // no counter. The dot turns green only in game.
        if (op is Operation.Launching or Operation.Playing && App.Play is { } play)
        {
            _playStatus.Text = play.Message;
            if (play.Attempt > 1) _playAttempt.Text = $"Tentative {play.Attempt}/{play.MaxAttempts}";
            _playDot.Background = play.Phase == PlayPhase.InGame ? Theme.Ok : Theme.Ember;
            return;
        }
        // Any other operation that has a transfer shows its message with the ember dot.
        if (op != Operation.None && App.Transfer is { } transfer)
        {
            _playStatus.Text = transfer.Message;
            _playDot.Background = Theme.Ember;
            return;
        }
        (_playStatus.Text, _playDot.Background) = client switch
        {
            ClientState.Ready => ($"Version {App.InstalledVersion} prête à jouer.", Theme.Ok),
            ClientState.UpdateAvailable => ($"Version {App.InstalledVersion} → {App.PublishedVersion}", Theme.Gold),
            ClientState.NotInstalled => ("Non installé", Theme.InkMute),
            ClientState.Checking => ("Vérification…", Theme.InkMute),
            _ => ("Versions indisponibles — vérifiez votre connexion", Theme.Err),
        };
    }

    private void OnPlay()
    {
        // A click during a running operation does nothing.
        if (App.IsBusy) return;
        // Checking has no case, so a click while versions are checked is ignored.
        switch (App.Client)
        {
            case ClientState.Ready:
                _ = App.PlayAsync();
                break;
            case ClientState.NotInstalled or ClientState.UpdateAvailable or ClientState.Unknown:
                // The transfer is followed on the library page.
                Nav.Go(Page.Library);
                // The install runs without being awaited; its progress reaches the page through
                // change notifications.
                _ = App.InstallOrUpdateAsync();
                break;
        }
    }

    // ---------------------------------------------------------------- rank card

    private void RenderRank()
    {
        var loadable = App.Profile;
        // No profile yet. A failed load shows the Unavailable panel; anything else shows skeletons
        // shaped like the card.
        if (loadable.Value is not { } profile)
        {
            _rank.Child = loadable.Status == LoadStatus.Failed
                ? Unavailable()
                : Ui.VStack(new Skeleton(120, 14), Ui.M(new Skeleton(220, 40), 0, 14, 0, 0), Ui.M(new Skeleton(0, 8), 0, 18, 0, 0),
                    Ui.M(new Skeleton(0, 14), 0, 14, 0, 0), Ui.M(new Skeleton(0, 64, 12), 0, 18, 0, 0));
            return;
        }

        var r = profile.Ranking;
        var t = profile.Thresholds;
        // A player is ranked only once RankedMatches reaches MinMatch. Until then the tier is
        // forced to 0 and there is no next step.
        var ranked = r.RankedMatches >= t.MinMatch;
        var tier = ranked ? r.Tier : 0;
        var next = ranked ? RankMath.Next(r.Top10Total, tier, t) : null;

        var head = Ui.Columns(Ui.Star(), Ui.Auto);
        head.Children.Add(Ui.Text("Score classé", 13, Theme.InkDim, FontWeights.SemiBold));
        head.Children.Add(Ui.At(Chip($"Saison {profile.Season}"), 0, 1));

        var score = Ui.HStack(Ui.Display(Fmt.Number(r.Top10Total), 38, Theme.Ink, FontWeights.Bold));
        // Only when a next tier exists does the score get "/ threshold pour name" beside it.
        if (next is { } n)
            score.Children.Add(Ui.Align(Ui.M(Ui.Text($"/ {Fmt.Number(t.LineFor(n.Tier))} pour {n.Name}", 13, Theme.InkMute), 10, 0, 0, 8),
                HorizontalAlignment.Left, VerticalAlignment.Bottom));

        var tierRow = Ui.HStack(Ui.M(Ui.Dot(PageKit.TierBrush(tier), 10), 0, 0, 8, 0),
            Ui.Text(Tiers.Display(tier), 14, PageKit.TierBrush(tier), FontWeights.SemiBold));

        var bar = new ProgressBarFx();
        bar.SetFraction(RankMath.TrackFraction(r.Top10Total, r.RankedMatches, t), 700);

        // Example: MinMatch 5 with 3 ranked matches gives "Encore 2 matchs classés pour obtenir
        // votre rang (3/5)". With 4 matches the singular line is used. A ranked player sees the
        // next step, or at tier 6 and above the top-tier line. Otherwise the hint is empty.
        var hint = !ranked
            ? r.RankedMatches == 0 ? $"Jouez {t.MinMatch} matchs classés pour obtenir votre premier rang."
                : t.MinMatch - r.RankedMatches == 1 ? $"Encore 1 match classé pour obtenir votre rang ({r.RankedMatches}/{t.MinMatch})."
                : $"Encore {t.MinMatch - r.RankedMatches} matchs classés pour obtenir votre rang ({r.RankedMatches}/{t.MinMatch})."
            : next is { } step ? $"Prochain palier : {step.Name} — encore {Fmt.Number(step.Remaining)} points."
            : tier >= 6 ? "Palier maximal atteint. Vous régnez sur le classement." : "";

        var name = profile.Username;
        // The leaderboard rank is matched by username, ignoring case. With no leaderboard or no
        // matching entry, the tile shows a dash.
        var position = App.Leaderboard.Value?.Entries.FirstOrDefault(e => string.Equals(e.Username, name, StringComparison.OrdinalIgnoreCase))?.Rank;
        // A 2×2 grid of stat tiles, with 10 px gutters as column 1 and row 1; the tiles sit at
        // rows and columns 0 and 2.
        var stats = Ui.Columns(Ui.Star(), Ui.Px(10), Ui.Star());
        stats.RowDefinitions.Add(new RowDefinition { Height = Ui.Auto });
        stats.RowDefinitions.Add(new RowDefinition { Height = Ui.Px(10) });
        stats.RowDefinitions.Add(new RowDefinition { Height = Ui.Auto });
        stats.Children.Add(PageKit.Stat("Rang", position is { } p ? "#" + p : "—"));
        stats.Children.Add(Ui.At(PageKit.Stat("Matchs classés", Fmt.Number(r.RankedMatches)), 0, 2));
        stats.Children.Add(Ui.At(PageKit.Stat("Victoires · 10 derniers", Fmt.Number(r.Wins)), 2, 0));
        stats.Children.Add(Ui.At(PageKit.Stat("Éliminations · 10 derniers", Fmt.Number(r.Kills)), 2, 2));

        _rank.Child = Ui.VStack(head, Ui.M(score, 0, 6, 0, 0), Ui.M(tierRow, 0, 4, 0, 0), Ui.M(bar, 0, 16, 0, 0),
            Ui.M(TierScale(), 0, 7, 0, 0), Ui.M(Ui.Text(hint, 12.5, Theme.InkDim, wrap: true), 0, 12, 0, 0), Ui.M(stats, 0, 16, 0, 0));
    }

    /// <summary>The five equal segments of the bar, named by the tier each one starts.</summary>
    private static Grid TierScale()
    {
        // Tier 1 sits in column 0, up to tier 5 in column 4, matching the five segments of the
        // bar.
        var grid = Ui.Columns(Ui.Star(), Ui.Star(), Ui.Star(), Ui.Star(), Ui.Star());
        for (var tier = 1; tier <= 5; tier++)
            grid.Children.Add(Ui.At(Ui.Text(Tiers.Display(tier), 10.5, Theme.InkMute), 0, tier - 1));
        return grid;
    }

    private FrameworkElement Unavailable()
    {
        var board = new FxButton("Classement", ButtonKind.Secondary, Icons.Leaderboard, 36);
        board.Click += (_, _) => Nav.Go(Page.Leaderboard);
        return Ui.VStack(
            Ui.Align(Icons.Make(Icons.Info, Theme.InkMute, 26), HorizontalAlignment.Left, VerticalAlignment.Top),
            Ui.M(Ui.Display("Profil détaillé bientôt disponible", 18, Theme.Ink), 0, 12, 0, 0),
            Ui.M(Ui.Text("Le serveur ne fournit pas encore les statistiques personnelles au nouveau launcher. Le classement public reste consultable.",
                13, Theme.InkDim, wrap: true), 0, 6, 0, 0),
            Ui.Align(Ui.M(board, 0, 16, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Top));
    }

    // ---------------------------------------------------------------- patch notes

    private void RenderNotes()
    {
        var stack = Ui.VStack(SectionTitle("Actualités et mises à jour"));
        var notes = App.Notes;
        // A non-empty list shows its first four notes and an empty list shows the empty state. A
        // failed load with an error shows the error's title, message and code. Anything else,
        // including a failure without an error, shows the loading skeletons.
        if (notes.Value is { Count: > 0 } list)
        {
            foreach (var note in list.Take(4)) stack.Children.Add(NoteRow(note));
        }
        else if (notes.Value is not null)
        {
            stack.Children.Add(EmptyState(Icons.Bell, "Rien de neuf pour l'instant", "Les annonces et notes de patch apparaîtront ici."));
        }
        else if (notes.Status == LoadStatus.Failed && notes.Error is { } error)
        {
            stack.Children.Add(Ui.M(Ui.Text(error.Title, 14, Theme.Ink, FontWeights.SemiBold), 0, 6, 0, 0));
            stack.Children.Add(Ui.M(Ui.Text(error.Message, 12.5, Theme.InkDim, wrap: true), 0, 4, 0, 0));
            stack.Children.Add(Ui.M(Ui.Mono(error.Code, 11, Theme.InkMute), 0, 8, 0, 0));
        }
        else
        {
            // Three placeholder rows, each a title bar and a line of text.
            for (var i = 0; i < 3; i++)
                stack.Children.Add(Ui.M(Ui.VStack(new Skeleton(180, 14), Ui.M(new Skeleton(0, 12), 0, 8, 0, 0)), 0, 8, 0, 10));
        }
        _news.Child = stack;
    }

    private FrameworkElement NoteRow(PatchNote note)
    {
        var head = Ui.Columns(Ui.Star(), Ui.Auto);
        var title = Ui.Text(note.Title, 13.5, Theme.Ink, FontWeights.SemiBold);
        // The title stays on one line and ends with an ellipsis, leaving the auto-sized column
        // room for the relative date.
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        head.Children.Add(title);
        head.Children.Add(Ui.At(Ui.M(Ui.Text(Fmt.Relative(note.PublishedAt), 11.5, Theme.InkMute), 10, 1, 0, 0), 0, 1));
        var summary = Ui.Text(note.Summary, 12.5, Theme.InkDim, wrap: true);
        // Caps the summary's height so a long one is cut with an ellipsis instead of growing the
        // row.
        summary.MaxHeight = 36;
        summary.TextTrimming = TextTrimming.CharacterEllipsis;

        // Each row owns its brush, so rows animate independently. Alpha 0 is invisible yet still
        // hit-testable, unlike a null background, so the whole row takes hover and clicks.
        var hover = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        // The negative horizontal margin offsets the padding: the text lines up with the section
        // title while the hover area reaches past it.
        var row = new Border
        {
            Background = hover, CornerRadius = new CornerRadius(10), Padding = new Thickness(10, 9, 10, 10),
            Margin = new Thickness(-10, 0, -10, 2), Cursor = Cursors.Hand,
            Child = Ui.VStack(head, Ui.M(summary, 0, 4, 0, 0), Ui.M(Ui.Text("Lire les notes complètes →", 12, Theme.EmberHi, FontWeights.SemiBold), 0, 6, 0, 0)),
        };
        // Hover fades the white overlay in to alpha 14 in 120 ms, and leaving fades it back to 0
        // in 160 ms.
        row.MouseEnter += (_, _) => Anim.ColorTo(hover, Color.FromArgb(14, 255, 255, 255), 120);
        row.MouseLeave += (_, _) => Anim.ColorTo(hover, Color.FromArgb(0, 255, 255, 255), 160);
        row.MouseLeftButtonUp += (_, _) => Nav.OpenNote(note);
        return row;
    }
}

/// <summary>Small pieces shared by the pages.</summary>
internal static class PageKit
{
    /// <summary>A figure with its label, as in the rank card and the match statistics.</summary>
    public static Border Stat(string label, string value, Brush? color = null) => new()
    {
        Background = Theme.White04, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(12), Padding = new Thickness(14, 11, 14, 12),
        Child = Ui.VStack(Ui.Text(label, 11.5, Theme.InkMute, FontWeights.SemiBold, wrap: true),
            Ui.M(Ui.Display(value, 22, color ?? Theme.Ink), 0, 4, 0, 0)),
    };

    /// <summary>
    /// The tier colour at full opacity.
    /// </summary>
    public static Brush TierBrush(int tier) => Theme.WithAlpha(Theme.TierColor(tier), 255);

    /// <summary>The label and colour of a client state.</summary>
    public static (string Text, Brush Color) Describe(ClientState state) => state switch
    {
        ClientState.Ready => ("À jour", Theme.Ok),
        ClientState.UpdateAvailable => ("Mise à jour disponible", Theme.Gold),
        ClientState.NotInstalled => ("Non installé", Theme.InkDim),
        ClientState.Checking => ("Vérification…", Theme.InkDim),
        _ => ("Indisponible", Theme.Err),
    };

    /// <summary>The label and icon of the main button for a client state.</summary>
    public static (string Text, string? Icon) MainAction(ClientState state) => state switch
    {
        ClientState.Ready => ("Jouer", Icons.Play),
        ClientState.UpdateAvailable => ("Mettre à jour", Icons.Download),
        ClientState.NotInstalled => ("Installer le jeu", Icons.Download),
        ClientState.Checking => ("Vérification…", null),
        _ => ("Réessayer", Icons.Refresh),
    };

    /// <summary>Loading placeholder: rows of the given height.</summary>
    public static StackPanel Skeletons(int rows, double height)
    {
        var stack = new StackPanel();
        // Each row has a width of 0 and an 8 px gap beneath it.
        for (var i = 0; i < rows; i++) stack.Children.Add(Ui.M(new Skeleton(0, height, 10), 0, 0, 0, 8));
        return stack;
    }

    /// <summary>Shows the folder in Explorer, or its closest existing parent when it does not exist yet.</summary>
    public static void OpenFolder(string path)
    {
        // Climbs toward the root until a folder exists. Example: if only C:\Games exists,
        // C:\Games\Z\bin opens C:\Games. GetDirectoryName returns null past the root, which ends
        // the loop.
        var dir = path;
        while (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) dir = Path.GetDirectoryName(dir);
        // If no part of the path exists, nothing opens.
        if (string.IsNullOrEmpty(dir)) return;
        // Shell execution lets the folder path open in Explorer. Any failure is logged as a
        // warning instead of being thrown.
        try { Process.Start(new ProcessStartInfo(dir) { UseShellExecute = true }); }
        catch (Exception ex) { Log.Warn("ouverture du dossier impossible : " + dir, ex); }
    }
}
