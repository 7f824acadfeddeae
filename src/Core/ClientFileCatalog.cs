using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;

namespace ZALRATEC.Next.Core;

/// <summary>
/// Ein Eintrag des File-Katalogs: relativer Pfad, Größe und SHA-256-Prüfsumme.
/// </summary>
internal sealed record ClientFileEntry(string Path, long Size, string Sha256);

/// <summary>
/// Inkrementelles File-Katalog-Manifest des Servers, Grundlage des Client-Syncs.
/// </summary>
internal sealed record ClientFileCatalog(
    int SchemaVersion,
    string Version,
    int FileCount,
    long TotalBytes,
    string BaseUrl,
    List<ClientFileEntry> Files);

/// <summary>
/// Ergebnis eines Sync-Durchlaufs.
/// </summary>
internal sealed record ClientSyncResult(
    bool WasUpdate,
    bool FullArchive,
    int FilesChecked,
    int FilesDownloaded,
    long BytesDownloaded)
{
    /// <summary>
    /// Shared result for a run that found nothing to sync: no update, no full archive, all counters
    /// zero. Record equality compares values, so any result built with the same zeros and flags
    /// equals this instance. Its properties are init-only, so sharing one instance cannot leak
    /// changes.
    /// </summary>
    public static readonly ClientSyncResult AlreadyCurrent = new(false, false, 0, 0, 0);
}

/// <summary>
/// Fortschritts-Meldung des Client-Sync-Pfads.
/// </summary>
internal sealed record TransferProgress(
    TransferPhase Phase,
    string Message,
    long BytesDone = 0,
    long BytesTotal = 0,
    double BytesPerSecond = 0,
    TimeSpan? Eta = null,
    int FilesDone = 0,
    int FilesTotal = 0)
{
    /// <summary>
    /// Bruchanteil im Bereich <c>[0, 1]</c>; <c>0</c>, wenn keine Gesamtgröße ableitbar
    /// ist.
    /// </summary>
    public double Fraction => BytesTotal > 0 ? Math.Clamp((double)BytesDone / BytesTotal, 0, 1) : 0;

    /// <summary>
    /// <see langword="true"/>, wenn eine deterministische Fortschrittsanzeige möglich
    /// ist.
    /// </summary>
    public bool Determinate => BytesTotal > 0;
}
