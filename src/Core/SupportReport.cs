/*
 * Reads the tail of the launcher log and, optionally, of the game client logs, and scrubs tokens,
 * credential-like key values, user folder names, e-mail and IPv4 addresses and machine names from
 * them. Prepare packs the result into an unsent ReportSubmission that Preview renders as text, and
 * ExportDiagnostic writes it into a timestamped zip instead. ReadTail is the shared path, so every
 * log excerpt goes through Redact before either caller sees it. Missing or blank files are
 * skipped.
 */
using System.IO;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace ZALRATEC.Next.Core;

internal sealed record ReportDetails(
    string Id,
    string Excerpt,
    DateTimeOffset ExpiresAt
);

/// <summary>
/// Builds a deliberately small and aggressively redacted support report. Nothing
/// is sent by this class; it only returns an explicit preview.
/// </summary>
internal static class SupportReport
{
    static readonly Regex Ticket = new(@"(?i)\b(?:lp2\.|Bearer\s+)[A-Za-z0-9._-]+", RegexOptions.Compiled);
    /// <summary>
    /// Group 1 keeps the key, its optional quotes and the separator, and the rest of the line is
    /// replaced, so "password = abc def" becomes "password = [SECRET]".
    /// </summary>
    static readonly Regex Secret = new(@"(?i)(""?(?:password|accessToken|refreshToken|deviceCode|SessionId|ticket|authorization|cookie|internal_api_key|h1z1_ticket_secret)""?\s*[:=]\s*)[^\r\n]+", RegexOptions.Compiled);
    static readonly Regex Home = new(@"(?i)[A-Z]:\\Users\\[^\\\r\n"" ]+", RegexOptions.Compiled);
    static readonly Regex Email = new(@"[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}", RegexOptions.Compiled);
    static readonly Regex Address = new(@"\b(?:[0-9]{1,3}\.){3}[0-9]{1,3}\b", RegexOptions.Compiled);
    static readonly Regex Machine = new(@"(?i)\b(?:DESKTOP|LAPTOP)-[A-Z0-9]+\b", RegexOptions.Compiled);

    public static string Redact(string text)
    {
        text = Ticket.Replace(text, "[SECRET]");
        text = Secret.Replace(text, "$1[SECRET]");
        text = Home.Replace(text, @"C:\Users\[USER]");
        text = Email.Replace(text, "[EMAIL]");
        text = Address.Replace(text, m => System.Net.IPAddress.TryParse(m.Value, out _) ? "[IP]" : m.Value);
        text = Machine.Replace(text, "[PC]");
        // Names of two characters or fewer are skipped, because replacing such short strings
        // everywhere would mangle ordinary text.
        if (Environment.MachineName.Length > 2) text = text.Replace(Environment.MachineName, "[PC]", StringComparison.OrdinalIgnoreCase);
        return text;
    }

    static readonly string[] ClientLogs = ["H1Z1.log", "H1Z1 PlayClient (Live).log", "Login.log", "NetInfo.log"];

    internal static string ReadTail(string file, int lines)
    {
        if (!File.Exists(file)) return "";
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // Only the last 128 KiB (131072 bytes) is read, and the seek may land in the middle of a
        // line.
        var start = Math.Max(0L, stream.Length - 128 * 1024);
        stream.Seek(start, SeekOrigin.Begin);
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        // Drops the partial first line after a mid-file seek.
        if (start > 0) reader.ReadLine();
        // CRLF is normalised so the split on '\n' leaves no trailing '\r'.
        var contents = reader.ReadToEnd().Replace("\0", "").Replace("\r\n", "\n");
        // A request for 0 lines yields 1 line, and a request for 1000 yields 500.
        var selected = contents.Split('\n').TakeLast(Math.Clamp(lines, 1, 500));
        var redacted = Redact(string.Join('\n', selected));
        // Longer text keeps its last 5900 characters behind a 27-character marker, so the result
        // stays under 6000.
        return redacted.Length > 6000 ? "[Extrait limité en taille]\n" + redacted[^5900..] : redacted;
    }

    public static ReportSubmission Prepare(int lines, bool includeClient, string version, string? errorCode = null)
    {
        var sections = new List<ReportSection>();
        void Add(string name, string file)
        {
            var text = ReadTail(file, lines);
            if (!string.IsNullOrWhiteSpace(text)) sections.Add(new(name, text));
        }
        Add("launcher", Log.FilePath);
        if (includeClient)
            foreach (var name in ClientLogs)
                Add(name, Path.Combine(GameFiles.LogsDir, name));
        // A null version or error code becomes an empty string.
        return new ReportSubmission(false, Config.Version, version ?? "", errorCode ?? "", sections);
    }

    /// <summary>
    /// Writes a new .zip in the settings folder with the versions and the redacted tails of the
    /// launcher log, the client logs and the attempt files, and returns its path.
    /// </summary>
    public static string ExportDiagnostic(string? clientVersion)
    {
        Directory.CreateDirectory(AppPaths.SettingsDir);
        // The millisecond stamp keeps quick successive exports apart, since Create mode fails if
        // the file already exists.
        var path = Path.Combine(AppPaths.SettingsDir, $"diagnostic-{DateTime.Now:yyyyMMdd-HHmmss-fff}.zip");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            // Disposing the writer closes the entry, which is needed before the next CreateEntry
            // in Create mode.
            using var writer = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8);
            writer.Write(text);
        }
        // This entry is not passed through Redact.
        Add("versions.txt", $"launcher={Config.Version}\nclient={clientVersion ?? "non installé"}\napi={Config.ApiUrl}\nos={Environment.OSVersion}\n");
        Add("launcher.log", ReadTail(Log.FilePath, 500));
        foreach (var name in ClientLogs)
            Add(name, ReadTail(Path.Combine(GameFiles.LogsDir, name), 500));
        var attempts = Path.Combine(AppPaths.LogsDir, "attempts");
        if (Directory.Exists(attempts))
            foreach (var file in Directory.GetFiles(attempts))
                Add("attempts/" + Path.GetFileName(file), ReadTail(file, 500));
        return path;
    }

    /// <summary>
    /// A report with no sections gives an empty string.
    /// </summary>
    public static string Preview(ReportSubmission report) =>
        string.Join("\n\n", report.Sections.Select(s => $"--- {s.Name} ---\n{s.Content}"));
}
