namespace ZALRATEC.Next.Core;

/// <summary>
/// Eingang/Ausgang-Records für das strukturierte JSON, in dem der Edge unsere
/// Anfragen beantwortet (Patch-Notizen, Geräte-OAuth).
/// </summary>

/// <summary>Ticket für den Spielstart: der Edge mintiert es frisch pro Start.</summary>
internal sealed record GameTicket(string Value, DateTimeOffset ExpiresAt);

/// <summary>Eine Patch-Notiz, wie der Edge sie liefert.</summary>
internal sealed record PatchNote(string Title, string Body, DateTimeOffset PublishedAt)
{
    /// <summary>Die erste inhaltstragende Zeile des Bodys — für die kompakte Liste.</summary>
    public string Summary => Body
        .Replace("\r\n", "\n")
        .Split('\n')
        .Select(line => line.Trim())
        .FirstOrDefault(line => line.Length > 3) is { Length: > 0 } first
            ? (first.Length <= 140 ? first : first[..137] + "…")
            : string.Empty;
}

/// <summary>Antwort des Edges auf den Geräte-Start.</summary>
internal sealed record DeviceStart(
    string DeviceCode,
    string UserCode,
    string VerificationUri,
    int ExpiresIn,
    int Interval);

/// <summary>Ergebnis eines Geräte-Abfrage-Tics.</summary>
internal sealed record DevicePollResult(
    DevicePollStatus Status,
    string? AccessToken = null,
    string? Username = null,
    DateTimeOffset? ExpiresAt = null);
