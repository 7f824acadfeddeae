using System.IO;

namespace ZALRATEC.Next.Core;

/// <summary>Contrôles du dossier du client avant un lancement.</summary>
internal static class LaunchPreflight
{
    /// <summary>
    /// Refuses a client folder inside the launcher's own folder, and an installation that lacks a
    /// file of its saved catalogue.
    /// </summary>
    public static void CheckClient(string clientDir, string installDir)
    {
        static string Folder(string dir) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(dir)) + Path.DirectorySeparatorChar;
        if (Folder(clientDir).StartsWith(Folder(installDir), StringComparison.OrdinalIgnoreCase))
            throw new LauncherException(Errors.ClientInsideLauncher(clientDir));

        foreach (var file in ClientSync.ReadInstalled(clientDir)?.Files ?? [])
            if (!File.Exists(Path.Combine(clientDir, file.Path)))
                throw new LauncherException(Errors.InstallIncomplete(file.Path));
    }
}
