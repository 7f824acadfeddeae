using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace ZALRATEC.Next.Core;

/// <summary>
/// Console F8 du staff : installée depuis l'API réservée au staff, lancée à côté du jeu et
/// arrêtée avec lui.
/// </summary>
internal static class StaffConsole
{
    private static readonly object Gate = new();
    private static Process? _watcher;

    private static string ExePath => Path.Combine(AppPaths.StaffConsoleDir, "ZALRATEC.Console.exe");
    private static string VersionFile => Path.Combine(AppPaths.StaffConsoleDir, "version.txt");

    public static string? InstalledVersion
        => File.Exists(ExePath) && File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : null;

    /// <summary>Downloads the release, checks its size and SHA-256, then puts it in place.</summary>
    public static async Task InstallAsync(ApiClient api, string token, StaffConsoleRelease release, CancellationToken ct)
    {
        Directory.CreateDirectory(AppPaths.StaffConsoleDir);
        var part = ExePath + ".part";
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        await using (var source = await api.OpenReadAsync(release.Url, token, ct))
        await using (var target = File.Create(part))
        {
            var buffer = new byte[81920];
            long total = 0;
            int n;
            while ((n = await source.ReadAsync(buffer, ct)) > 0)
            {
                total += n;
                if (total > release.Size)
                    throw new LauncherException(Errors.ConsoleInvalid("La console reçue est plus grosse qu'annoncé."));
                hash.AppendData(buffer, 0, n);
                await target.WriteAsync(buffer.AsMemory(0, n), ct);
            }
            if (total != release.Size)
                throw new LauncherException(Errors.ConsoleInvalid("La console reçue est incomplète."));
        }
        if (!Convert.ToHexString(hash.GetHashAndReset()).Equals(release.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            File.Delete(part);
            throw new LauncherException(Errors.CorruptFile("ZALRATEC.Console.exe"));
        }
        File.Move(part, ExePath, overwrite: true);
        File.WriteAllText(VersionFile, release.Version);
    }

    /// <summary>
    /// Staff accounts with an installed console only: starts the console with the game's process
    /// id and stops it when the game exits.
    /// </summary>
    public static void StartWatcher(Account account, Process game, string operationId)
    {
        if (!account.IsStaff || InstalledVersion is null || IsWatcherRunning()) return;
        Process watcher;
        try
        {
            watcher = Process.Start(new ProcessStartInfo(ExePath, game.Id.ToString())
            {
                UseShellExecute = false,
                WorkingDirectory = AppPaths.StaffConsoleDir,
            })!;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Log.Warn($"op={operationId} console F8 non démarrée", ex);
            return;
        }
        lock (Gate) _watcher = watcher;
        Log.Info($"op={operationId} console F8 démarrée pid={watcher.Id}");
        _ = Task.Run(async () =>
        {
            // The game's Process may be disposed once its attempt ends: that ends the watch too.
            try { await game.WaitForExitAsync(); }
            catch (Exception ex) when (ex is InvalidOperationException or ObjectDisposedException) { }
            try { if (!watcher.HasExited) watcher.Kill(entireProcessTree: true); }
            catch (InvalidOperationException) { }
            Log.Info($"op={operationId} console F8 arrêtée");
        });
    }

    public static bool IsWatcherRunning()
    {
        lock (Gate) return _watcher is { HasExited: false };
    }
}
