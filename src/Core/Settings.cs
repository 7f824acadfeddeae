/*
 * Keeps user settings in an in-memory JSON object that Load fills from the settings file and that
 * every property setter rewrites to disk in full. Getters read under a lock and fall back to a
 * default when a key is missing, has the wrong JSON type, or holds a blank string. Setters remove
 * the key on null, save, then raise Changed. Until Load runs, reads see an empty object and return
 * defaults.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZALRATEC.Next.Core;

/// <summary>Réglages persistés dans settings.json. Changed est levé après chaque modification.</summary>
internal static class Settings
{
    public static event System.Action? Changed;

    public static string Language { get => L.NormalizeLanguage(ReadString("language")); set => Write("language", L.NormalizeLanguage(value)); }
    /// <summary>
    /// A stored relative path reads as null, and the setter stores Path.GetFullPath, so a relative
    /// value is resolved against the current directory.
    /// </summary>
    public static string? ClientDirectory { get => ReadString("clientDir") is { } dir && Path.IsPathRooted(dir) ? dir : null; set => Write("clientDir", value is null ? null : Path.GetFullPath(value)); }
    /// <summary>
    /// With no stored value, motion is reduced when Windows client-area animation is turned off.
    /// </summary>
    public static bool ReduceMotion { get => ReadBool("reduceMotion") ?? !System.Windows.SystemParameters.ClientAreaAnimation; set => Write("reduceMotion", value); }
    public static bool MinimizeOnPlay { get => ReadBool("minimizeOnPlay") ?? true; set => Write("minimizeOnPlay", value); }
    public static bool AutoUpdateLauncher { get => ReadBool("autoUpdateLauncher") ?? true; set => Write("autoUpdateLauncher", value); }
    /// <summary>Tentatives de mise à jour du launcher déjà faites, persistées entre deux lancements.</summary>
    public static string? LauncherUpdateAttempt { get => ReadString("launcherUpdateAttempt"); set => Write("launcherUpdateAttempt", value); }
    /// <summary>
    /// The setter also switches the log level immediately, matching what Load applies at startup.
    /// </summary>
    public static bool VerboseLogs { get => ReadBool("verboseLogs") ?? false; set { Write("verboseLogs", value); Log.Minimum = value ? LogLevel.Debug : LogLevel.Info; } }

    private static readonly object Gate = new();
    private static JsonObject _root = new();

    public static void Load()
    {
        lock (Gate)
        {
            // Reset first so a missing, empty or non-object file leaves defaults instead of
            // earlier values.
            _root = new JsonObject();
            try
            {
                if (!File.Exists(AppPaths.SettingsFile)) return;
                var json = File.ReadAllText(AppPaths.SettingsFile).TrimStart('\uFEFF').Trim();
                if (json.Length == 0) return;
                // Valid JSON that is not an object, such as an array, is ignored.
                if (JsonNode.Parse(json) is JsonObject obj)
                    _root = obj;
            }
            catch (Exception ex) { Log.Warn("settings.json illisible, valeurs par défaut utilisées", ex); _root = new JsonObject(); }
        }
        Log.Minimum = VerboseLogs ? LogLevel.Debug : LogLevel.Info;
    }

    private static string? ReadString(string key) { lock (Gate) return _root[key] is JsonValue v && v.TryGetValue<string>(out var s) && !string.IsNullOrWhiteSpace(s) ? s : null; }
    private static bool? ReadBool(string key) { lock (Gate) return _root[key] is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null; }
    /// <summary>
    /// Save runs inside the lock so writes serialize. Changed fires after the lock is released, so
    /// handlers can read settings.
    /// </summary>
    private static void Write(string key, JsonNode? value) { lock (Gate) { if (value is null) _root.Remove(key); else _root[key] = value; Save(); } Changed?.Invoke(); }
    private static void Write(string key, string? value) => Write(key, value is null ? null : JsonValue.Create(value));
    private static void Write(string key, bool value) => Write(key, JsonValue.Create(value));

    // Écriture atomique : tmp puis rename, le fichier n'est jamais à moitié écrit.
    private static void Save()
    {
        try
        {
            Directory.CreateDirectory(AppPaths.SettingsDir);
            var tmp = AppPaths.SettingsFile + ".tmp";
            File.WriteAllText(tmp, _root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            // If writing fails, the warning is logged but the in-memory value stays changed.
            File.Move(tmp, AppPaths.SettingsFile, overwrite: true);
        }
        catch (Exception ex) { Log.Warn("settings.json non enregistré", ex); }
    }
}
