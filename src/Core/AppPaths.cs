using System.IO;

namespace ZALRATEC.Next.Core;

/// <summary>
/// Folders and files of the launcher. Each property is computed when read, so ZALRATEC_HOME can
/// move the data folder at any time (tests use it).
/// </summary>
internal static class AppPaths
{
    public static string InstallDir => AppContext.BaseDirectory;
    public static string SettingsDir => Environment.GetEnvironmentVariable("ZALRATEC_HOME") is { Length: > 0 } home
        ? home
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALRATEC");
    public static string SettingsFile => Path.Combine(SettingsDir, "settings.json");
    public static string FontsDir => Path.Combine(SettingsDir, "assets", "fonts");
    public static string LogsDir => Path.Combine(SettingsDir, "logs");
    public static string StaffConsoleDir => Path.Combine(SettingsDir, "console");
}
