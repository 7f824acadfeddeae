/*
 * Runs ClientSync against the files the local test server serves from env.Data/client, then
 * compares the install directory with them byte for byte. The Sync helper fills in the usual
 * arguments, so each test only states verify, rehash, pause or cancellation. Tests that check
 * progress pass SyncProgress instead of the quiet reporter. Updates are made by changing the
 * served data through env.EditData and editing the served files, so the order of steps inside each
 * test matters. After each run the installed version is read back with ReadInstalled.
 */
using System.Security.Cryptography;

namespace ZALRATEC.Next.Tests;

/// <summary>Install, update, verify, repair, pause, cancel and uninstall through ClientSync against the stand-in.</summary>
public class ClientSyncTests
{
    /// <summary>
    /// A Progress with no handler: reports are accepted and dropped.
    /// </summary>
    private static readonly IProgress<TransferProgress> Quiet = new Progress<TransferProgress>();

    private static Task<ClientSyncResult> Sync(TestEnv env, string dir, bool verify = false, bool rehash = false,
        TransferPause? pause = null, CancellationToken ct = default)
        => ClientSync.SyncAsync(env.Api, dir, verify, rehash, pause ?? new TransferPause(), Quiet, ct);

    /// <summary>
    /// Maps a relative client path to the copy the server serves, for byte comparisons.
    /// </summary>
    private static string Served(TestEnv env, string path) => Path.Combine(env.Data, "client", path);

    [Fact]
    public async Task Fresh_install_copies_the_served_files_and_a_second_run_is_already_current_unless_one_is_gone()
    {
        await using var env = await TestEnv.WithServerAsync();
        var dir = Path.Combine(env.Home, "client");
        var phases = new List<TransferPhase>();

        // SyncProgress records each phase as it is reported; Distinct below collapses repeats and
        // keeps first-seen order.
        var result = await ClientSync.SyncAsync(env.Api, dir, false, false, new TransferPause(),
            new SyncProgress(p => phases.Add(p.Phase)), default);

        // The fresh data set serves three files, so a first install downloads all three.
        Assert.Equal(3, result.FilesDownloaded);
        foreach (var path in new[] { "H1Z1.exe", "H1Z1.ini", "Resources/assets_000.pack" })
            Assert.Equal(File.ReadAllBytes(Served(env, path)), File.ReadAllBytes(Path.Combine(dir, path)));
        Assert.Equal("1.0.0", ClientSync.ReadInstalled(dir)?.Version);
        Assert.Equal([TransferPhase.Preparing, TransferPhase.Analyzing, TransferPhase.Downloading,
            TransferPhase.Verifying, TransferPhase.Cleaning, TransferPhase.Done], phases.Distinct());
        // With nothing changed the next run returns AlreadyCurrent; after one file is deleted, the
        // run after that fetches only that file.
        Assert.Equal(ClientSyncResult.AlreadyCurrent, await Sync(env, dir));
        File.Delete(Path.Combine(dir, "H1Z1.exe"));
        Assert.Equal(1, (await Sync(env, dir)).FilesDownloaded);
    }

    [Fact]
    public async Task Update_downloads_only_the_changed_file_and_deletes_the_dropped_one()
    {
        await using var env = await TestEnv.WithServerAsync();
        var dir = Path.Combine(env.Home, "client");
        await Sync(env, dir);
        // Raising the served version to 1.1.0, changing the ini and removing the pack together
        // make the next run an update.
        env.EditData(d => d["clientVersion"] = "1.1.0");
        File.AppendAllText(Served(env, "H1Z1.ini"), "Fov=90\n");
        File.Delete(Served(env, "Resources/assets_000.pack"));

        var result = await Sync(env, dir);

        Assert.True(result.WasUpdate);
        // Only the ini changed content, so one file is downloaded, and the dropped pack is deleted
        // locally rather than kept.
        Assert.Equal(1, result.FilesDownloaded);
        Assert.Equal(File.ReadAllText(Served(env, "H1Z1.ini")), File.ReadAllText(Path.Combine(dir, "H1Z1.ini")));
        Assert.False(File.Exists(Path.Combine(dir, "Resources/assets_000.pack")));
        Assert.Equal("1.1.0", ClientSync.ReadInstalled(dir)?.Version);
    }

    [Fact]
    public async Task Verify_fixes_a_corrupted_file_and_repair_finds_a_change_the_hash_cache_hides()
    {
        await using var env = await TestEnv.WithServerAsync();
        var dir = Path.Combine(env.Home, "client");
        var ini = Path.Combine(dir, "H1Z1.ini");
        await Sync(env, dir);
        var original = File.ReadAllText(ini);

        // Appending changes the size, so verify finds the file bad and downloads it again.
        File.AppendAllText(ini, "corrompu");
        Assert.Equal(1, (await Sync(env, dir, verify: true)).FilesDownloaded);
        Assert.Equal(original, File.ReadAllText(ini));

        // Same size and write time: only a rehash sees it.
        var written = File.GetLastWriteTimeUtc(ini);
        File.WriteAllText(ini, new string('x', original.Length));
        File.SetLastWriteTimeUtc(ini, written);
        // Verify without rehash trusts the cached hash and downloads nothing; with rehash the file
        // is hashed again and fetched once.
        Assert.Equal(0, (await Sync(env, dir, verify: true)).FilesDownloaded);
        Assert.Equal(1, (await Sync(env, dir, verify: true, rehash: true)).FilesDownloaded);
        Assert.Equal(original, File.ReadAllText(ini));
    }

    [Fact]
    public async Task Pause_holds_the_sync_until_resume_and_a_cancelled_download_resumes_from_its_part()
    {
        await using var env = await TestEnv.WithServerAsync();
        var dir = Path.Combine(env.Home, "client");
        var pause = new TransferPause();
        // The sync starts already paused, so it must wait without writing any file.
        pause.Pause();

        var held = Sync(env, dir, pause: pause);
        await Task.Delay(1000);
        // The task is still pending after a second and the exe is absent, which shows the pause
        // held.
        Assert.False(held.IsCompleted);
        Assert.False(File.Exists(Path.Combine(dir, "H1Z1.exe")));
        pause.Resume();
        Assert.Equal(3, (await held).FilesDownloaded);

        // An update of a large file, paused before its first byte, then cancelled after one chunk.
        env.EditData(d => d["clientVersion"] = "1.1.0");
        var pack = Served(env, "Resources/assets_000.pack");
        // 4 << 20 is 4,194,304 random bytes, enough that the file is only partly written when the
        // cancel hits.
        File.WriteAllBytes(pack, RandomNumberGenerator.GetBytes(4 << 20));
        using var cts = new CancellationTokenSource();
        // The handler pauses on the first Downloading report with zero bytes, then cancels on a
        // later one with bytes done, so part of the file is written before cancellation.
        var cancelled = ClientSync.SyncAsync(env.Api, dir, false, false, pause, new SyncProgress(p =>
        {
            if (p.Phase != TransferPhase.Downloading) return;
            if (p.BytesDone == 0) pause.Pause();
            else cts.Cancel();
        }), cts.Token);
        // Waits up to ten seconds for the handler to have paused the sync.
        Assert.True(SpinWait.SpinUntil(() => pause.Paused, 10_000));
        await Task.Delay(300);
        pause.Resume();
        // Cancellation surfaces as OperationCanceledException or a subtype, and the installed
        // version stays at 1.0.0.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
        Assert.Equal("1.0.0", ClientSync.ReadInstalled(dir)?.Version);
        // The partial download stays in a .part file beside the target, and its length must lie
        // between one byte and one byte short of 4 MiB.
        var kept = new FileInfo(Path.Combine(dir, "Resources/assets_000.pack.part")).Length;
        Assert.InRange(kept, 1, (4 << 20) - 1);

        Assert.Equal(1, (await Sync(env, dir)).FilesDownloaded);
        // The resumed run requests a byte range that starts at the kept length, so it continues
        // the file rather than restarting it.
        Assert.Contains($"bytes={kept}-", env.Ranges);
        Assert.Equal(File.ReadAllBytes(pack), File.ReadAllBytes(Path.Combine(dir, "Resources/assets_000.pack")));
    }

    [Fact]
    public async Task Uninstall_removes_the_registered_files_and_keeps_unknown_ones()
    {
        await using var env = await TestEnv.WithServerAsync();
        var dir = Path.Combine(env.Home, "client");
        await Sync(env, dir);
        // The sync never registered this file, so uninstall must leave it alone.
        File.WriteAllText(Path.Combine(dir, "user.cfg"), "touches");

        var plan = ClientSync.PlanUninstall(dir);
        // The plan lists only the three registered files.
        Assert.Equal(3, plan.Files.Length);
        var result = await ClientSync.UninstallAsync(plan, Quiet, default);

        Assert.Equal(3, result.FilesRemoved);
        Assert.Equal(["user.cfg"], Directory.GetFileSystemEntries(dir).Select(Path.GetFileName));
        // With the registration removed, planning again fails with the unrecognised-installation
        // error, matched here by its French title.
        var ex = Assert.Throws<LauncherException>(() => ClientSync.PlanUninstall(dir));
        Assert.Equal("Installation non reconnue", ex.Error.Title);
    }

    /// <summary>Reports synchronously, unlike Progress, so the phases are all seen in order.</summary>
    private sealed class SyncProgress(Action<TransferProgress> report) : IProgress<TransferProgress>
    {
        public void Report(TransferProgress value) => report(value);
    }
}
