/*
 * Drives the Core's API client against a local test server started per test through TestEnv. It
 * checks password and device sign-in, the error codes for wrong credentials, used-up codes,
 * unknown tokens and staff-only calls, and the staff console download and watcher. Each test
 * awaits its own disposable environment, so the server and its files are released when the test
 * ends. Failures are compared by the code carried on the LauncherException rather than by message
 * text.
 */
using System.Net.Http;

namespace ZALRATEC.Next.Tests;

/// <summary>Sign-in, server status, support reports and the staff console through the Core against the stand-in.</summary>
public class ApiTests
{
    [Fact]
    public async Task Password_sign_in_gives_a_session_and_a_wrong_password_the_credentials_error()
    {
        // await using disposes the environment, and with it the server, even when an assertion
        // fails.
        await using var env = await TestEnv.WithServerAsync();

        // The IsStaff assertion below depends on modo being a staff account in the test data.
        var session = await env.SignInAsync("modo");
        Assert.False(string.IsNullOrEmpty(session.AccessToken));
        Assert.True(session.Account.IsStaff);

        // A wrong password surfaces as a LauncherException carrying E-AUTH-001, not as an empty
        // session.
        var ex = await Assert.ThrowsAsync<LauncherException>(() => env.Api.SignInAsync("modo", "wrong"));
        Assert.Equal("E-AUTH-001", ex.Error.Code);
    }

    [Fact]
    public async Task Device_sign_in_is_pending_until_the_code_is_approved_on_the_site()
    {
        await using var env = await TestEnv.WithServerAsync();

        var start = await env.Api.StartDeviceLoginAsync();
        // Before anyone approves the user code, polling returns Pending rather than throwing.
        Assert.Equal(DevicePollStatus.Pending, (await env.Api.PollDeviceLoginAsync(start.DeviceCode)).Status);

        // The approval is posted as a plain form to the verification address, as a browser would,
        // outside the API client.
        using var http = new HttpClient();
        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["userCode"] = start.UserCode, ["username"] = "survivant", ["password"] = "survivant-pass",
        });
        (await http.PostAsync(start.VerificationUri, form)).EnsureSuccessStatusCode();

        // After approval the same device code yields an access token, and the profile call must
        // accept that token.
        var approved = await env.Api.PollDeviceLoginAsync(start.DeviceCode);
        Assert.Equal(DevicePollStatus.Approved, approved.Status);
        var profile = await env.Api.GetProfileAsync(approved.AccessToken!);
        Assert.Equal("survivant", profile.Username);

        // The code is used up: polling again is the expired-code error.
        var ex = await Assert.ThrowsAsync<LauncherException>(() => env.Api.PollDeviceLoginAsync(start.DeviceCode));
        Assert.Equal("E-AUTH-004", ex.Error.Code);
    }

    [Fact]
    public async Task A_token_the_server_no_longer_knows_is_the_session_expired_error()
    {
        await using var env = await TestEnv.WithServerAsync();

        // A token the server never issued gives E-AUTH-002, the same code as an expired session.
        var ex = await Assert.ThrowsAsync<LauncherException>(() => env.Api.GetProfileAsync("unknown"));
        Assert.Equal("E-AUTH-002", ex.Error.Code);
    }

    [Fact]
    public async Task Report_is_sent_with_consent_and_read_by_staff_only()
    {
        await using var env = await TestEnv.WithServerAsync();
        // The player sends the report and the moderator reads it, so one flow checks both sides.
        var player = await env.SignInAsync("survivant");
        var moderator = await env.SignInAsync("modo");
        // The line is logged before Prepare, and the excerpt check below expects to find it.
        Log.Info("partie lancée");
        // The prepared report is copied with Consent set to true before it is sent.
        var report = SupportReport.Prepare(50, includeClient: false, "1.0.0", "E-GAME-004") with { Consent = true };

        var receipt = await env.Api.SendReportAsync(player.AccessToken, report);

        var list = await env.Api.ListReportsAsync(moderator.AccessToken);
        Assert.Contains(list.Reports, r => r.Id == receipt.Id && r.Username == "survivant" && r.ErrorCode == "E-GAME-004");
        var details = await env.Api.ReadReportAsync(moderator.AccessToken, receipt.Id);
        Assert.Contains("partie lancée", details.Excerpt);

        // The player's own token cannot list reports: E-AUTH-003 marks a staff-only call.
        var refused = await Assert.ThrowsAsync<LauncherException>(() => env.Api.ListReportsAsync(player.AccessToken));
        Assert.Equal("E-AUTH-003", refused.Error.Code);
    }

    [Fact]
    public async Task Staff_console_install_checks_size_and_hash_and_is_refused_to_players()
    {
        await using var env = await TestEnv.WithServerAsync();
        var admin = await env.SignInAsync("admin");
        var release = await env.Api.GetStaffConsoleAsync(admin.AccessToken);

        // Each bad release copies the real one with one field changed, so each check is tested
        // alone: a size one byte short gives E-UPD-005.
        var tooSmall = await Assert.ThrowsAsync<LauncherException>(() =>
            StaffConsole.InstallAsync(env.Api, admin.AccessToken, release with { Size = release.Size - 1 }, default));
        Assert.Equal("E-UPD-005", tooSmall.Error.Code);
        // A 64-character hash that differs from the real one gives E-UPD-002.
        var badHash = await Assert.ThrowsAsync<LauncherException>(() =>
            StaffConsole.InstallAsync(env.Api, admin.AccessToken, release with { Sha256 = new string('0', 64) }, default));
        Assert.Equal("E-UPD-002", badHash.Error.Code);
        // Neither failed attempt may leave an installed version behind.
        Assert.Null(StaffConsole.InstalledVersion);

        await StaffConsole.InstallAsync(env.Api, admin.AccessToken, release, default);
        Assert.Equal(release.Version, StaffConsole.InstalledVersion);

        var player = await env.SignInAsync("survivant");
        var refused = await Assert.ThrowsAsync<LauncherException>(() => env.Api.GetStaffConsoleAsync(player.AccessToken));
        Assert.Equal("E-AUTH-003", refused.Error.Code);
    }

    [Fact]
    public async Task Staff_console_watcher_runs_for_staff_while_the_game_runs()
    {
        await using var env = await TestEnv.WithServerAsync();
        var admin = await env.SignInAsync("admin");
        await StaffConsole.InstallAsync(env.Api, admin.AccessToken, await env.Api.GetStaffConsoleAsync(admin.AccessToken), default);
        // The installed console file is made executable so the watcher can start it on this
        // system.
        TestEnv.MakeRunnable(Path.Combine(AppPaths.StaffConsoleDir, "ZALRATEC.Console.exe"));
        // A 30-second sleep process acts as the running game that the watcher follows.
        using var game = System.Diagnostics.Process.Start("sleep", "30");

        // A non-staff account gets no watcher, so the check right after must be false.
        StaffConsole.StartWatcher(new Account("survivant", null), game, "test");
        Assert.False(StaffConsole.IsWatcherRunning());

        StaffConsole.StartWatcher(admin.Account, game, "test");
        Assert.True(StaffConsole.IsWatcherRunning());

        // Once the game process ends, the watcher must stop on its own; the loop waits at most 50
        // × 100 ms, about five seconds.
        game.Kill();
        for (var i = 0; i < 50 && StaffConsole.IsWatcherRunning(); i++) await Task.Delay(100);
        Assert.False(StaffConsole.IsWatcherRunning());
    }
}
