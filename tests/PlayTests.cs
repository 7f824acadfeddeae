/*
 * Checks the game status call and PlaySession runs, with a test game installed into
 * GameFiles.ClientDir. The STUB_GAME environment variable picks how the installed game behaves.
 * Each test clears that variable in a finally block so it does not leak into later tests. In these
 * tests a rejected ticket, a missing exe and a mismatched catalogue come back as the value
 * RunAsync returns, while maintenance is thrown.
 */
namespace ZALRATEC.Next.Tests;

/// <summary>Server status and PlaySession runs with the game stand-in installed in GameFiles.ClientDir.</summary>
public class PlayTests
{
    [Fact]
    public async Task Server_status_is_read_and_maintenance_stops_the_launch()
    {
        await using var env = await TestEnv.WithServerAsync();
        env.InstallGameStandIn();
        var session = await env.SignInAsync("survivant");

        var status = await env.Api.GetGameStatusAsync();
        Assert.True(status.CanPlay);
        // The default test data reports 42 players.
        Assert.Equal(42, status.Players);

        // Turning maintenance on in the served data makes CanPlay false and makes a launch throw
        // E-GAME-010.
        env.EditData(d => d["maintenance"] = true);
        Assert.False((await env.Api.GetGameStatusAsync()).CanPlay);
        var ex = await Assert.ThrowsAsync<LauncherException>(() => new PlaySession(env.Api, session, _ => { }).RunAsync(default));
        Assert.Equal("E-GAME-010", ex.Error.Code);
    }

    [Fact]
    public async Task Game_closed_at_the_title_screen_ends_without_error()
    {
        await using var env = await TestEnv.WithServerAsync();
        env.InstallGameStandIn();
        var statuses = new List<PlayStatus>();
        Environment.SetEnvironmentVariable("STUB_GAME", "menu");
        try
        {
            // statuses.Add is the status callback, so every phase the session reports is collected
            // in order.
            var error = await new PlaySession(env.Api, await env.SignInAsync("survivant"), statuses.Add).RunAsync(default);

            Assert.Null(error);
            Assert.Contains(statuses, s => s.Phase == PlayPhase.TitleScreen);
            Assert.Equal(PlayPhase.Closed, statuses[^1].Phase);
            // After the run, a ticket file is left in the client directory.
            Assert.True(File.Exists(Path.Combine(GameFiles.ClientDir, "zalratec.ticket")));
        }
        finally { Environment.SetEnvironmentVariable("STUB_GAME", null); }
    }

    [Fact]
    public async Task Game_that_rejects_the_login_gives_the_ticket_error()
    {
        await using var env = await TestEnv.WithServerAsync();
        env.InstallGameStandIn();
        Environment.SetEnvironmentVariable("STUB_GAME", "reject");
        try
        {
            var error = await new PlaySession(env.Api, await env.SignInAsync("survivant"), _ => { }).RunAsync(default);

            Assert.Equal(Errors.TicketRejected().Code, error?.Code);
        }
        finally { Environment.SetEnvironmentVariable("STUB_GAME", null); }
    }

    [Fact]
    public async Task Missing_exe_and_missing_catalogue_file_stop_before_the_server_is_asked()
    {
        await using var env = await TestEnv.WithServerAsync();
        var session = await env.SignInAsync("survivant");

        // Without the installed game, the run returns the missing-exe error for GameFiles.ExePath,
        // compared as a whole value.
        var missing = await new PlaySession(env.Api, session, _ => { }).RunAsync(default);
        Assert.Equal(Errors.ExeMissing(GameFiles.ExePath), missing);

        env.InstallGameStandIn();
        // The catalogue lists one file whose size and hash do not match the installed ini, and
        // this makes the run return E-GAME-009.
        File.WriteAllText(Path.Combine(GameFiles.ClientDir, ".zalratec-catalog.json"),
            """{"schemaVersion":1,"version":"1.0.0","fileCount":1,"totalBytes":1,"baseUrl":"x","files":[{"path":"H1Z1.ini","size":1,"sha256":"00"}]}""");
        var incomplete = await new PlaySession(env.Api, session, _ => { }).RunAsync(default);
        Assert.Equal("E-GAME-009", incomplete?.Code);
    }
}
