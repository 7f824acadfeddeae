/*
 * Shows the season leaderboard held in App.Leaderboard as a ranked table and rebuilds the whole
 * body each time the app reports a "leaderboard" or "session" change. The refresh button and the
 * error state's retry both start App.RefreshLeaderboardAsync without awaiting it, and the result
 * comes back through Changed. Render picks one of four bodies: placeholder rows while no board is
 * loaded, an error state when loading failed with no board, an empty state for a board without
 * entries, or the table. When a refresh fails after an earlier success, the table stays and the
 * error is shown above it. The signed-in player's row is found by a case-insensitive username
 * match.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Classement: the season leaderboard (rank, player, tier, score) with the signed-in player's
/// row marked "VOUS", and a refresh button.
/// </summary>
internal sealed class LeaderboardView : View
{
    /// <summary>
    /// Ranks 2 and 3 reuse the colours of tiers 2 and 1, forced to full opacity (alpha 255).
    /// </summary>
    private static readonly Brush Silver = Theme.WithAlpha(Theme.TierColor(2), 255);
    private static readonly Brush Bronze = Theme.WithAlpha(Theme.TierColor(1), 255);
    /// <summary>
    /// Fill and outline of the signed-in player's row: alpha 22 keeps the fill faint, and alpha 90
    /// keeps the outline stronger.
    /// </summary>
    private static readonly Brush Mine = Theme.WithAlpha(Theme.EmberColor, 22);
    private static readonly Brush MineLine = Theme.WithAlpha(Theme.EmberColor, 90);

    private readonly FxButton _refresh = new("Actualiser", ButtonKind.Secondary, Icons.Refresh, 36);
    private readonly Border _season = new();
    private readonly Border _body = new();

    public LeaderboardView(LauncherApp app, INavigator nav) : base(app, nav)
    {
        // The task is discarded here; its progress and its result arrive through
        // Changed("leaderboard"), which re-renders.
        _refresh.Click += (_, _) => _ = App.RefreshLeaderboardAsync();
        var head = Ui.Columns(Ui.Star(), Ui.Auto, Ui.Auto);
        head.Children.Add(Ui.Align(Ui.Text("Les meilleurs survivants de la saison en cours.", 13.5, Theme.InkDim), HorizontalAlignment.Left, VerticalAlignment.Center));
        head.Children.Add(Ui.At(Ui.M(_season, 0, 0, 12, 0), 0, 1));
        head.Children.Add(Ui.At(_refresh, 0, 2));
        Children.Add(Scroller(Ui.VStack(head, Ui.M(_body, 0, 16, 0, 0)), new Thickness(30, 6, 30, 30)));
        Render();
    }

    public override string Title => "Classement";

    protected override void Changed(string what)
    {
        // A "session" change can change who is signed in, which moves the "VOUS" marker, so it
        // re-renders too.
        if (what is "leaderboard" or "session") Render();
    }

    private void Render()
    {
        var loadable = App.Leaderboard;
        // The busy state follows the load status even while an older board is still displayed.
        _refresh.IsBusy = loadable.Status == LoadStatus.Loading;
        var board = loadable.Value;
        _season.Child = board is null ? null : Chip($"Saison {board.Season}");
        _season.VerticalAlignment = VerticalAlignment.Center;

        if (board is null)
        {
            // With no board, a failed load that carries an error offers a retry; any other status,
            // including a load still running, shows eight placeholder rows.
            _body.Child = loadable.Status == LoadStatus.Failed && loadable.Error is { } error
                ? ErrorState(error, () => _ = App.RefreshLeaderboardAsync())
                : PageKit.Skeletons(8, 50);
            return;
        }
        if (board.Entries.Count == 0)
        {
            _body.Child = EmptyState(Icons.Trophy, "Le classement est vide", "Dès qu'un match classé sera terminé, les meilleurs scores apparaîtront ici.");
            return;
        }

        // Null when nobody is signed in, so no row gets marked.
        var me = App.Session?.Account.Username;
        var rows = new StackPanel { Children = { Header() } };
        // Rows are sorted by Rank here rather than relying on the order received; OrderBy is
        // stable, so equal ranks keep their received order.
        foreach (var entry in board.Entries.OrderBy(e => e.Rank))
            rows.Children.Add(Row(entry, me is not null && string.Equals(entry.Username, me, StringComparison.OrdinalIgnoreCase)));
        var table = new Card { Padding = new Thickness(8, 6, 8, 8), Child = rows };
        // A failed refresh keeps the last board; the error is shown above it.
        _body.Child = loadable.Status == LoadStatus.Failed && loadable.Error is { } stale
            ? Ui.VStack(Ui.M(Ui.Text(stale.Report(), 12.5, Theme.Err, wrap: true), 2, 0, 0, 10), table)
            : table;
    }

    /// <summary>
    /// The header and every row share this layout: fixed 72, 180 and 140 px columns around a star
    /// column for the player, so the cells line up.
    /// </summary>
    private static Grid Cells() => Ui.Columns(Ui.Px(72), Ui.Star(), Ui.Px(180), Ui.Px(140));

    private static FrameworkElement Header()
    {
        var grid = Cells();
        grid.Margin = new Thickness(14, 8, 14, 8);
        string[] titles = ["RANG", "JOUEUR", "PALIER", "SCORE"];
        for (var i = 0; i < titles.Length; i++)
        {
            var title = Ui.Text(titles[i], 11, Theme.InkMute, FontWeights.SemiBold);
            // Only SCORE, the fourth title, is right-aligned, matching the score cells below it.
            if (i == 3) title.HorizontalAlignment = HorizontalAlignment.Right;
            grid.Children.Add(Ui.At(title, 0, i));
        }
        return grid;
    }

    private static FrameworkElement Row(LeaderEntry entry, bool mine)
    {
        var grid = Cells();
        // Ranks 1 to 3 get gold, silver and bronze at size 19; rank 4 and beyond are drawn in
        // InkDim at 16.
        var rankColor = entry.Rank switch { 1 => Theme.Gold, 2 => Silver, 3 => Bronze, _ => Theme.InkDim };
        grid.Children.Add(Ui.Align(Ui.Display("#" + entry.Rank, entry.Rank <= 3 ? 19 : 16, rankColor, FontWeights.Bold),
            HorizontalAlignment.Left, VerticalAlignment.Center));

        var name = Ui.HStack(Ui.Raw(entry.Username, 14, Theme.Ink, FontWeights.SemiBold));
        if (mine) name.Children.Add(Ui.M(Chip("VOUS", Theme.EmberHi, Theme.WithAlpha(Theme.EmberColor, 40), MineLine, 10.5), 10, 0, 0, 0));
        var player = Ui.VStack(name);
        // The character line appears only when it is not blank and differs from the username.
        if (!string.IsNullOrWhiteSpace(entry.CharacterName) && entry.CharacterName != entry.Username)
            player.Children.Add(Ui.M(Ui.Raw(entry.CharacterName, 11.5, Theme.InkMute), 0, 2, 0, 0));
        player.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(Ui.At(player, 0, 1));

        var tier = Ui.HStack(Ui.M(Ui.Dot(PageKit.TierBrush(entry.Tier), 9), 0, 0, 8, 0),
            Ui.Text(Tiers.Display(entry.Tier), 13, Theme.InkDim, FontWeights.Medium));
        tier.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(Ui.At(tier, 0, 2));
        grid.Children.Add(Ui.At(Ui.Align(Ui.Mono(Fmt.Number(entry.Top10Total), 14, Theme.Ink, FontWeights.SemiBold),
            HorizontalAlignment.Right, VerticalAlignment.Center), 0, 3));

        // Unmarked rows keep a 1 px transparent border, so they are the same size as the marked
        // row.
        return new Border
        {
            Padding = new Thickness(14, 11, 14, 11), Margin = new Thickness(0, 2, 0, 0), CornerRadius = new CornerRadius(10),
            Background = mine ? Mine : Theme.Transparent,
            BorderBrush = mine ? MineLine : Theme.Transparent, BorderThickness = new Thickness(1),
            Child = grid,
        };
    }
}
