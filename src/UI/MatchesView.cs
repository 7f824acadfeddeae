/*
 * Render reads App.Profile and replaces the whole content of one scroll viewer, at construction
 * and again on each profile change. A loaded profile with matches goes to History, a loaded one
 * without matches gives an empty state, a failed load goes to Unavailable, and any other status
 * shows skeleton placeholders. History builds six season figures, a heading and one Row per recent
 * match, newest first. Nothing is kept between renders.
 */
using System.Windows;
using System.Windows.Controls;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Matchs: the season statistics and the recent ranked matches of the signed-in player, as the
/// profile gives them. Nothing is shown that the server did not send.
/// </summary>
internal sealed class MatchesView : View
{
    private readonly ScrollViewer _scroll;

    public MatchesView(LauncherApp app, INavigator nav) : base(app, nav)
    {
        _scroll = Scroller(new Grid(), new Thickness(30, 6, 30, 30));
        Children.Add(_scroll);
        Render();
    }

    public override string Title => "Matchs";

    protected override void Changed(string what)
    {
        // Only a profile change redraws this page; every other change name is ignored.
        if (what is "profile") Render();
    }

    private void Render()
    {
        var loadable = App.Profile;
        // A non-null Value wins over Status, so a loaded profile is shown even when Status is
        // Failed. Only with no value does Failed lead to Unavailable, and any other status shows
        // the skeletons. The empty check also means History runs only with at least one recent
        // match, which its Max over the scores and its heading count rely on.
        _scroll.Content = loadable.Value is { } profile
            ? profile.Ranking.Recent.Count == 0
                ? EmptyState(Icons.Matches, "Aucun match classé cette saison", "Lancez une partie : vos placements, scores et éliminations apparaîtront ici.")
                : History(profile)
            : loadable.Status == LoadStatus.Failed
                ? Unavailable(loadable.Error)
                : Ui.VStack(Ui.M(PageKit.Skeletons(1, 76), 0, 0, 0, 14), PageKit.Skeletons(6, 54));
    }

    private FrameworkElement Unavailable(LauncherError? error)
    {
        var home = new FxButton("Retour à l'accueil", ButtonKind.Secondary, Icons.Home, 38);
        home.Click += (_, _) => Nav.Go(Page.Home);
        var state = EmptyState(Icons.Warning, "Historique indisponible",
            "Le backend ne fournit pas encore le profil détaillé au nouveau launcher. Aucun résultat personnel n'est inventé.", home);
        // The error code is appended only when there is an error and EmptyState returned a
        // StackPanel; for any other element type the code is not shown.
        if (error is not null && state is StackPanel stack)
            stack.Children.Add(Ui.Align(Ui.M(Ui.Mono(error.Code, 11, Theme.InkMute), 0, 12, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Center));
        return state;
    }

    private static FrameworkElement History(Profile profile)
    {
        // Meilleur score is the maximum over Recent only, so it covers just the matches the
        // profile carries. A BestPlacement of zero or less shows as a dash.
        var r = profile.Ranking;
        // Eleven columns: six equal star columns for the figures with a 10-pixel gutter between
        // each pair, so figure i sits in column i * 2 (0, 2, 4, 6, 8, 10) and the odd columns stay
        // empty.
        var stats = Ui.Columns(Ui.Star(), Ui.Px(10), Ui.Star(), Ui.Px(10), Ui.Star(), Ui.Px(10), Ui.Star(), Ui.Px(10), Ui.Star(), Ui.Px(10), Ui.Star());
        (string Label, string Value)[] figures =
        [
            ("Score classé", Fmt.Number(r.Top10Total)),
            ("Matchs classés", Fmt.Number(r.RankedMatches)),
            ("Meilleur score", Fmt.Number(r.Recent.Max(m => m.Score))),
            ("Meilleure place", r.BestPlacement > 0 ? "#" + r.BestPlacement : "—"),
            ("Victoires", Fmt.Number(r.Wins)),
            ("Éliminations", Fmt.Number(r.Kills)),
        ];
        // Index 3 is the Meilleure place tile, painted gold only for a best placement of 1;
        // reordering the figures moves this highlight to another tile.
        for (var i = 0; i < figures.Length; i++)
            stats.Children.Add(Ui.At(PageKit.Stat(figures[i].Label, figures[i].Value, i == 3 && r.BestPlacement == 1 ? Theme.Gold : null), 0, i * 2));

        var head = Ui.Columns(Ui.Star(), Ui.Auto);
        head.Children.Add(SectionTitle($"{r.Recent.Count} derniers matchs classés"));
        head.Children.Add(Ui.At(Ui.Align(Ui.M(Chip($"Saison {profile.Season}"), 0, 0, 0, 10), HorizontalAlignment.Right, VerticalAlignment.Center), 0, 1));

        var rows = new StackPanel();
        var index = 0;
        // Rows are sorted newest first by EndedAt, whatever order the profile used. index++ > 0 is
        // false only for the first row, so every later row gets a top border as a separator.
        foreach (var match in r.Recent.OrderByDescending(m => m.EndedAt))
            rows.Children.Add(Row(match, index++ > 0));
        var list = new Card { Padding = new Thickness(8, 4, 8, 4), Child = rows };

        var page = Ui.VStack(stats, Ui.M(head, 0, 24, 0, 0), list);
        Anim.Rise(page, 0, 10, 420);
        return page;
    }

    /// <summary>One match: placement, when it ended, kills and score.</summary>
    private static FrameworkElement Row(RankMatch match, bool separated)
    {
        var win = match.Placement == 1;
        var grid = Ui.Columns(Ui.Px(64), Ui.Star(), Ui.Px(110), Ui.Px(120));
        grid.Children.Add(Ui.Align(Ui.Display("#" + match.Placement, 20, win ? Theme.Gold : Theme.Ink, FontWeights.Bold),
            HorizontalAlignment.Left, VerticalAlignment.Center));
        // The end time appears twice: as relative text and as the local date and time in
        // dd/MM/yyyy HH:mm, passed through Raw so the formatted date is not translated.
        var when = Ui.HStack(Ui.Text(Fmt.Relative(match.EndedAt), 13, Theme.Ink, FontWeights.Medium),
            Ui.M(Ui.Raw(match.EndedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm"), 11.5, Theme.InkMute, font: Theme.Mono), 10, 1, 0, 0));
        if (win) when.Children.Insert(0, Ui.M(Icons.Make(Icons.Trophy, Theme.Gold, 16), 0, 0, 8, 0));
        when.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(Ui.At(when, 0, 1));
        var kills = Ui.HStack(Ui.M(Icons.Make(Icons.Skull, Theme.InkMute, 15), 0, 0, 7, 0), Ui.Mono(Fmt.Number(match.Kills), 13, Theme.InkDim));
        kills.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(Ui.At(kills, 0, 2));
        grid.Children.Add(Ui.At(Ui.Align(Ui.Mono(Fmt.Number(match.Score), 14, Theme.Ink, FontWeights.SemiBold),
            HorizontalAlignment.Right, VerticalAlignment.Center), 0, 3));
        return new Border
        {
            Padding = new Thickness(14, 12, 14, 12), Child = grid,
            BorderBrush = Theme.Line, BorderThickness = new Thickness(0, separated ? 1 : 0, 0, 0),
        };
    }
}
