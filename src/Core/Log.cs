using System.IO;

namespace ZALRATEC.Next.Core;

/// <summary>Journal du launcher : une ligne « heure [NIVEAU] message » par entrée, dans logs/launcher.log.</summary>
internal static class Log
{
    private static readonly object Gate = new();

    public static LogLevel Minimum { get; set; } = LogLevel.Info;
    public static string FilePath => Path.Combine(AppPaths.LogsDir, "launcher.log");

    public static void Debug(string message) => Write(LogLevel.Debug, message, null);
    public static void Info(string message) => Write(LogLevel.Info, message, null);
    public static void Warn(string message, Exception? ex) => Write(LogLevel.Warn, message, ex);
    public static void Error(string message, Exception? ex) => Write(LogLevel.Error, message, ex);

    private static void Write(LogLevel level, string message, Exception? ex)
    {
        if (level < Minimum) return;
        var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff} [{level.ToString().ToUpperInvariant()}] {message}"
                   + (ex is null ? "" : Environment.NewLine + ex) + Environment.NewLine;
        lock (Gate)
        {
            // A log that cannot be written must never stop the launcher.
            try
            {
                Directory.CreateDirectory(AppPaths.LogsDir);
                File.AppendAllText(FilePath, line);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
