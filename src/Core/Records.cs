namespace ZALRATEC.Next.Core;

/// <summary>Compte connecté ; le rôle vient du profil.</summary>
internal sealed record Account(string Username, string? Role)
{
    public bool IsAdmin => Role == "admin";
    public bool IsStaff => Role is "admin" or "moderator";
}

/// <summary>Session en mémoire seulement : elle n'est jamais écrite sur le disque.</summary>
internal sealed record Session(string AccessToken, Account Account, DateTimeOffset? ExpiresAt);

internal sealed record GameServiceStatus(bool Maintenance, bool CanPlay, int Players);

internal sealed record PlayStatus(PlayPhase Phase, string Message, int Attempt, int MaxAttempts);

/// <summary>Bilan d'une tentative de démarrage du client.</summary>
internal sealed record AttemptResult(
    AttemptOutcome Outcome, ClientStage Stage, int ProcessId, int? ExitCode, TimeSpan Elapsed, bool ReachedStableGame)
{
    public string? ExitHex => ExitCode is { } code ? "0x" + code.ToString("X8") : null;

    public bool ShouldRetry => Outcome is AttemptOutcome.ExitedBeforeMenu or AttemptOutcome.StartupTimedOut
        or AttemptOutcome.ExitedWhileLoading or AttemptOutcome.LoadingTimedOut or AttemptOutcome.CrashedInGame;
}

/// <summary>Version de la console F8 publiée pour le staff.</summary>
internal sealed record StaffConsoleRelease(string Version, long Size, string Sha256, string Url);
