using System.Windows;
using ZALRATEC.Next.Core;
using ZALRATEC.Next.UI;

namespace ZALRATEC.Next;

/// <summary>
/// Entry point. Options: <c>--lang fr|en|zh-CN</c> overrides the saved language for this run,
/// <c>--preview</c> shows fictitious data without any network call, and <c>--screen name</c> opens
/// a given page (and, in preview, plays the matching scripted state).
/// </summary>
internal static class App
{
    [STAThread]
    private static void Main(string[] args)
    {
        Settings.Load();
        L.Initialize(Option(args, "--lang"));
        var application = new Application();
        MainWindow window;
        try
        {
            Styles.Install();
            var launcher = new LauncherApp(preview: args.Contains("--preview"));
            window = new MainWindow(launcher, Option(args, "--screen"));
            Log.Info($"launcher {Config.Version} démarré (API {Config.ApiUrl}{(launcher.Preview ? ", aperçu" : "")})");
        }
        catch (Exception ex)
        {
            // Only a failure to build the window lands here; once it runs, it reports its own errors.
            Log.Error("démarrage impossible", ex);
            MessageBox.Show(L.T(Errors.From(ex).Report()), L.T("ZALRATEC — le launcher ne peut pas démarrer"),
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        application.Run(window);
    }

    /// <summary>The value that follows <paramref name="name"/> on the command line, or null.</summary>
    private static string? Option(string[] args, string name)
    {
        var i = Array.IndexOf(args, name);
        return i >= 0 && i + 1 < args.Length && !args[i + 1].StartsWith("--", StringComparison.Ordinal) ? args[i + 1] : null;
    }
}
