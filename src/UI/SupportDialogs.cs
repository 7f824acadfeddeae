/*
 * Builds two modal cards around support reports. Submit prepares a sanitised excerpt off the UI
 * thread through SupportReport.Prepare and shows it read-only. It prepares a new excerpt whenever
 * the line limit or the game-log checkbox changes, and sends it with Consent set to true.
 * ReadReceived lists the reports the API returns for the current session token and loads one
 * excerpt per click. Both dialogs hand the Cancel of their own CancellationTokenSource to
 * ModalHost.Show. Submit checks that token, together with a generation counter, before touching
 * the form after an await.
 */
using System.Windows;
using System.Windows.Controls;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Support dialogs. The payload shown to the user and sent is the single
/// sanitised artefact produced by <c>SupportReport.Prepare</c>; nothing is ever
/// transmitted without the explicit client-side consent checkbox.
/// </summary>
internal static class SupportDialogs
{
    /// <summary>
    /// Shared read-only monospace viewer for excerpts; ReadReceived raises its height after
    /// creating it.
    /// </summary>
    private static TextBox Viewer() => new()
    {
        IsReadOnly = true, Height = 245, TextWrapping = TextWrapping.Wrap,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        Background = Theme.Bg, Foreground = Theme.InkDim,
        BorderBrush = Theme.Line, BorderThickness = new Thickness(1), Padding = new Thickness(12),
        FontFamily = Theme.Mono, FontSize = 11.5,
    };

    public static void Submit(ModalHost modal, LauncherApp app, string errorCode)
    {
        var card = new Card(18) { Width = 740, Padding = new Thickness(26), Background = Theme.CardHi };
        var stack = new StackPanel();
        stack.Children.Add(Ui.Display("Envoyer un extrait au support"));
        stack.Children.Add(Ui.M(
            Ui.Text("Seul le texte affiché ci-dessous sera envoyé. Les secrets, e-mails et chemins utilisateur sont masqués. Conservation : 7 jours.",
                13, Theme.InkDim, wrap: true), 0, 8, 0, 14));

        var preview = Viewer();
        // 200 is also one of the three selector values offered below, so the initial excerpt
        // matches a selector.
        const int defaultLines = 200;
        var lineCount = defaultLines;
        var client = new CheckBox
        {
            Content = Ui.Text("Inclure les journaux récents du jeu", 13, Theme.InkDim),
            Foreground = Theme.InkDim, FontSize = 13, VerticalAlignment = VerticalAlignment.Center,
        };
        var consent = new CheckBox
        {
            Content = Ui.Text("J’accepte d’envoyer cet extrait à l’équipe ZALRATEC (suppression après 7 jours).", 12.5, Theme.Ink),
            Foreground = Theme.Ink, Margin = new Thickness(0, 14, 0, 8),
        };
        var status = Ui.Text("", 12.5, Theme.InkDim, wrap: true);
        var send = new FxButton("Envoyer l’extrait", ButtonKind.Primary,
            Icons.External, height: 42, fontSize: 14) { IsEnabled = false };
        var close = new FxButton("Fermer", ButtonKind.Ghost, height: 42);
        var copy = new FxButton("Copier", ButtonKind.Secondary,
            Icons.Copy, height: 42);

        // Monotonic generation + cancellation: a slow or stale preparation cannot
        // populate a form the user has already closed or replaced.
        var cts = new System.Threading.CancellationTokenSource();
        // Holds the excerpt prepared by the latest generation. It is null while a preparation runs
        // or after one failed, so send cannot transmit an outdated excerpt.
        ReportSubmission? report = null;
        var generation = 0;
        var selectors = Ui.HStack([]);

        async Task RefreshAsync()
        {
            // Each call takes a new generation number. A result that arrives after a later call
            // has started is discarded.
            var mine = ++generation;
            report = null;
            send.IsEnabled = false;
            preview.Text = L.T("Préparation de l’extrait…");
            try
            {
                // Inputs are read on the UI thread before Task.Run, because WPF controls cannot be
                // read from the worker thread.
                var count = lineCount;
                var include = client.IsChecked == true;
                // A missing installed version is passed as an empty string.
                var prepared = await Task.Run(() => SupportReport.Prepare(count, include, app.InstalledVersion ?? "", errorCode));
                if (cts.IsCancellationRequested || mine != generation) return;
                report = prepared;
                preview.Text = SupportReport.Preview(prepared);
                status.Text = prepared.Sections.Count == 0
                    ? "Aucun journal disponible."
                    : $"{prepared.Sections.Count} source(s) · {preview.Text.Length:N0} caractères · extrait limité en taille";
                if (app.Session is null && !app.Preview)
                    status.Text += " · Connectez-vous pour envoyer.";
                // Send is enabled only when consent is ticked, the excerpt has at least one
                // section, and there is a session or preview mode. The consent handlers below
                // apply the same rule.
                send.IsEnabled = consent.IsChecked == true && prepared.Sections.Count > 0
                    && (app.Session is not null || app.Preview);
            }
            catch (Exception ex)
            {
                // After the modal closes or a newer refresh starts, errors are swallowed so the
                // hidden form or the newer excerpt is not touched.
                if (!cts.IsCancellationRequested && mine == generation)
                {
                    preview.Text = "";
                    status.Text = Errors.From(ex).Report();
                }
            }
        }

        // Both ticking and unticking the game-log option rebuild the excerpt, since it changes
        // which sources Prepare includes.
        client.Checked += async (_, _) => await RefreshAsync();
        client.Unchecked += async (_, _) => await RefreshAsync();
        // When report is null, the lifted comparison yields false, so ticking consent during a
        // pending preparation leaves send disabled until RefreshAsync re-enables it.
        consent.Checked += (_, _) => send.IsEnabled = report?.Sections.Count > 0 && (app.Session is not null || app.Preview);
        consent.Unchecked += (_, _) => send.IsEnabled = false;
        foreach (var count in new[] { 50, 200, 500 })
        {
            var selector = new FxButton($"{count} lignes max.", ButtonKind.Secondary, height: 34, fontSize: 12)
            { Margin = new Thickness(0, 0, 8, 0) };
            // Each selector captures its own count. Clicking the 500 button, for example, sets
            // lineCount to 500 and prepares a fresh excerpt.
            selector.Click += async (_, _) => { lineCount = count; await RefreshAsync(); };
            selectors.Children.Add(selector);
        }
        close.Click += (_, _) => modal.Hide();
        // Copies whatever the preview currently shows and does nothing while it is empty.
        copy.Click += (_, _) => { if (preview.Text.Length > 0) { System.Windows.Clipboard.SetText(preview.Text); copy.Text = "Copié ✓"; } };
        send.Click += async (_, _) =>
        {
            if (report is null || consent.IsChecked != true) return;
            send.IsEnabled = false;
            send.IsBusy = true;
            // The options and consent stay locked after the send, whether it succeeds or fails.
            // Only a failure re-enables the send button itself.
            client.IsEnabled = false;
            selectors.IsEnabled = false;
            consent.IsEnabled = false;
            try
            {
                // The copy with Consent set to true is what travels. Passing cts.Token lets
                // closing the modal abort the request, and the resulting cancellation is caught
                // and ignored.
                var receipt = await app.SendReportAsync(report with { Consent = true }, cts.Token);
                status.Foreground = Theme.Ok;
                // The receipt id and its expiry, converted to local time, are what the user gives
                // to support.
                status.Text = $"Rapport reçu : {receipt.Id}\nSuppression : {receipt.ExpiresAt.ToLocalTime():dd/MM/yyyy HH:mm}. Communiquez ce numéro au support.";
                copy.Text = "Copier le numéro";
                copy.Click += (_, _) => System.Windows.Clipboard.SetText(receipt.Id);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                status.Foreground = Theme.Err;
                status.Text = Errors.From(ex).Report();
                send.IsEnabled = true;
            }
            finally { send.IsBusy = false; }
        };

        stack.Children.Add(selectors);
        stack.Children.Add(Ui.M(client, 0, 12, 0, 12));
        stack.Children.Add(preview);
        stack.Children.Add(consent);
        stack.Children.Add(status);
        stack.Children.Add(Ui.M(Ui.Align(Ui.HStack(close, Ui.M(copy, 8, 0, 0, 0), Ui.M(send, 8, 0, 0, 0)),
            HorizontalAlignment.Right, VerticalAlignment.Center), 0, 16, 0, 0));

        card.Child = stack;
        // Cancelling the source marks the form as closed, which stops later preparation results
        // from writing into it.
        modal.Show(card, true, cancel: cts.Cancel);
        // The first preparation starts once the modal is visible and is not awaited; its errors
        // are handled inside RefreshAsync.
        _ = RefreshAsync();
    }

    /// <summary>
    /// Staff inbox: the receiving counterpart of <see cref="Submit"/>. Lists the
    /// active reports and shows the excerpt of the one selected.
    /// </summary>
    public static async Task ReadReceived(ModalHost modal, LauncherApp app)
    {
        var card = new Card(18) { Width = 740, Padding = new Thickness(26), Background = Theme.CardHi };
        var stack = Ui.VStack(
            Ui.Display("Rapports reçus · support"),
            Ui.M(Ui.Text("Accès réservé au staff. Les rapports expirent après sept jours.",
                13, Theme.InkDim), 0, 8, 0, 14));

        var viewer = Viewer();
        // The inbox viewer is taller than the one in Submit, since it shows a header and a full
        // excerpt.
        viewer.Height = 340;
        var list = new StackPanel();
        var scroll = new ScrollViewer { Content = list, MaxHeight = 180, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        stack.Children.Add(scroll);
        stack.Children.Add(Ui.M(viewer, 0, 12, 0, 0));
        var close = Ui.M(Ui.Align(new FxButton("Fermer", ButtonKind.Secondary, height: 38),
            HorizontalAlignment.Right, VerticalAlignment.Center), 0, 14, 0, 0);
        close.Click += (_, _) => modal.Hide();
        stack.Children.Add(close);
        card.Child = stack;
        var cts = new System.Threading.CancellationTokenSource();
        // The modal is shown before loading starts, so the list fills in while the dialog is
        // already open.
        modal.Show(card, true, cancel: cts.Cancel);
        try
        {
            // Preview mode makes no API call and shows only a notice.
            if (app.Preview) { viewer.Text = L.T("Mode aperçu : aucun rapport réel n’est chargé."); return; }
            var token = app.Session?.AccessToken;
            // Without a session, a SessionExpired error is raised and displayed in the viewer by
            // the catch below.
            if (token is null) throw new LauncherException(Errors.SessionExpired());
            // If the modal is closed during the request, the resulting OperationCanceledException
            // is silently ignored.
            var reports = await app.Api.ListReportsAsync(token, cts.Token);
            if (reports.Reports.Count == 0) viewer.Text = L.T("Aucun rapport actif.");
            foreach (var report in reports.Reports)
            {
                // Each entry shows user, local creation time, error code and id; its handler
                // captures this report and the token read above.
                var button = new FxButton($"{report.Username} · {report.CreatedAt.ToLocalTime():dd/MM HH:mm} · {report.ErrorCode} · {report.Id}", ButtonKind.Ghost, height: 34, fontSize: 12);
                button.Click += async (_, _) =>
                {
                    try
                    {
                        viewer.Text = L.T("Chargement…");
                        var detail = await app.Api.ReadReportAsync(token, report.Id);
                        // Shows a header with the id and local expiry, a blank line, then the
                        // excerpt text.
                        viewer.Text = L.T($"Rapport {detail.Id} · expire le {detail.ExpiresAt.ToLocalTime():dd/MM HH:mm}") + "\n\n" + detail.Excerpt;
                    }
                    catch (Exception ex) { viewer.Text = L.T(Errors.From(ex).Report()); }
                };
                list.Children.Add(button);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { viewer.Text = L.T(Errors.From(ex).Report()); }
    }
}
