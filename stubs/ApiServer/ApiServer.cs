// Stand-in for the ZALRATEC API (the game's server), for the tests and for running the launcher
// locally. It reads data.json, client/ and console/ from the data folder on each request, keeps
// tokens, device codes and reports in memory, and computes every answer.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

public static class ApiServer
{
    /// <summary>Builds the stand-in over <paramref name="dataDir"/>; the caller runs or starts it.</summary>
    public static WebApplication Create(string dataDir, params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o =>
            o.SerializerOptions.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase)));
        var app = builder.Build();
        new State(Path.GetFullPath(dataDir)).Map(app);
        return app;
    }

    private enum PollStatus { Pending, Approved }

    private sealed record DataFile(bool Maintenance, int Players, string Season, string ClientVersion,
        string ConsoleVersion, List<AccountData> Accounts, List<NoteData> Notes);
    private sealed record AccountData(string Id, string Username, string? Email, string Password, string? Role,
        string? CharacterName, List<MatchData> Matches)
    {
        public bool IsStaff => Role is "admin" or "moderator";
    }
    private sealed record MatchData(DateTimeOffset EndedAt, int Score, int Placement, int Kills);
    private sealed record NoteData(string Title, string Body, DateTimeOffset PublishedAt);

    private sealed record Credentials(string? Username, string? Password);
    private sealed record PollRequest(string? DeviceCode);
    private sealed record Section(string Name, string Content);
    private sealed record ReportBody(bool Consent, string? LauncherVersion, string? ClientVersion, string? ErrorCode,
        List<Section>? Sections);

    private sealed record Ranking(long Top10Total, int Tier, string TierName, int RankedMatches,
        DateTimeOffset? LastMatch, List<MatchData> Recent);
    private sealed record Thresholds(long Silver, long Gold, long Platinum, long Diamond, long Royalty, long MinMatch);
    private sealed record TokenInfo(string Username, DateTimeOffset ExpiresAt);
    private sealed record Report(string Id, string Username, string LauncherVersion, string ClientVersion,
        string ErrorCode, List<Section> Sections, DateTimeOffset CreatedAt, DateTimeOffset ExpiresAt);

    private sealed class DeviceCode(string userCode, DateTimeOffset expiresAt)
    {
        public string UserCode { get; } = userCode;
        public DateTimeOffset ExpiresAt { get; } = expiresAt;
        public string? Username { get; set; }
    }

    /// <summary>Same defaults as RankThresholds.Default in the Core.</summary>
    private static readonly Thresholds Limits = new(450_000, 700_000, 1_125_000, 1_500_000, 2_065_000, 10);
    private static readonly string[] TierNames = ["Unranked", "Bronze", "Silver", "Gold", "Platinum", "Diamond", "Royalty"];
    private static readonly JsonSerializerOptions ReadOptions = new(JsonSerializerDefaults.Web);

    private sealed class State(string dataDir)
    {
        private readonly ConcurrentDictionary<string, TokenInfo> _tokens = new();
        private readonly ConcurrentDictionary<string, DeviceCode> _devices = new();
        private readonly ConcurrentDictionary<string, Report> _reports = new();
        private string ClientDir => Path.Combine(dataDir, "client");
        private string ConsoleDir => Path.Combine(dataDir, "console");

        public void Map(WebApplication app)
        {
            app.MapGet("/v1/status", () =>
            {
                var d = Load();
                return Results.Ok(new { d.Maintenance, CanPlay = !d.Maintenance, d.Players });
            });

            app.MapPost("/v1/auth/login", (Credentials body) =>
                Find(body.Username, body.Password) is { } account
                    ? Results.Ok(Approved(account.Username))
                    : Error(401, "invalid_credentials"));

            app.MapPost("/v1/auth/device", (HttpRequest request) =>
            {
                var userCode = RandomCode(4, Letters) + "-" + RandomCode(4, Letters);
                var deviceCode = Random(32);
                _devices[deviceCode] = new DeviceCode(userCode, DateTimeOffset.UtcNow.AddSeconds(600));
                return Results.Ok(new
                {
                    DeviceCode = deviceCode, UserCode = userCode,
                    VerificationUri = Base(request) + "/device", ExpiresIn = 600, Interval = 2,
                });
            });

            app.MapGet("/device", () => Page(200, "Connexion ZALRATEC", """
                <form method="post" action="/device">
                <p><label>Code <input name="userCode" autocomplete="off"></label></p>
                <p><label>Identifiant <input name="username"></label></p>
                <p><label>Mot de passe <input name="password" type="password"></label></p>
                <p><button type="submit">Valider</button></p>
                </form>
                """));

            app.MapPost("/device", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var code = new string(form["userCode"].ToString().ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
                var pending = _devices.Values.FirstOrDefault(d =>
                    d.Username is null && d.ExpiresAt > DateTimeOffset.UtcNow && d.UserCode.Replace("-", "") == code);
                if (pending is null) return Page(400, "Code invalide", "<p>Code inconnu ou expiré.</p>");
                if (Find(form["username"], form["password"]) is not { } account)
                    return Page(401, "Refusé", "<p>Identifiant ou mot de passe incorrect.</p>");
                pending.Username = account.Username;
                return Page(200, "OK", "<p>OK — vous pouvez revenir au launcher.</p>");
            }).DisableAntiforgery();

            app.MapPost("/v1/auth/device/poll", (PollRequest body) =>
            {
                if (body.DeviceCode is null || !_devices.TryGetValue(body.DeviceCode, out var device))
                    return Error(400, "invalid_grant");
                if (device.ExpiresAt <= DateTimeOffset.UtcNow)
                {
                    _devices.TryRemove(body.DeviceCode, out _);
                    return Error(400, "expired_token");
                }
                if (device.Username is null) return Results.Ok(new { Status = PollStatus.Pending });
                _devices.TryRemove(body.DeviceCode, out _);
                return Results.Ok(Approved(device.Username));
            });

            app.MapGet("/v1/me", (HttpRequest request) =>
            {
                if (Caller(request) is not { } account) return Error(401, "unauthorized");
                return Results.Ok(new
                {
                    account.Username, account.Role, Load().Season,
                    Ranking = Rank(account), Thresholds = Limits,
                });
            });

            app.MapGet("/v1/leaderboard", () =>
            {
                var d = Load();
                var entries = d.Accounts.Select(a => (Account: a, Ranking: Rank(a)))
                    .OrderByDescending(x => x.Ranking.Top10Total)
                    .Select((x, i) => new
                    {
                        Rank = i + 1, AccountId = x.Account.Id, x.Account.Username, x.Account.CharacterName,
                        x.Ranking.Top10Total, x.Ranking.Tier, x.Ranking.TierName, x.Ranking.RankedMatches,
                        x.Ranking.LastMatch,
                    }).ToList();
                return Results.Ok(new { Entries = entries, d.Season });
            });

            app.MapGet("/v1/notes", () => Results.Ok(Load().Notes));

            app.MapGet("/v1/client/catalog", (HttpRequest request) =>
            {
                var root = ClientDir;
                var files = Directory.Exists(root)
                    ? Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
                        .Select(f => new
                        {
                            Path = Path.GetRelativePath(root, f).Replace('\\', '/'),
                            Size = new FileInfo(f).Length, Sha256 = Sha256(f),
                        })
                        .OrderBy(f => f.Path, StringComparer.Ordinal).ToList()
                    : [];
                return Results.Ok(new
                {
                    SchemaVersion = 1, Version = Load().ClientVersion, FileCount = files.Count,
                    TotalBytes = files.Sum(f => f.Size), BaseUrl = Base(request) + "/files/", Files = files,
                });
            });

            app.MapGet("/files/{**path}", (string path) =>
                Inside(ClientDir, path) is { } file && File.Exists(file)
                    ? Results.File(file, "application/octet-stream", enableRangeProcessing: true)
                    : Error(404, "not_found"));

            app.MapPost("/v1/game/ticket", (HttpRequest request) =>
                Caller(request) is null
                    ? Error(401, "unauthorized")
                    : Results.Ok(new { Value = Random(32), ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(2) }));

            app.MapPost("/v1/reports", (HttpRequest request, ReportBody body) =>
            {
                if (Caller(request) is not { } account) return Error(401, "unauthorized");
                if (!body.Consent) return Error(400, "consent_required");
                var now = DateTimeOffset.UtcNow;
                var report = new Report("R-" + RandomCode(6, Letters + "23456789"), account.Username, body.LauncherVersion ?? "",
                    body.ClientVersion ?? "", body.ErrorCode ?? "", body.Sections ?? [], now, now.AddDays(7));
                _reports[report.Id] = report;
                return Results.Ok(new { report.Id, report.CreatedAt, report.ExpiresAt });
            });

            app.MapGet("/v1/reports", (HttpRequest request) =>
            {
                if (Staff(request) is { } refused) return refused;
                var now = DateTimeOffset.UtcNow;
                var reports = _reports.Values.Where(r => r.ExpiresAt > now).OrderByDescending(r => r.CreatedAt)
                    .Select(r => new { r.Id, r.Username, r.LauncherVersion, r.ErrorCode, r.CreatedAt, r.ExpiresAt })
                    .ToList();
                return Results.Ok(new { Reports = reports });
            });

            app.MapGet("/v1/reports/{id}", (HttpRequest request, string id) =>
            {
                if (Staff(request) is { } refused) return refused;
                if (!_reports.TryGetValue(id, out var r) || r.ExpiresAt <= DateTimeOffset.UtcNow)
                    return Error(404, "not_found");
                var excerpt = string.Join("\n\n", r.Sections.Select(s => $"--- {s.Name} ---\n{s.Content}"));
                return Results.Ok(new { r.Id, Excerpt = excerpt, r.ExpiresAt });
            });

            app.MapGet("/v1/staff/console", (HttpRequest request) =>
            {
                if (Staff(request) is { } refused) return refused;
                var file = Path.Combine(ConsoleDir, "ZALRATEC.Console.exe");
                if (!File.Exists(file)) return Error(404, "not_found");
                return Results.Ok(new
                {
                    Version = Load().ConsoleVersion, Size = new FileInfo(file).Length, Sha256 = Sha256(file),
                    Url = Base(request) + "/console/ZALRATEC.Console.exe",
                });
            });

            app.MapGet("/console/{name}", (HttpRequest request, string name) =>
            {
                if (Staff(request) is { } refused) return refused;
                return Inside(ConsoleDir, name) is { } file && File.Exists(file)
                    ? Results.File(file, "application/octet-stream")
                    : Error(404, "not_found");
            });
        }

        private DataFile Load() =>
            JsonSerializer.Deserialize<DataFile>(File.ReadAllText(Path.Combine(dataDir, "data.json")), ReadOptions)
            ?? throw new InvalidDataException("data.json is empty");

        private AccountData? Find(string? username, string? password) =>
            Load().Accounts.FirstOrDefault(a =>
                string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase) && a.Password == password);

        private object Approved(string username)
        {
            var token = Random(32);
            var expires = DateTimeOffset.UtcNow.AddHours(12);
            _tokens[token] = new TokenInfo(username, expires);
            return new { Status = PollStatus.Approved, AccessToken = token, Username = username, ExpiresAt = expires };
        }

        /// <summary>The account behind the request's Bearer token, or null.</summary>
        private AccountData? Caller(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            if (!_tokens.TryGetValue(header[7..].Trim(), out var info) || info.ExpiresAt <= DateTimeOffset.UtcNow) return null;
            return Load().Accounts.FirstOrDefault(a => string.Equals(a.Username, info.Username, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Null for a staff caller, else the 401 or 403 answer.</summary>
        private IResult? Staff(HttpRequest request) => Caller(request) switch
        {
            null => Error(401, "unauthorized"),
            { IsStaff: false } => Error(403, "forbidden"),
            _ => null,
        };
    }

    private static Ranking Rank(AccountData account)
    {
        var matches = account.Matches;
        long top10 = matches.Select(m => (long)m.Score).OrderDescending().Take(10).Sum();
        int tier = matches.Count < Limits.MinMatch ? 0
            : top10 >= Limits.Royalty ? 6
            : top10 >= Limits.Diamond ? 5
            : top10 >= Limits.Platinum ? 4
            : top10 >= Limits.Gold ? 3
            : top10 >= Limits.Silver ? 2
            : 1;
        var recent = matches.OrderByDescending(m => m.EndedAt).Take(10).ToList();
        return new Ranking(top10, tier, TierNames[tier], matches.Count, recent.FirstOrDefault()?.EndedAt, recent);
    }

    /// <summary>The full path of <paramref name="relative"/> under <paramref name="root"/>, or null when it leaves it.</summary>
    private static string? Inside(string root, string relative)
    {
        if (string.IsNullOrWhiteSpace(relative) || Path.IsPathRooted(relative)) return null;
        var full = Path.GetFullPath(Path.Combine(root, relative));
        var prefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root)) + Path.DirectorySeparatorChar;
        return full.StartsWith(prefix, StringComparison.Ordinal) ? full : null;
    }

    private static string Base(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static string Sha256(string file)
    {
        using var stream = File.OpenRead(file);
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }

    private static string Random(int bytes) =>
        Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ";

    private static string RandomCode(int length, string alphabet) => RandomNumberGenerator.GetString(alphabet, length);

    private static IResult Error(int status, string error) => Results.Json(new { error }, statusCode: status);

    private static IResult Page(int status, string title, string body) => Results.Content(
        $"<!doctype html><html lang=\"fr\"><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head>" +
        $"<body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>", "text/html; charset=utf-8", statusCode: status);
}
