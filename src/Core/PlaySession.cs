/*
 * Runs one game launch from the checks before start to the close of the client. RunAsync does
 * local checks and a server check, then makes up to MaxAttempts attempts. Each attempt writes a
 * fresh ticket, starts the executable and hands the process to MonitorAsync. MonitorAsync polls
 * the client's live log every 750 ms, follows its stage, stops it on timeouts and turns how it
 * ended into an AttemptResult. RunAsync then returns success, returns a specific error, or retries
 * after 3 s. Progress is reported through the _status callback, and the same token is checked in
 * every loop and passed to the delays.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;

namespace ZALRATEC.Next.Core;

/// <summary>
/// Paramètres d’une tentative de démarrage. Les seuils laissent le temps aux
/// temporisations lentes du client sans bloquer un utilisateur indéfiniment.
/// </summary>
internal sealed class PlaySession {
    /// <summary>
    /// Also used as the total in every progress status and in the final crash error.
    /// </summary>
    public const int MaxAttempts = 8;
    /// <summary>
    /// The startup timer runs from the start of the attempt while no stage marker has been seen.
    /// The loading timer runs from entry into LoadingWorld.
    /// </summary>
    private static readonly TimeSpan StartupTimeout = TimeSpan.FromSeconds(120);
    private static readonly TimeSpan LoadingTimeout = TimeSpan.FromSeconds(120);
    /// <summary>
    /// Durée passée en jeu avant de considérer la partie stable et de brancher la console.
    /// </summary>
    private static readonly TimeSpan InGameStabilityWindow = TimeSpan.FromSeconds(20);

    private readonly ApiClient _api;
    private readonly Session _session;
    /// <summary>
    /// Called with each new phase, attempt number and total, so callers see progress live.
    /// </summary>
    private readonly Action<PlayStatus> _status;

    public PlaySession(ApiClient api, Session session, Action<PlayStatus> status) {
        _api = api;
        _session = session;
        _status = status;
    }

    /// <summary>
    /// Returns null when the game was played or closed normally, otherwise the error to show;
    /// cancellation surfaces as an exception rather than an error.
    /// </summary>
    public async Task<LauncherError?> RunAsync(CancellationToken ct) {
        // The first 8 characters of a hyphen-free GUID, which tag every log line and diagnostic
        // capture of this launch.
        var operationId = Guid.NewGuid().ToString("N")[..8];
        Log.Info($"op={operationId} lancement demandé");

        #region Garde-fous avant de toucher au patcher
        // Local checks come first, so a running client or missing executable never triggers a
        // network call.
        if (GameFiles.IsGameRunning()) {
            return Errors.AlreadyRunning();
        }
        if (!File.Exists(GameFiles.ExePath)) {
            return Errors.ExeMissing(GameFiles.ExePath);
        }
        try {
            LaunchPreflight.CheckClient(GameFiles.ClientDir, AppPaths.InstallDir);
        } catch (Exception ex) {
            return Errors.From(ex);
        }
        #endregion

        #region Joignabilité du serveur de jeu
        _status(new PlayStatus(PlayPhase.CheckingServer, "Vérification du serveur…", 1, 1));
        // The maintenance LauncherException thrown by ServerReachableAsync is not caught here and
        // reaches the caller.
        if (!await ServerReachableAsync(ct)) {
            return Errors.ServerDown();
        }
        #endregion

        #region Tentatives de démarrage
        // Holds the result of the latest attempt, used to choose the error once every attempt has
        // failed.
        AttemptResult? last = null;
        for (var attempt = 1; attempt <= MaxAttempts; attempt++) {
            ct.ThrowIfCancellationRequested();
            _status(new PlayStatus(PlayPhase.PreparingTicket,
                "Préparation de votre session…", attempt, MaxAttempts));
            // An API LauncherException ends the run with its own error and no retry; file errors
            // while writing the ticket are mapped, and other exceptions propagate.
            try {
                // À chaque tentative : un ticket ne sert qu'une fois.
                GameFiles.WriteGameTicket(await _api.CreateGameTicketAsync(_session.AccessToken, ct));
            } catch (LauncherException ex) {
                return ex.Error;
            } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
                return Errors.From(ex);
            }

            Process process;
            try {
                Log.Info($"op={operationId} attempt={attempt} phase=start");
                // A null process is turned into InvalidOperationException so it is reported like a
                // Win32Exception start failure.
                process = Process.Start(new ProcessStartInfo {
                    FileName = GameFiles.ExePath,
                    WorkingDirectory = GameFiles.ClientDir,
                    UseShellExecute = false,
                }) ?? throw new InvalidOperationException("H1Z1.exe n'a pas renvoyé de processus.");
            } catch (Exception ex) when (ex is Win32Exception or InvalidOperationException) {
                Log.Error($"op={operationId} démarrage impossible", ex);
                return Errors.LaunchFailed(ex.Message);
            }

            // Disposing only releases the handle; by this point MonitorAsync has seen the process
            // exit or has killed it.
            using (process) {
                last = await MonitorAsync(process, attempt, operationId, ct);
            }

            // A stable game counts as success whatever the exit code, so a crash after 20 s in
            // game is not retried.
            if (last.ReachedStableGame || last.Outcome == AttemptOutcome.ClosedAfterGame) {
                _status(new PlayStatus(PlayPhase.Closed, "Partie terminée.", attempt, MaxAttempts));
                return null;
            }
            if (last.Outcome == AttemptOutcome.AuthenticationRejected) {
                return Errors.TicketRejected();
            }
            // Outcomes that AttemptResult marks as not retryable end the run as a normal close,
            // with no error.
            if (!last.ShouldRetry) {
                _status(new PlayStatus(PlayPhase.Closed, "Jeu fermé.", attempt, MaxAttempts));
                return null;
            }
            // No wait follows the last attempt; the 3 s pause can be cut short by cancellation.
            if (attempt < MaxAttempts) {
                _status(new PlayStatus(PlayPhase.Starting,
                    $"Le client a rencontré un problème — nouvelle tentative {attempt + 1}/{MaxAttempts}…",
                    attempt, MaxAttempts));
                await Task.Delay(TimeSpan.FromSeconds(3), ct);
            }
        }
        #endregion

        // A loading timeout, whose exit code is the launcher's kill, and a loading exit with no exit
        // code or exit code 0 are reported as a load timeout. Anything else, including a loading
        // exit with a non-zero code, is reported as a start crash. The loop always runs at least
        // once, so last is set here.
        return last?.Outcome is AttemptOutcome.LoadingTimedOut
            || last?.Outcome is AttemptOutcome.ExitedWhileLoading && last.ExitCode is null or 0
                ? Errors.LoadTimeout()
                : Errors.ClientCrashedAtStart(MaxAttempts, last?.ExitHex);
    }

    /// <summary>
    /// Avec un serveur de jeu local on vérifie que ses ports UDP écoutent. Sinon le launcher
    /// interroge le statut officiel pour ne pas afficher « lancer » pendant une maintenance.
    /// </summary>
    private async Task<bool> ServerReachableAsync(CancellationToken ct) {
        // With a local server, only this machine's active UDP listeners are checked, and both
        // ports must be open.
        if (Config.IsLocalGameServer) {
            var ports = IPGlobalProperties.GetIPGlobalProperties()
                .GetActiveUdpListeners().Select(e => e.Port).ToHashSet();
            return ports.Contains(20042) && ports.Contains(60000);
        }
        GameServiceStatus? status = await _api.GetGameStatusAsync(ct);
        // Le message est déjà propre côté API : le court-circuit (return false) l’aplatirait.
        if (status is { Maintenance: true }) {
            throw new LauncherException(new LauncherError(
                "E-GAME-010",
                "Maintenance en cours",
                "Le serveur de jeu est en maintenance. Réessayez plus tard.",
                null,
                true,
                null), null);
        }
        // A null status counts as unreachable.
        return status?.CanPlay ?? false;
    }

    /// <summary>
    /// Supervise une tentative à partir du log live du client.
    /// </summary>
    private async Task<AttemptResult> MonitorAsync(Process process, int attempt, string operationId, CancellationToken ct) {
        // Starts the startup timer and is also passed to ReadLiveLogTail on every poll.
        var startedAt = DateTimeOffset.UtcNow;
        ClientStage stage = ClientStage.Starting;
        DateTimeOffset? loadingSince = null;
        DateTimeOffset? inGameSince = null;
        bool reachedStableGame = false;
        bool consoleStarted = false;
        // Starting at -1 lets the first relogin marker, at any position, trigger a ticket.
        long lastReloginPosition = -1;

        _status(new PlayStatus(PlayPhase.Starting, "Démarrage du client…", attempt, MaxAttempts));

        while (true) {
            ct.ThrowIfCancellationRequested();

            // The tail is read before the exit check, so the log written just before exit is still
            // examined for an authentication rejection.
            var (tail, writePosition) = GameFiles.ReadLiveLogTail(startedAt);

            // On interroge l'état du processus plutôt que d'attendre l'événement de fin.
            process.Refresh();
            // Authentication rejection takes priority, then a stable game, then the stage the
            // client was in when it exited.
            if (process.HasExited) {
                AttemptOutcome outcome;
                if (GameFiles.WasAuthenticationRejected(tail)) {
                    outcome = AttemptOutcome.AuthenticationRejected;
                } else {
                    outcome = reachedStableGame
                        ? AttemptOutcome.ClosedAfterGame
                        : stage switch {
                            ClientStage.TitleScreen => AttemptOutcome.ClosedAtMenu,
                            ClientStage.LoadingWorld => AttemptOutcome.ExitedWhileLoading,
                            ClientStage.InGame => AttemptOutcome.CrashedInGame,
                            _ => AttemptOutcome.ExitedBeforeMenu,
                        };
                }
                var result = new AttemptResult(outcome, stage, process.Id, process.ExitCode,
                    DateTimeOffset.UtcNow - startedAt, reachedStableGame);
                Log.Info($"op={operationId} attempt={attempt} pid={result.ProcessId} outcome={outcome} stage={stage} "
                         + $"elapsed={result.Elapsed.TotalSeconds:F1}s exit={result.ExitHex}");

                // Diagnostics are kept only for failures; a stable game or a close from the menu
                // leaves none.
                if (!reachedStableGame && outcome != AttemptOutcome.ClosedAtMenu) {
                    GameFiles.CaptureAttemptDiagnostics(operationId, attempt,
                        $"outcome={outcome}{Environment.NewLine}stage={stage}{Environment.NewLine}"
                        + $"exit={result.ExitHex}{Environment.NewLine}elapsed={result.Elapsed.TotalSeconds:F1}s{Environment.NewLine}");
                }
                return result;
            }

            // An empty tail, or one without a marker, keeps the previous stage and leaves the timers
            // running.
            if (tail.Length > 0) {
                ClientStage detected = GameFiles.DetectClientStage(tail);
                // A detected Starting is ignored, so once any later marker is seen the startup
                // timeout no longer applies.
                if (detected != stage && detected != ClientStage.Starting) {
                    stage = detected;
                    // Each timer is cleared on leaving its stage, so every new entry into loading
                    // or in-game starts its timer afresh.
                    loadingSince = stage == ClientStage.LoadingWorld ? loadingSince ?? DateTimeOffset.UtcNow : null;
                    inGameSince = stage == ClientStage.InGame
                                  ? DateTimeOffset.UtcNow
                                  : null;
                    Log.Info($"op={operationId} attempt={attempt} pid={process.Id} stage={stage}");
                    Publish(stage, attempt);
                }
                // The marker's absolute position, writePosition plus offset, identifies it across
                // polls. For example, 5000 + 120 = 5120 triggers once, and the same marker seen
                // again gives 5120, which is not greater, so no second ticket is written.
                if (stage == ClientStage.LoadingWorld
                    && GameFiles.NeedsReloginTicket(tail, out int reloginOffset)
                    && writePosition + reloginOffset > lastReloginPosition) {
                    lastReloginPosition = writePosition + reloginOffset;
                    await RefreshTicketAsync(operationId, ct);
                }
            }

            // One timestamp is shared by the three timer checks of this poll.
            var now = DateTimeOffset.UtcNow;
            // Console seulement après un temps passé en jeu.
            if (stage == ClientStage.InGame && inGameSince is { } enteredAt
                && now - enteredAt >= InGameStabilityWindow) {
                if (!reachedStableGame) {
                    reachedStableGame = true;
                    Log.Info($"op={operationId} attempt={attempt} jeu stable");
                }
                // Checked on every poll while in game, so a watcher that has stopped is started
                // again.
                if (!consoleStarted || !StaffConsole.IsWatcherRunning()) {
                    consoleStarted = true;
                    StaffConsole.StartWatcher(_session.Account, process, operationId);
                }
            }
            if (stage == ClientStage.Starting && now - startedAt >= StartupTimeout) {
                return await StopAsync(process, attempt, operationId, stage, AttemptOutcome.StartupTimedOut,
                    startedAt);
            }
            // The loading timeout no longer applies once the game was stable, for example while
            // loading between matches.
            if (stage == ClientStage.LoadingWorld && !reachedStableGame && loadingSince is { } since
                && now - since >= LoadingTimeout) {
                return await StopAsync(process, attempt, operationId, stage, AttemptOutcome.LoadingTimedOut,
                    startedAt);
            }
            // The cancellable delay throws on cancellation, ending monitoring without a result.
            await Task.Delay(750, ct);
        }
    }

    /// <summary>
    /// Stages without their own label, such as Starting, are shown as the client starting.
    /// </summary>
    private void Publish(ClientStage stage, int attempt) {
        var (phase, label) = stage switch {
            ClientStage.TitleScreen => (PlayPhase.TitleScreen, "Client prêt — choisissez « Enter Game »."),
            ClientStage.LoadingWorld => (PlayPhase.Loading, "Chargement du monde…"),
            ClientStage.InGame => (PlayPhase.InGame, "En jeu. Bon combat !"),
            _ => (PlayPhase.Starting, "Démarrage du client…"),
        };
        _status(new PlayStatus(phase, label, attempt, MaxAttempts));
    }

    // Le client redemande une connexion pendant le chargement : on lui écrit un ticket neuf.
    private async Task RefreshTicketAsync(string operationId, CancellationToken ct) {
        // Only cancellation requested through ct escapes; any other failure is logged and the loop
        // continues.
        try {
            Log.Info($"op={operationId} retour au lobby détecté, nouveau ticket");
            GameFiles.WriteGameTicket(await _api.CreateGameTicketAsync(_session.AccessToken, ct));
        } catch (OperationCanceledException) when (ct.IsCancellationRequested) {
            throw;
        } catch (Exception ex) {
            // Le LoadTimeout prendra le relais s'il n'y a pas d'entrée.
            Log.Warn($"op={operationId} ticket de relogin indisponible", ex);
        }
    }

    /// <summary>
    /// Kills the whole process tree and waits for it; if that throws, the error is logged and a
    /// result is still returned.
    /// </summary>
    private static async Task<AttemptResult> StopAsync(Process process, int attempt, string operationId,
        ClientStage stage, AttemptOutcome outcome, DateTimeOffset startedAt) {
        try {
            process.Kill(entireProcessTree: true);
            // The wait takes no token, so cancellation cannot interrupt it.
            await process.WaitForExitAsync();
        } catch (Exception ex) {
            Log.Warn("arrêt du client impossible", ex);
        }
        // The exit code is null if the process could not be stopped; reachedStableGame is always
        // false here, since timeouts only stop unstable attempts.
        var result = new AttemptResult(outcome, stage, process.Id,
            process.HasExited ? process.ExitCode : null,
            DateTimeOffset.UtcNow - startedAt, false);
        Log.Warn($"op={operationId} attempt={attempt} pid={result.ProcessId} outcome={outcome} "
                 + $"stage={stage} elapsed={result.Elapsed.TotalSeconds:F1}s", null);
        // Diagnostics are always kept for timeouts, with only the outcome and stage recorded.
        GameFiles.CaptureAttemptDiagnostics(operationId, attempt,
            $"outcome={outcome}{Environment.NewLine}stage={stage}{Environment.NewLine}");
        return result;
    }
}
