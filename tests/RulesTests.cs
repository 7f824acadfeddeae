/*
 * Exercises the Core's rules without a server: translation and language choice, settings
 * persistence, rank thresholds, French formatting, the file hash cache, and the mapping from
 * exceptions to launcher errors. Tests that touch files create a TestEnv and dispose it, so the
 * settings and cache files land in its home directory. The Localizer test restores French in a
 * finally block, because the selected language would otherwise carry into other tests.
 */
using System.Net.Http;
using System.Security.Authentication;

namespace ZALRATEC.Next.Tests;

/// <summary>The rules the jobs rest on: texts, settings, ranks, formats, the hash cache and error mapping.</summary>
public class RulesTests
{
    [Fact]
    public async Task Localizer_translates_templates_sizes_codes_and_split_messages_and_Select_persists()
    {
        await using var env = new TestEnv();
        try
        {
            // French source text is the key; the English output keeps the numbers, and the size
            // becomes "1.5 GB" with a decimal point.
            Localizer.Select("en");
            Assert.Equal("Attempt 2/8", L.T("Tentative 2/8"));
            Assert.Equal("1.5 GB", L.T("1,5 Go"));
            Assert.Equal("[E-GAME-004] The game crashes on startup — The client crashed 8 times in a row (code 0xC0000005).",
                L.T(Errors.ClientCrashedAtStart(8, "0xC0000005").Report()));
            // Text with no entry is returned unchanged.
            Assert.Equal("Unknown text", L.T("Unknown text"));
            Assert.Equal("Launcher 1.0 · client Not installed · API local", L.T("Launcher 1.0 · client non installé · API locale"));

            Localizer.Select("zh-CN");
            // Reloading settings after Select shows that the language choice was saved, not only
            // applied.
            Settings.Load();
            Assert.Equal("zh-CN", Settings.Language);
            Assert.Equal("暂停", L.T("Pause"));
        }
        finally { Localizer.Select("fr"); }
        // Once French is selected again, the French text comes back untranslated.
        Assert.Equal("Tentative 2/8", L.T("Tentative 2/8"));
    }

    [Fact]
    public async Task Settings_round_trip_and_fall_back_to_defaults()
    {
        await using var env = new TestEnv();
        Assert.True(Settings.MinimizeOnPlay);

        Settings.MinimizeOnPlay = false;
        Settings.ClientDirectory = "jeu";
        Settings.Load();
        Assert.False(Settings.MinimizeOnPlay);
        // A relative directory is stored as a full path.
        Assert.Equal(Path.GetFullPath("jeu"), Settings.ClientDirectory);

        // Malformed JSON is not an error: Load falls back to the defaults, true and null.
        File.WriteAllText(AppPaths.SettingsFile, "{ pas du json");
        Settings.Load();
        Assert.True(Settings.MinimizeOnPlay);
        Assert.Null(Settings.ClientDirectory);
    }

    [Fact]
    public void Rank_track_and_next_tier_follow_the_thresholds()
    {
        var t = RankThresholds.Default;
        // With 9 as the second argument, the fraction is 0 even for 2,000,000.
        Assert.Equal(0, RankMath.TrackFraction(2_000_000, 9, t));
        // (1 + 50,000 / 250,000) / 5 = 1.2 / 5 = 0.24, compared to six decimal places.
        Assert.Equal((1 + 50_000.0 / 250_000) / 5, RankMath.TrackFraction(500_000, 10, t), 6);
        // A score equal to t.Royalty fills the track to 1.
        Assert.Equal(1, RankMath.TrackFraction(t.Royalty, 10, t));

        // From 800,000 with 3, the call returns tier 4, Platine and 325,000; with 0 and 0, or with
        // 3,000,000 and 6, it returns null.
        Assert.Equal((4, "Platine", 325_000L), RankMath.Next(800_000, 3, t));
        Assert.Null(RankMath.Next(0, 0, t));
        Assert.Null(RankMath.Next(3_000_000, 6, t));
        Assert.Equal("Non classé", Tiers.Display(7));
    }

    [Fact]
    public void Fmt_writes_french_sizes_durations_and_numbers()
    {
        Assert.Equal("512 o", Fmt.Size(512));
        // 1,572,864 bytes is 1.5 × 1,048,576, written with a decimal comma and the Mo unit.
        Assert.Equal("1,5 Mo", Fmt.Size(1_572_864));
        Assert.Equal("—", Fmt.Speed(0));
        // 1,565 minutes prints as hours with zero-padded minutes; 200 ms prints as 1 s, and null
        // prints as a dash.
        Assert.Equal("26 h 05 min", Fmt.Eta(TimeSpan.FromMinutes(26 * 60 + 5)));
        Assert.Equal("1 s", Fmt.Eta(TimeSpan.FromMilliseconds(200)));
        Assert.Equal("—", Fmt.Eta(null));
        // Thousands are grouped with a space.
        Assert.Equal("1 284", Fmt.Number(1284));
        var now = DateTimeOffset.UtcNow;
        // Thirty hours before the same now reads as Hier.
        Assert.Equal("Hier", Fmt.Relative(now.AddHours(-30), now));
    }

    [Fact]
    public async Task Hash_cache_hits_until_the_file_changes_and_ignores_a_bad_file()
    {
        await using var env = new TestEnv();
        var file = new FileInfo(Path.Combine(env.Home, "a.pak"));
        File.WriteAllText(file.FullName, "abc");
        var cache = HashCache.Load(env.Home);
        cache.Set("a.pak", file, "ABCDEF");
        cache.Save();

        // The lookup matches despite a different letter case in the path, and it returns the hash
        // in lower case.
        Assert.True(HashCache.Load(env.Home).TryGet("A.PAK", new FileInfo(file.FullName), out var sha));
        Assert.Equal("abcdef", sha);

        File.AppendAllText(file.FullName, "d");
        // Appending one byte changes the file, so the cached entry no longer hits.
        Assert.False(HashCache.Load(env.Home).TryGet("a.pak", new FileInfo(file.FullName), out _));

        // A corrupt cache file loads as an empty cache instead of failing, so even the restored
        // content finds nothing.
        File.WriteAllText(Path.Combine(env.Home, ".zalratec-hash-cache.json"), "{ broken");
        cache = HashCache.Load(env.Home);
        File.WriteAllText(file.FullName, "abc");
        Assert.False(cache.TryGet("a.pak", new FileInfo(file.FullName), out _));
    }

    [Fact]
    public void Errors_From_maps_exceptions_to_launcher_errors()
    {
        var known = Errors.ServerDown();
        // A LauncherException yields its own error instance, unchanged.
        Assert.Same(known, Errors.From(new LauncherException(known)));
        Assert.Equal("E-NET-001", Errors.From(new HttpRequestException("refused")).Code);
        Assert.Equal("E-NET-002", Errors.From(new TaskCanceledException()).Code);
        Assert.Equal("E-NET-003", Errors.From(new AuthenticationException()).Code);
        var denied = Errors.From(new UnauthorizedAccessException("Access to the path '/jeu/a.pak' is denied."));
        // The path is taken out of the access-denied message and placed into the French text.
        Assert.Equal(("E-FILE-001", "Windows ou un antivirus bloque l'accès à : /jeu/a.pak"), (denied.Code, denied.Message));
        Assert.Equal("E-FILE-002", Errors.From(new PathTooLongException()).Code);
        // The HResult passed here is what selects E-FILE-003.
        Assert.Equal("E-FILE-003", Errors.From(new IOException("full", unchecked((int)0x80070070))).Code);
        var unexpected = Errors.From(new InvalidOperationException("boom"));
        Assert.Equal("E-APP-001", unexpected.Code);
        // Other exceptions get E-APP-001, with the original message kept in Detail.
        Assert.Contains("boom", unexpected.Detail);
    }
}
