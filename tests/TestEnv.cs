using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

// Settings, Localizer and AppPaths are static: tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALRATEC.Next.Tests;

/// <summary>
/// A temporary ZALRATEC_HOME and, when asked, the API stand-in started in-process on 127.0.0.1
/// over a copy of its data folder.
/// </summary>
internal sealed class TestEnv : IAsyncDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("zalratec-tests-").FullName;
    private WebApplication? _server;

    public string Home => Path.Combine(_root, "home");
    public string Data => Path.Combine(_root, "data");
    public ApiClient Api { get; private set; } = null!;

    public TestEnv()
    {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("ZALRATEC_HOME", Home);
        Settings.Load();
    }

    public static async Task<TestEnv> WithServerAsync()
    {
        var env = new TestEnv();
        Copy(Path.Combine(AppContext.BaseDirectory, "data"), env.Data);
        env._server = ApiServer.Create(env.Data, "--urls", "http://127.0.0.1:0");
        env._server.Use((context, next) => { env.Ranges.Add(context.Request.Headers.Range.ToString()); return next(context); });
        await env._server.StartAsync();
        env.BaseUrl = env._server.Urls.First();
        env.Api = new ApiClient(env.BaseUrl);
        return env;
    }

    public string BaseUrl { get; private set; } = "";

    /// <summary>The Range header of each request the stand-in received, "" when it had none.</summary>
    public List<string> Ranges { get; } = [];

    /// <summary>Signs in with the stand-in's password and reads the role from the profile, as the launcher does.</summary>
    public async Task<Session> SignInAsync(string username)
    {
        var login = await Api.SignInAsync(username, username + "-pass");
        var profile = await Api.GetProfileAsync(login.AccessToken!);
        return new Session(login.AccessToken!, new Account(profile.Username, profile.Role), login.ExpiresAt);
    }

    /// <summary>Changes the stand-in's data.json.</summary>
    public void EditData(Action<JsonObject> edit)
    {
        var file = Path.Combine(Data, "data.json");
        var data = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
        edit(data);
        File.WriteAllText(file, data.ToJsonString());
    }

    /// <summary>Copies the game stand-in into GameFiles.ClientDir with its run bit.</summary>
    public void InstallGameStandIn()
    {
        Directory.CreateDirectory(GameFiles.ClientDir);
        File.Copy(Path.Combine(Data, "client", "H1Z1.exe"), GameFiles.ExePath, overwrite: true);
        MakeRunnable(GameFiles.ExePath);
    }

    public static void MakeRunnable(string file)
    {
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(file, File.GetUnixFileMode(file) | UnixFileMode.UserExecute);
    }

    private static void Copy(string from, string to)
    {
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_server is not null)
        {
            Api.Dispose();
            await _server.StopAsync();
            await _server.DisposeAsync();
        }
        Environment.SetEnvironmentVariable("ZALRATEC_HOME", null);
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { }
    }
}
