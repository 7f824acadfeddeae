/*
 * Fakes the launcher's data and long-running operations for preview mode. The properties build new
 * objects on every read, and their timestamps are offsets from the current time. The three async
 * methods only report progress and wait on Task.Delay, so cancelling the token ends them with a
 * TaskCanceledException. Transfer steps go through Step, which waits on the TransferPause first.
 * Rank tiers come from TierOf, which is checked against RankThresholds.Default and indexes
 * TierNames.
 */
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next;

/// <summary>
/// The fictitious data of <c>--preview</c> ("DONNÉES FICTIVES"): a signed-in staff account, the
/// server status, profile, leaderboard, the four patch notes of the catalogue, and simulated
/// transfers and play that touch neither the network nor the disk.
/// </summary>
internal static class PreviewData
{
    public const string NothingChanged = "Mode aperçu : aucune donnée réelle n'a été modifiée.";
    public const string GameNotStarted = "Mode aperçu : le jeu n'a pas été lancé.";
    public const string PublishedVersion = "0.23.4.161181", OlderVersion = "0.23.4.161178";
    public const int PingMs = 38;
    private const string Username = "Kestrel";
    private const int CatalogFiles = 1284;
    /// <summary>
    /// These catalogue totals size a full install, every analysis pass and the uninstall plan.
    /// </summary>
    private const long CatalogBytes = 19_649_724_416;

    public static Session Session => new("preview", new Account(Username, "admin"), null);
    public static GameServiceStatus Status => new(false, true, 87);
    public static DeviceStart Device => new("preview", "ZLR-7Q4K", "https://zalratec.fr/device", 600, 5);
    /// <summary>
    /// Issued now and valid for seven days from the moment of each call.
    /// </summary>
    public static ReportReceipt Receipt() => new("APERÇU — AUCUN ENVOI", DateTimeOffset.Now, DateTimeOffset.Now.AddDays(7));

    /// <summary>
    /// TierOf returns 1 to 6, so it never selects index 0, "Unranked".
    /// </summary>
    private static readonly string[] TierNames = ["Unranked", "Bronze", "Silver", "Gold", "Platinum", "Diamond", "Royalty"];

    public static Profile Profile
    {
        get
        {
            // (days ago, score, placement, kills), newest first.
            (double Days, int Score, int Place, int Kills)[] recent =
                [(0.1, 96_400, 1, 8), (0.8, 71_200, 4, 3), (1.2, 58_900, 11, 2), (2.5, 88_300, 2, 6), (3.1, 64_000, 7, 2),
                 (4.6, 92_700, 1, 9), (5.0, 49_800, 19, 0), (6.3, 77_500, 3, 4), (7.9, 83_100, 2, 5), (9.4, 69_400, 6, 3)];
            // Each match's time is the current UTC time minus its days offset, so matches[0] is
            // the latest.
            var matches = recent.Select(m => new RankMatch(DateTimeOffset.UtcNow.AddDays(-m.Days), m.Score, m.Place, m.Kills)).ToList();
            // Summed as long. The ten scores add up to 751,300, which equals this account's row in
            // Leaderboard.
            var total = matches.Sum(m => (long)m.Score);
            return new Profile(Username, "admin", "3",
                new RankingSummary(total, TierOf(total), TierNames[TierOf(total)], 27, matches[0].EndedAt, matches),
                RankThresholds.Default);
        }
    }

    public static Leaderboard Leaderboard
    {
        get
        {
            (string Name, long Score, int Matches)[] rows =
                [("Vesper", 2_148_300, 64), ("Orla_K", 1_562_900, 51), ("Brannoch", 1_190_400, 48), (Username, 751_300, 27),
                 ("Mireille", 702_800, 33), ("T0rrent", 655_100, 22), ("Sauvage", 512_700, 19), ("Ilyes", 468_000, 14),
                 ("Pikk", 391_200, 12), ("Nadja", 302_600, 10)];
            // Ranks run from 1, ids are zero-padded ("preview-01") and row i was last seen 7·i+2
            // hours ago. Row 3, for example, is 23 hours ago.
            return new Leaderboard(rows.Select((r, i) => new LeaderEntry(i + 1, $"preview-{i + 1:00}", r.Name, r.Name,
                r.Score, TierOf(r.Score), TierNames[TierOf(r.Score)], r.Matches, DateTimeOffset.UtcNow.AddHours(-7 * i - 2))).ToList(), "3");
        }
    }

    private static int TierOf(long score)
    {
        var t = RankThresholds.Default;
        // Thresholds are tested from highest to lowest. Any score below Silver, even a negative
        // one, lands in tier 1.
        return score >= t.Royalty ? 6 : score >= t.Diamond ? 5 : score >= t.Platinum ? 4 : score >= t.Gold ? 3 : score >= t.Silver ? 2 : 1;
    }

    public static List<PatchNote> Notes =>
    [
        new("Patch Alpha V0.1 — Classement et progression", string.Join('\n',
            "🏆 Classement et progression",
            "Score de match : chaque partie classée rapporte un score.",
            "Top 10 persistant : vos meilleurs scores sont conservés par compte.",
            "Badge de rang dans le killfeed.",
            "🧥 Apparence et équipement",
            "Les équipements ramassés s'affichent correctement sur le personnage.",
            "Retirer ou jeter un vêtement met l'apparence à jour immédiatement.",
            "⚔️ Combat",
            "Les morts par saignement sont créditées au dernier attaquant.",
            "Les cibles d'entraînement n'augmentent plus le compteur d'éliminations."), DateTimeOffset.UtcNow.AddDays(-2)),
        new("Serveurs de nouveau en ligne",
            "La maintenance prolongée est terminée sur toutes les régions.\nMerci pour votre patience !", DateTimeOffset.UtcNow.AddDays(-5)),
        new("Saison 3 : le classement démarre",
            "Nouveau palier de récompenses et rotation de carte mise à jour.\nBonne chance à tous les survivants.", DateTimeOffset.UtcNow.AddDays(-9)),
        new("Patch Alpha V0 : mise à jour du gameplay",
            "Changement d'arme plus propre, +50 % de butin au sol, visages et coiffures respectés à la création.", DateTimeOffset.UtcNow.AddDays(-16)),
    ];

    public static UninstallPlan UninstallPlan => new(@"D:\Games\ZALRATEC\client", PublishedVersion,
        Enumerable.Range(1, CatalogFiles).Select(i => $"Resources/Assets_{i:0000}.pack").ToArray(), CatalogBytes);

    /// <summary>Simulates ClientSync for the shown client state: an install, an update, a verify or a repair.</summary>
    public static async Task<ClientSyncResult> SyncAsync(ClientState state, bool verify, bool rehash, TransferPause pause,
        IProgress<TransferProgress> progress, CancellationToken ct)
    {
        progress.Report(new(TransferPhase.Preparing, "Lecture du catalogue de fichiers…"));
        // This delay does not go through Step, so a pause does not hold the preparation phase.
        await Task.Delay(600, ct);
        // A Ready client that is not being verified returns after preparation and reports no
        // further phases.
        if (!verify && state == ClientState.Ready) return ClientSyncResult.AlreadyCurrent;
        // Verify with rehash moves 2 files of 48L<<20 = 50,331,648 bytes. Verify without rehash
        // moves nothing, so the download loop is skipped. UpdateAvailable moves 14 files, and any
        // other state moves the whole catalogue.
        var (files, bytes) = verify ? (rehash ? (2, 48L << 20) : (0, 0L))
            : state == ClientState.UpdateAvailable ? (14, 327_570_227L) : (CatalogFiles, CatalogBytes);
        const int steps = 40;
        for (var i = 1; i <= steps; i++)
        {
            await Step(pause, 70, ct);
            // Analysis always walks the full catalogue, whatever is downloaded. With integer
            // division, i=1 gives 1284·1/40 = 32 and i=40 gives 1284.
            var n = CatalogFiles * i / steps;
            progress.Report(new(TransferPhase.Analyzing, $"Analyse des fichiers… {n}/{CatalogFiles}",
                CatalogBytes * i / steps, CatalogBytes, 0, null, n, CatalogFiles));
        }
        // About 25,794,969.6 bytes per second, used for both the reported speed and the remaining
        // time.
        const double speed = 24.6 * 1024 * 1024;
        for (var i = 1; i <= 80 && files > 0; i++)
        {
            await Step(pause, 250, ct);
            // Multiplying before dividing keeps the integer fractions accurate. For an update at
            // i=40, done is 163,785,113 bytes and n is 7 files. The remaining 163,785,114 bytes
            // give about 6.35 seconds left.
            long done = bytes * i / 80;
            var n = files * i / 80;
            progress.Report(new(TransferPhase.Downloading, $"Téléchargement… {n}/{files} fichiers",
                done, bytes, speed, TimeSpan.FromSeconds((bytes - done) / speed), n, files));
        }
        progress.Report(new(TransferPhase.Verifying, "Vérification de l'intégrité…", bytes, bytes));
        await Step(pause, 700, ct);
        progress.Report(new(TransferPhase.Cleaning, "Nettoyage des fichiers obsolètes…", bytes, bytes));
        await Step(pause, 400, ct);
        progress.Report(new(TransferPhase.Done, $"Client {PublishedVersion} à jour.", bytes, bytes));
        // The first flag is !verify. The full catalogue count is reported beside the transferred
        // files and bytes.
        return new ClientSyncResult(!verify, false, CatalogFiles, files, bytes);
    }

    public static async Task<UninstallResult> UninstallAsync(UninstallPlan plan, IProgress<TransferProgress> progress, CancellationToken ct)
    {
        for (var i = 1; i <= 30; i++)
        {
            // Thirty 90 ms steps take about 2.7 seconds. These delays are not routed through a
            // TransferPause.
            await Task.Delay(90, ct);
            var n = plan.Files.Length * i / 30;
            progress.Report(new(TransferPhase.Uninstalling, "Suppression des fichiers du client…",
                plan.Bytes * i / 30, plan.Bytes, 0, null, n, plan.Files.Length));
        }
        // The plan's own counts are returned, and no file is touched.
        return new UninstallResult(plan.Files.Length, plan.Bytes);
    }

    /// <summary>Walks the play phases, stays "in game" for a while, then ends like a normal close.</summary>
    public static async Task<LauncherError?> PlayAsync(IProgress<PlayStatus> progress, CancellationToken ct)
    {
        (PlayPhase Phase, string Message, int Ms)[] script =
        [
            (PlayPhase.CheckingServer, "Vérification du serveur…", 900),
            (PlayPhase.PreparingTicket, "Préparation de votre session…", 900),
            (PlayPhase.Starting, "Démarrage du client…", 2000),
            (PlayPhase.TitleScreen, "Client prêt — choisissez « Enter Game ».", 2500),
            (PlayPhase.Loading, "Chargement du monde…", 2500),
            (PlayPhase.InGame, "En jeu. Bon combat !", 25000),
        ];
        // The phases run one after another for 33,800 ms in total, most of it in InGame.
        foreach (var (phase, message, ms) in script)
        {
            // The attempt is always reported as 1 of PlaySession.MaxAttempts.
            progress.Report(new PlayStatus(phase, message, 1, PlaySession.MaxAttempts));
            await Task.Delay(ms, ct);
        }
        // Null means no error, the same result as a normal close of the game.
        return null;
    }

    private static async Task Step(TransferPause pause, int ms, CancellationToken ct)
    {
        // Waiting on the pause before the delay lets a pause hold the next step. Cancellation in
        // either await ends the transfer.
        await pause.WaitAsync(ct);
        await Task.Delay(ms, ct);
    }
}
