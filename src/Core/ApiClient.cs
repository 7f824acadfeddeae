using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZALRATEC.Next.Core;

/// <summary>
/// Client de l'API ZALRATEC. Un statut HTTP en échec devient une <see cref="LauncherException"/>.
/// </summary>
internal sealed class ApiClient(string baseUrl) : IDisposable
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
    };

    private readonly HttpClient _http = new()
    {
        BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"),
        Timeout = TimeSpan.FromSeconds(30),
    };

    public Task<GameServiceStatus> GetGameStatusAsync(CancellationToken ct = default)
        => SendAsync<GameServiceStatus>(HttpMethod.Get, "v1/status", null, null, ct);

    public Task<DeviceStart> StartDeviceLoginAsync(CancellationToken ct = default)
        => SendAsync<DeviceStart>(HttpMethod.Post, "v1/auth/device", null, new { }, ct);

    /// <summary>A 400 answer means that the device code expired.</summary>
    public async Task<DevicePollResult> PollDeviceLoginAsync(string deviceCode, CancellationToken ct = default)
    {
        try
        {
            return await SendAsync<DevicePollResult>(HttpMethod.Post, "v1/auth/device/poll", null, new { deviceCode }, ct);
        }
        catch (LauncherException ex) when (ex.InnerException is HttpRequestException { StatusCode: HttpStatusCode.BadRequest })
        {
            throw new LauncherException(Errors.CodeExpired(), ex);
        }
    }

    /// <summary>A 401 answer here means a wrong username or password, not an expired session.</summary>
    public async Task<DevicePollResult> SignInAsync(string username, string password, CancellationToken ct = default)
    {
        try
        {
            return await SendAsync<DevicePollResult>(HttpMethod.Post, "v1/auth/login", null, new { username, password }, ct);
        }
        catch (LauncherException ex) when (ex.InnerException is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized })
        {
            throw new LauncherException(Errors.BadCredentials(), ex);
        }
    }

    public Task<Profile> GetProfileAsync(string token, CancellationToken ct = default)
        => SendAsync<Profile>(HttpMethod.Get, "v1/me", token, null, ct);

    public Task<Leaderboard> GetLeaderboardAsync(CancellationToken ct = default)
        => SendAsync<Leaderboard>(HttpMethod.Get, "v1/leaderboard", null, null, ct);

    public Task<List<PatchNote>> GetNotesAsync(CancellationToken ct = default)
        => SendAsync<List<PatchNote>>(HttpMethod.Get, "v1/notes", null, null, ct);

    public Task<ClientFileCatalog> GetCatalogAsync(CancellationToken ct = default)
        => SendAsync<ClientFileCatalog>(HttpMethod.Get, "v1/client/catalog", null, null, ct);

    public Task<GameTicket> CreateGameTicketAsync(string token, CancellationToken ct = default)
        => SendAsync<GameTicket>(HttpMethod.Post, "v1/game/ticket", token, new { }, ct);

    public Task<ReportReceipt> SendReportAsync(string token, ReportSubmission report, CancellationToken ct = default)
        => SendAsync<ReportReceipt>(HttpMethod.Post, "v1/reports", token, report, ct);

    public Task<ReportList> ListReportsAsync(string token, CancellationToken ct = default)
        => SendAsync<ReportList>(HttpMethod.Get, "v1/reports", token, null, ct);

    public Task<ReportDetails> ReadReportAsync(string token, string id, CancellationToken ct = default)
        => SendAsync<ReportDetails>(HttpMethod.Get, "v1/reports/" + Uri.EscapeDataString(id), token, null, ct);

    public Task<StaffConsoleRelease> GetStaffConsoleAsync(string token, CancellationToken ct = default)
        => SendAsync<StaffConsoleRelease>(HttpMethod.Get, "v1/staff/console", token, null, ct);

    /// <summary>
    /// Opens a file of the download server as a stream, read as it arrives. A 404 means the file
    /// announced by the catalogue is not on the server.
    /// </summary>
    public async Task<Stream> OpenReadAsync(string url, string? token, CancellationToken ct = default)
        => (await OpenReadAsync(url, token, 0, ct)).Body;

    /// <summary>
    /// The same from byte <paramref name="from"/> on (a Range request). Partial is true only when the
    /// server answered 206 with those bytes; otherwise the body is the whole file.
    /// </summary>
    public async Task<(Stream Body, bool Partial)> OpenReadAsync(string url, string? token, long from, CancellationToken ct)
    {
        using var request = Request(HttpMethod.Get, url, token, null);
        if (from > 0) request.Headers.Range = new RangeHeaderValue(from, null);
        var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            response.Dispose();
            throw new LauncherException(Errors.FileMissingOnServer(Uri.UnescapeDataString(new Uri(_http.BaseAddress!, url).AbsolutePath)));
        }
        EnsureSuccess(response);
        return (await response.Content.ReadAsStreamAsync(ct), response.StatusCode == HttpStatusCode.PartialContent);
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string path, string? token, object? body, CancellationToken ct)
    {
        using var request = Request(method, path, token, body);
        using var response = await _http.SendAsync(request, ct);
        EnsureSuccess(response);
        try
        {
            return await response.Content.ReadFromJsonAsync<T>(Json, ct)
                   ?? throw new JsonException("réponse vide");
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
            throw new LauncherException(Errors.UnexpectedResponse(ex.Message), ex);
        }
    }

    private static HttpRequestMessage Request(HttpMethod method, string path, string? token, object? body)
    {
        var request = new HttpRequestMessage(method, path);
        if (token is not null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType(), options: Json);
        return request;
    }

    private static void EnsureSuccess(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode) return;
        var status = (int)response.StatusCode;
        var inner = new HttpRequestException($"HTTP {status}", null, response.StatusCode);
        var error = status switch
        {
            401 => Errors.SessionExpired(),
            403 => Errors.Forbidden(),
            429 => Errors.TooManyRequests(),
            >= 500 => Errors.ServerError(status),
            _ => Errors.UnexpectedResponse($"HTTP {status}"),
        };
        throw new LauncherException(error, inner);
    }

    public void Dispose() => _http.Dispose();
}
