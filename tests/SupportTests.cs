/*
 * Checks that the diagnostic zip reports the client version and masks the token and email address
 * logged beforehand.
 */
using System.IO.Compression;

namespace ZALRATEC.Next.Tests;

public class SupportTests
{
    [Fact]
    public async Task Diagnostic_export_holds_the_versions_and_the_redacted_launcher_log()
    {
        await using var env = new TestEnv();
        // TestEnv sets a temporary home first, so this line goes to that run's log.
        Log.Info("connexion Bearer abc.DEF-123 de joueur@example.com");

        var path = SupportReport.ExportDiagnostic("1.0.0");

        using var zip = ZipFile.OpenRead(path);
        // A missing entry throws here and fails the test.
        string Read(string name) => new StreamReader(zip.GetEntry(name)!.Open()).ReadToEnd();
        Assert.Contains("client=1.0.0", Read("versions.txt"));
        var log = Read("launcher.log");
        Assert.Contains("[SECRET]", log);
        Assert.Contains("[EMAIL]", log);
        Assert.DoesNotContain("abc.DEF-123", log);
        Assert.DoesNotContain("joueur@example.com", log);
    }
}
