using System.Diagnostics;
using System.IO;
using ZALRATEC.Next.Core;
using ZALRATEC.Next.UI;

namespace ZALRATEC.Next;

/// <summary>
/// One piece of remote data and how far its loading got. Instances never change: each new state is
/// a new instance, so a page that reads Status and then Value always sees one consistent state.
/// </summary>
internal sealed class Loadable<T>
{
    public static readonly Loadable<T> Idle = new(LoadStatus.Idle, default, null);

    private Loadable(LoadStatus status, T? value, LauncherError? error)
    {
        Status = status;
        Value = value;
        Error = error;
    }

    public LoadStatus Status { get; }
    /// <summary>Kept while a refresh runs or after it fails, so a page does not blank what it shows.</summary>
    public T? Value { get; }
    public LauncherError? Error { get; }

    public static Loadable<T> Ready(T value) => new(LoadStatus.Ready, value, null);
    public Loadable<T> Loading() => new(LoadStatus.Loading, Value, null);
    public Loadable<T> Failed(LauncherError error) => new(LoadStatus.Failed, Value, error);
}

/// <summary>
/// The launcher's state and jobs, between the window and the Core: session, server status, remote
/// data, the game client and the one operation that may run at a time. Every public member is used
/// from the UI thread; background work comes back to it through awaits, and its progress reports
/// through the shell's dispatcher. <see cref="Changed"/> names what changed: "session", "server",
/// "profile", "notes", "leaderboard", "client", "transfer", "play", "console".
/// </summary>
internal sealed class LauncherApp : IDisposable
{
    private static readonly TimeSpan StatusInterval = TimeSpan.FromSeconds(30);
    private const string DownloadKept = "Le téléchargement est conservé : il reprendra où il s'est arrêté.";

    private readonly CancellationTokenSource _life = new();
    /// <summary>Cancelled when the session ends, so loads that finish after a sign-out are dropped.</summary>
    private CancellationTokenSource _sessionCts = new();
    /// <summary>The running operation's token; a progress report from any other operation is ignored.</summary>
    private CancellationTokenSource? _opCts;
    private TransferPause? _pause;
    private IShell? _shell;
    private int _clientGeneration;
    private bool _disposed;

    public LauncherApp(bool preview)
    {
        Preview = preview;
        Api = new ApiClient(Config.ApiUrl);
    }

    public event Action<string>? Changed;

    /// <summary>Fictitious data only: no network call, nothing written to the client folder.</summary>
    public bool Preview { get; }
    public ApiClient Api { get; }
    /// <summary>Kept in memory only; null shows the login screen.</summary>
    public Session? Session { get; private set; }

    public GameServiceStatus? GameStatus { get; private set; }
    /// <summary>CanPlay of the last status; false without an answer, null while unknown.</summary>
    public bool? ServerOnline { get; private set; }
    /// <summary>Duration of the last status call that got an answer, null without one.</summary>
    public int? PingMs { get; private set; }

    public Loadable<Profile> Profile { get; private set; } = Loadable<Profile>.Idle;
    public Loadable<Leaderboard> Leaderboard { get; private set; } = Loadable<Leaderboard>.Idle;
    public Loadable<List<PatchNote>> Notes { get; private set; } = Loadable<List<PatchNote>>.Idle;

    public ClientState Client { get; private set; } = ClientState.Unknown;
    public string? PublishedVersion { get; private set; }
    public string? InstalledVersion { get; private set; }

    public Operation Op { get; private set; }
    public bool IsBusy => Op != Operation.None;
    /// <summary>Progress of the running install, verify, repair or uninstall; null otherwise.</summary>
    public TransferProgress? Transfer { get; private set; }
    public bool Paused => _pause?.Paused == true;
    /// <summary>Progress of the running play session; null otherwise.</summary>
    public PlayStatus? Play { get; private set; }

    public StaffConsoleStatus ConsoleStatus { get; private set; } = StaffConsoleStatus.Hidden;

    public void Attach(IShell shell) => _shell = shell;

    /// <summary>Starts the server status watch. No session is stored, so the login screen stays
    /// until a sign-in; the preview signs in at once.</summary>
    public Task StartAsync()
    {
        if (Preview) OpenPreviewSession();
        else _ = WatchServerAsync(_life.Token);
        Raise("session");
        return Task.CompletedTask;
    }

    // ---------------------------------------------------------------- server status

    private async Task WatchServerAsync(CancellationToken ct)
    {
        try
        {
            using var timer = new PeriodicTimer(StatusInterval);
            do await RefreshServerAsync(ct);
            while (await timer.WaitForNextTickAsync(ct));
        }
        catch (Exception) when (ct.IsCancellationRequested) { }
    }

    private async Task RefreshServerAsync(CancellationToken ct)
    {
        var watch = Stopwatch.StartNew();
        try
        {
            var status = await Api.GetGameStatusAsync(ct);
            (GameStatus, ServerOnline, PingMs) = (status, status.CanPlay, (int)watch.ElapsedMilliseconds);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // ApiClient throws LauncherException only once the service has answered (an HTTP error
            // or an unreadable body): it is reachable but the game's state is unknown. Anything
            // else means no answer at all.
            var answered = ex is LauncherException;
            GameStatus = null;
            ServerOnline = answered ? null : false;
            PingMs = answered ? (int)watch.ElapsedMilliseconds : null;
            Log.Debug("statut du serveur indisponible : " + Errors.From(ex).Report());
        }
        Raise("server");
    }

    // ---------------------------------------------------------------- session

    public Task<DeviceStart> BeginDeviceLoginAsync(CancellationToken ct)
        => Preview ? Task.FromResult(PreviewData.Device) : Api.StartDeviceLoginAsync(ct);

    /// <summary>Polls every Interval until the code is approved; past ExpiresIn, the code-expired error.</summary>
    public async Task CompleteDeviceLoginAsync(DeviceStart start, CancellationToken ct)
    {
        if (Preview) { await Task.Delay(2500, ct); SignInPreview(); return; }
        var deadline = DateTimeOffset.UtcNow.AddSeconds(start.ExpiresIn);
        var interval = TimeSpan.FromSeconds(Math.Max(1, start.Interval));
        while (true)
        {
            await Task.Delay(interval, ct);
            if (DateTimeOffset.UtcNow >= deadline) throw new LauncherException(Errors.CodeExpired());
            var poll = await Api.PollDeviceLoginAsync(start.DeviceCode, ct);
            if (poll.Status != DevicePollStatus.Approved) continue;
            await OpenSessionAsync(poll, ct);
            return;
        }
    }

    public async Task SignInAsync(string username, string password, CancellationToken ct)
    {
        if (Preview) { await Task.Delay(600, ct); SignInPreview(); return; }
        await OpenSessionAsync(await Api.SignInAsync(username, password, ct), ct);
    }

    /// <summary>The profile gives the account's role; the session is set only once it is known.</summary>
    private async Task OpenSessionAsync(DevicePollResult approved, CancellationToken ct)
    {
        var token = approved.AccessToken is { Length: > 0 } t ? t
            : throw new LauncherException(Errors.UnexpectedResponse("jeton absent"));
        var profile = await Api.GetProfileAsync(token, ct);
        Session = new Session(token, new Account(profile.Username, profile.Role), approved.ExpiresAt);
        Profile = Loadable<Profile>.Ready(profile);
        Log.Info($"connecté : {profile.Username} ({profile.Role ?? "joueur"})");
        Raise("session");
        Raise("profile");
        // Each load reports its own failure; none of them blocks the sign-in.
        _ = Task.WhenAll(LoadNotesAsync(_sessionCts.Token), RefreshLeaderboardAsync(), RefreshClientAsync(), RefreshConsoleAsync());
    }

    public void SignOut()
    {
        EndSession();
        Toast(ToastKind.Info, "Déconnecté", "Session fermée sur cet ordinateur.");
    }

    private void ExpireSession()
    {
        if (Session is null) return;
        EndSession();
        Toast(ToastKind.Warning, "Session expirée", "Votre session a expiré. Reconnectez-vous.");
    }

    private void EndSession()
    {
        _sessionCts.Cancel();
        _sessionCts = new CancellationTokenSource();
        Log.Info("session fermée");
        Session = null;
        Profile = Loadable<Profile>.Idle;
        Leaderboard = Loadable<Leaderboard>.Idle;
        Notes = Loadable<List<PatchNote>>.Idle;
        ConsoleStatus = StaffConsoleStatus.Hidden;
        foreach (var what in new[] { "session", "profile", "leaderboard", "notes", "console" }) Raise(what);
    }

    /// <summary>A 401 on an authenticated call: the session is over.</summary>
    private static bool IsExpired(LauncherError error) => error.Code == Errors.SessionExpired().Code;

    // ---------------------------------------------------------------- remote data

    public Task RefreshLeaderboardAsync()
    {
        if (Preview) { Leaderboard = Loadable<Leaderboard>.Ready(PreviewData.Leaderboard); Raise("leaderboard"); return Task.CompletedTask; }
        return LoadAsync("leaderboard", Leaderboard, v => Leaderboard = v, Api.GetLeaderboardAsync, _sessionCts.Token);
    }

    private Task LoadNotesAsync(CancellationToken ct)
        => LoadAsync("notes", Notes, v => Notes = v, Api.GetNotesAsync, ct);

    private async Task LoadAsync<T>(string what, Loadable<T> current, Action<Loadable<T>> set,
        Func<CancellationToken, Task<T>> fetch, CancellationToken ct)
    {
        set(current.Loading());
        Raise(what);
        try
        {
            var value = await fetch(ct);
            if (ct.IsCancellationRequested) return;
            set(Loadable<T>.Ready(value));
        }
        catch (Exception) when (ct.IsCancellationRequested) { return; }
        catch (Exception ex)
        {
            var error = Errors.From(ex);
            Log.Warn($"chargement {what} impossible : {error.Report()}", null);
            if (IsExpired(error)) { ExpireSession(); return; }
            set(current.Failed(error));
        }
        Raise(what);
    }

    // ---------------------------------------------------------------- game client

    /// <summary>
    /// Checking, then NotInstalled (no installed catalogue or no exe), UpdateAvailable (versions
    /// differ) or Ready; Unknown when the published catalogue cannot be read.
    /// </summary>
    private async Task RefreshClientAsync()
    {
        if (Preview) return;
        var generation = ++_clientGeneration;
        Client = ClientState.Checking;
        Raise("client");
        var dir = GameFiles.ClientDir;
        ClientFileCatalog? installed = null;
        try { installed = await Task.Run(() => ClientSync.ReadInstalled(dir)); }
        catch (Exception ex) { Log.Warn("catalogue installé illisible", ex); }
        string? published = null;
        try { published = (await Api.GetCatalogAsync(_life.Token)).Version; }
        catch (Exception ex) when (!_life.IsCancellationRequested)
        {
            Log.Warn("catalogue publié indisponible : " + Errors.From(ex).Report(), null);
            var unavailable = Errors.VersionsUnavailable();
            if (generation == _clientGeneration)
                Toast(ToastKind.Warning, "Versions indisponibles", unavailable.Message, unavailable.Code, () => _ = RefreshClientAsync(), "Réessayer");
        }
        catch (Exception) { return; }
        if (generation != _clientGeneration) return;
        InstalledVersion = installed?.Version;
        PublishedVersion = published;
        Client = installed is null || !File.Exists(GameFiles.ExePath) ? ClientState.NotInstalled
            : published is null ? ClientState.Unknown
            : published != installed.Version ? ClientState.UpdateAvailable
            : ClientState.Ready;
        Raise("client");
    }

    /// <summary>Preview only: shows the given client state with matching versions.</summary>
    public void PreviewSetClient(ClientState state)
    {
        if (!Preview) return;
        Client = state;
        PublishedVersion = PreviewData.PublishedVersion;
        InstalledVersion = state switch
        {
            ClientState.Ready => PreviewData.PublishedVersion,
            ClientState.UpdateAvailable => PreviewData.OlderVersion,
            _ => null,
        };
        Raise("client");
    }

    public async Task InstallOrUpdateAsync()
    {
        if (IsBusy) return;
        var before = Client == ClientState.NotInstalled ? null : InstalledVersion;
        var result = await RunTransferAsync(Operation.Installing, "Préparation…",
            (pause, progress, ct) => SyncAsync(false, false, pause, progress, ct),
            () => _ = InstallOrUpdateAsync(), DownloadKept);
        if (result is null) return;
        if (Preview) PreviewSetClient(ClientState.Ready);
        if (result == ClientSyncResult.AlreadyCurrent)
            Done(ToastKind.Info, "À jour", "Le client était déjà à jour.");
        else if (before is null)
            Done(ToastKind.Success, "Client installé", L.FormatFrench("Version {0} prête à jouer.", InstalledVersion));
        else
            Done(ToastKind.Success, "Client mis à jour", L.FormatFrench("{0} : {1} fichier(s), {2}.",
                $"{before} → {InstalledVersion}", result.FilesDownloaded, Fmt.Size(result.BytesDownloaded)));
    }

    /// <summary>Verify compares sizes and cached hashes; repair (confirmed first) rehashes every file.</summary>
    public async Task VerifyAsync(bool repair)
    {
        if (IsBusy) return;
        if (repair && !await Confirm("Réparer le client ?",
                "Tous les fichiers du jeu seront relus et comparés au serveur ; ceux qui sont corrompus ou manquants seront retéléchargés. Vos réglages et touches sont conservés. Cela peut prendre plusieurs minutes.",
                "Lancer la réparation"))
            return;
        var result = await RunTransferAsync(repair ? Operation.Repairing : Operation.Verifying, "Préparation…",
            (pause, progress, ct) => SyncAsync(true, repair, pause, progress, ct),
            () => _ = VerifyAsync(repair));
        if (result is null) return;
        if (result.FilesDownloaded == 0)
            Done(ToastKind.Success, "Fichiers vérifiés", L.FormatFrench("{0} fichiers contrôlés — tout est intact.", result.FilesChecked));
        else
            Done(ToastKind.Success, "Réparation terminée", L.FormatFrench("{0} fichier(s) corrigé(s), {1} retéléchargés.",
                result.FilesDownloaded, Fmt.Size(result.BytesDownloaded)));
    }

    private Task<ClientSyncResult> SyncAsync(bool verify, bool rehash, TransferPause pause,
        IProgress<TransferProgress> progress, CancellationToken ct)
    {
        if (Preview) return PreviewData.SyncAsync(Client, verify, rehash, pause, progress, ct);
        var dir = GameFiles.ClientDir;
        return Task.Run(() => ClientSync.SyncAsync(Api, dir, verify, rehash, pause, progress, ct), ct);
    }

    /// <summary>
    /// Op is Uninstalling from the start, but nothing is deleted before the confirmation; only the
    /// Uninstalling phase of the transfer removes files.
    /// </summary>
    public async Task UninstallClientAsync()
    {
        if (IsBusy) return;
        var result = await RunTransferAsync(Operation.Uninstalling, "Préparation de la désinstallation…", async (_, progress, ct) =>
        {
            var dir = GameFiles.ClientDir;
            var plan = Preview ? PreviewData.UninstallPlan : await Task.Run(() => ClientSync.PlanUninstall(dir), ct);
            if (!await Confirm("Désinstaller le client ?",
                    "Les fichiers enregistrés du jeu seront supprimés. Vos réglages, touches, logs et fichiers personnels inconnus seront conservés. Le launcher et votre compte ne seront pas supprimés.",
                    "Désinstaller le client",
                    detail: L.FormatFrench("{0} fichiers enregistrés · {1}", plan.Files.Length, Fmt.Size(plan.Bytes)),
                    icon: "M4 7h16M10 11v6M14 11v6M6 7l1 13h10l1-13M9 7V4h6v3"))
                return null;
            ct.ThrowIfCancellationRequested();
            return Preview ? await PreviewData.UninstallAsync(plan, progress, ct)
                : await Task.Run(() => ClientSync.UninstallAsync(plan, progress, ct), ct);
        }, () => _ = UninstallClientAsync());
        if (result is null) return;
        if (Preview) PreviewSetClient(ClientState.NotInstalled);
        Done(ToastKind.Success, "Client désinstallé", L.FormatFrench(
            "{0} fichiers supprimés · {1} libérés. Vos données conservées restent dans le dossier.",
            result.FilesRemoved, Fmt.Size(result.BytesRemoved)));
    }

    /// <summary>
    /// Runs one transfer operation: sets Op and Transfer, feeds its progress to the UI thread, and
    /// turns a cancel into a toast and a failure into the error dialog. Returns null unless the
    /// work completed; the client state is read again in every case.
    /// </summary>
    private async Task<T?> RunTransferAsync<T>(Operation op, string firstMessage,
        Func<TransferPause, IProgress<TransferProgress>, CancellationToken, Task<T?>> work,
        Action retry, string? cancelNote = null) where T : class
    {
        using var cts = new CancellationTokenSource();
        var pause = new TransferPause();
        (_opCts, _pause, Transfer) = (cts, pause, new TransferProgress(TransferPhase.Preparing, firstMessage));
        SetOp(op);
        Log.Info($"opération {op} démarrée");
        // A report queued just before the end arrives after it; the token check drops it.
        var progress = OnUi<TransferProgress>(p =>
        {
            if (_opCts != cts) return;
            Transfer = p;
            Raise("transfer");
        });
        try
        {
            var result = await work(pause, progress, cts.Token);
            Log.Info($"opération {op} terminée");
            return result;
        }
        catch (Exception) when (cts.IsCancellationRequested)
        {
            Log.Info($"opération {op} annulée");
            Toast(ToastKind.Info, "Opération annulée", cancelNote);
            return null;
        }
        catch (Exception ex)
        {
            var error = Errors.From(ex);
            Log.Error($"opération {op} en échec : {error.Report()}", ex);
            ShowError(error, error.Retryable ? retry : null);
            return null;
        }
        finally
        {
            (_opCts, _pause, Transfer) = (null, null, null);
            SetOp(Operation.None);
            if (Preview) Raise("client");
            else if (!_disposed) await RefreshClientAsync();
        }
    }

    public void PauseTransfer()
    {
        if (_pause is null || Op == Operation.Uninstalling) return;
        _pause.Pause();
        Raise("transfer");
    }

    public void ResumeTransfer()
    {
        if (_pause is null) return;
        _pause.Resume();
        Raise("transfer");
    }

    /// <summary>Cancels the running operation (transfer or play watch; a running game keeps running).</summary>
    public void CancelOperation() => _opCts?.Cancel();

    public async Task ChangeClientFolderAsync()
    {
        if (IsBusy)
        {
            Toast(ToastKind.Warning, "Opération en cours", "Attendez la fin de l'opération avant de changer de dossier.");
            return;
        }
        if (_shell is null) return;
        var dir = await _shell.PickFolder("Choisissez le dossier qui contient (ou contiendra) le client du jeu.");
        if (dir is null) return;
        if (Preview) { Toast(ToastKind.Info, "Mode aperçu", PreviewData.NothingChanged); return; }
        Settings.ClientDirectory = dir;
        Log.Info("dossier du jeu : " + GameFiles.ClientDir);
        Toast(ToastKind.Success, "Dossier enregistré", GameFiles.ClientDir);
        await RefreshClientAsync();
    }

    // ---------------------------------------------------------------- play

    /// <summary>
    /// Launching until the client process starts, then Playing until the session ends. With
    /// MinimizeOnPlay the window is minimized once the game starts and restored at the end.
    /// </summary>
    public async Task PlayAsync()
    {
        if (IsBusy || Session is not { } session) return;
        if (!Preview && Client != ClientState.Ready)
        {
            ShowError(Errors.NotInstalled(), null);
            return;
        }
        using var cts = new CancellationTokenSource();
        _opCts = cts;
        Play = new PlayStatus(PlayPhase.CheckingServer, "Vérification du serveur…", 1, PlaySession.MaxAttempts);
        SetOp(Operation.Launching);
        var minimized = false;
        var progress = OnUi<PlayStatus>(status =>
        {
            if (_opCts != cts) return;
            Play = status;
            if (Op == Operation.Launching && status.Phase is >= PlayPhase.Starting and < PlayPhase.Closed)
            {
                SetOp(Operation.Playing);
                if (Settings.MinimizeOnPlay && !Preview && _shell is not null)
                {
                    minimized = true;
                    _shell.SetWindowMinimized(true);
                }
            }
            Raise("play");
        });
        LauncherError? error;
        try
        {
            error = Preview ? await PreviewData.PlayAsync(progress, cts.Token)
                : await Task.Run(() => new PlaySession(Api, session, progress.Report).RunAsync(cts.Token), cts.Token);
        }
        catch (Exception) when (cts.IsCancellationRequested) { error = null; }
        catch (Exception ex) { error = Errors.From(ex); }
        finally
        {
            _opCts = null;
            Play = null;
            SetOp(Operation.None);
            if (minimized && !_disposed) _shell?.SetWindowMinimized(false);
        }
        if (cts.IsCancellationRequested) return;
        if (error is null)
        {
            Toast(ToastKind.Success, "Partie terminée", Preview ? PreviewData.GameNotStarted : "Content de vous revoir. Prêt pour la suivante ?");
            return;
        }
        Log.Warn("partie en échec : " + error.Report(), null);
        if (IsExpired(error)) ExpireSession();
        else ShowError(error, () => _ = PlayAsync());
    }

    // ---------------------------------------------------------------- staff console

    /// <summary>Hidden for players; for staff, the published version against the installed one.</summary>
    private async Task RefreshConsoleAsync()
    {
        if (Session is not { Account.IsStaff: true } session)
        {
            ConsoleStatus = StaffConsoleStatus.Hidden;
            Raise("console");
            return;
        }
        var ct = _sessionCts.Token;
        ConsoleStatus = StaffConsoleStatus.Checking;
        Raise("console");
        try
        {
            var release = await Api.GetStaffConsoleAsync(session.AccessToken, ct);
            if (ct.IsCancellationRequested) return;
            var installed = StaffConsole.InstalledVersion;
            ConsoleStatus = installed is null ? StaffConsoleStatus.NeedsInstall
                : installed == release.Version ? StaffConsoleStatus.UpToDate
                : StaffConsoleStatus.NeedsUpdate;
        }
        catch (Exception) when (ct.IsCancellationRequested) { return; }
        catch (Exception ex)
        {
            var error = Errors.From(ex);
            Log.Warn("console F8 indisponible : " + error.Report(), null);
            if (IsExpired(error)) { ExpireSession(); return; }
            ConsoleStatus = StaffConsoleStatus.Unavailable;
        }
        Raise("console");
    }

    public async Task InstallStaffConsoleAsync()
    {
        if (Session is not { Account.IsStaff: true } session || ConsoleStatus is StaffConsoleStatus.Installing) return;
        if (Op is Operation.Launching or Operation.Playing || (!Preview && GameFiles.IsGameRunning()))
        {
            Toast(ToastKind.Warning, "Fermez le jeu d'abord", "La console est utilisée pendant la partie. Installez-la quand le jeu est fermé.");
            return;
        }
        var before = ConsoleStatus;
        var ct = _sessionCts.Token;
        ConsoleStatus = StaffConsoleStatus.Installing;
        Raise("console");
        try
        {
            if (Preview) await Task.Delay(1500, ct);
            else
            {
                var release = await Api.GetStaffConsoleAsync(session.AccessToken, ct);
                await Task.Run(() => StaffConsole.InstallAsync(Api, session.AccessToken, release, ct), ct);
                Log.Info($"console F8 {release.Version} installée");
            }
            ConsoleStatus = StaffConsoleStatus.UpToDate;
            Toast(ToastKind.Success, "Console F8 installée",
                Preview ? PreviewData.NothingChanged : "Elle s'ouvrira au prochain lancement du jeu.");
        }
        catch (Exception) when (ct.IsCancellationRequested) { return; }
        catch (Exception ex)
        {
            var error = Errors.From(ex);
            Log.Error("installation de la console F8 impossible", ex);
            if (IsExpired(error)) { ExpireSession(); return; }
            ConsoleStatus = before;
            ShowError(error, () => _ = InstallStaffConsoleAsync());
        }
        Raise("console");
    }

    // ---------------------------------------------------------------- support

    public async Task<ReportReceipt> SendReportAsync(ReportSubmission report, CancellationToken ct)
    {
        if (Preview)
        {
            await Task.Delay(600, ct);
            return PreviewData.Receipt();
        }
        var session = Session ?? throw new LauncherException(Errors.SessionExpired());
        try { return await Api.SendReportAsync(session.AccessToken, report, ct); }
        catch (LauncherException ex) when (IsExpired(ex.Error))
        {
            ExpireSession();
            throw;
        }
    }

    /// <summary>Writes the diagnostic .zip, then shows it in Explorer.</summary>
    public void ExportDiagnostic()
    {
        try
        {
            var path = SupportReport.ExportDiagnostic(InstalledVersion);
            Log.Info("rapport de diagnostic : " + path);
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
            Toast(ToastKind.Success, "Rapport de diagnostic", path);
        }
        catch (Exception ex)
        {
            Log.Error("export du diagnostic impossible", ex);
            ShowError(Errors.From(ex), null);
        }
    }

    // ---------------------------------------------------------------- preview

    private void OpenPreviewSession()
    {
        Session = PreviewData.Session;
        (GameStatus, ServerOnline, PingMs) = (PreviewData.Status, true, PreviewData.PingMs);
        Profile = Loadable<Profile>.Ready(PreviewData.Profile);
        Leaderboard = Loadable<Leaderboard>.Ready(PreviewData.Leaderboard);
        Notes = Loadable<List<PatchNote>>.Ready(PreviewData.Notes);
        ConsoleStatus = StaffConsoleStatus.NeedsInstall;
        PreviewSetClient(ClientState.Ready);
        foreach (var what in new[] { "server", "profile", "leaderboard", "notes", "console" }) Raise(what);
    }

    private void SignInPreview()
    {
        OpenPreviewSession();
        Raise("session");
        Toast(ToastKind.Info, "Mode aperçu", "Mode aperçu : aucun appel d'authentification.");
    }

    // ---------------------------------------------------------------- plumbing

    /// <summary>
    /// Reports from worker threads are queued to the UI thread through the shell's dispatcher, in
    /// order; a report made on the UI thread runs at once.
    /// </summary>
    private IProgress<T> OnUi<T>(Action<T> handler) => new UiProgress<T>(_shell?.Dispatcher, handler);

    private sealed class UiProgress<T>(System.Windows.Threading.Dispatcher? ui, Action<T> handler) : IProgress<T>
    {
        public void Report(T value)
        {
            if (ui is null || ui.CheckAccess()) handler(value);
            else ui.InvokeAsync(() => handler(value));
        }
    }

    /// <summary>The buttons of every page depend on Op, whatever channel they listen to.</summary>
    private void SetOp(Operation op)
    {
        Op = op;
        foreach (var what in new[] { "client", "transfer", "play" }) Raise(what);
    }

    /// <summary>The end-of-operation toast; in preview its message says that nothing was changed.</summary>
    private void Done(ToastKind kind, string title, string message)
        => Toast(kind, title, Preview ? PreviewData.NothingChanged : message);

    // After Dispose the window is closing: nothing more is shown or raised.
    private void Raise(string what) { if (!_disposed) Changed?.Invoke(what); }

    private void Toast(ToastKind kind, string title, string? message = null, string? code = null,
        Action? action = null, string? actionLabel = null)
    { if (!_disposed) _shell?.Toast(kind, title, message, code, action, actionLabel); }

    private void ShowError(LauncherError error, Action? retry) { if (!_disposed) _shell?.ShowError(error, retry); }

    private Task<bool> Confirm(string title, string message, string confirm, string? detail = null,
        string icon = Icons.Download)
        => _shell is null || _disposed ? Task.FromResult(false)
            : _shell.Confirm(title, message, confirm, detail: detail, icon: icon);

    /// <summary>Cancels every background job; a running game is left alone.</summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _life.Cancel();
        _sessionCts.Cancel();
        _opCts?.Cancel();
        _pause?.Resume();
        Api.Dispose();
    }
}
