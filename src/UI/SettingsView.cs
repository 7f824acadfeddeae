/*
 * The constructor builds the settings page once as a stack of titled cards. The parts that depend
 * on changing state are kept in fields: the account and staff slots and the folder and versions
 * texts. RenderAccount, RenderStaff and UpdateClient fill them at construction and again from
 * Changed on the session, console and client notices. Toggles write to Settings on every flip with
 * no save step, and buttons hand their work to App or Nav. Without a staff account the staff slot
 * stays empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Paramètres: account, game folder and play options, display and language, support tools, the
/// staff tools for staff accounts, and the versions line.
/// </summary>
internal sealed class SettingsView : View
{
    /// <summary>
    /// These two Borders keep a fixed place in the page. Re-rendering swaps their Child, so the
    /// account and staff cards refresh without rebuilding the stack.
    /// </summary>
    private readonly Border _account = new();
    private readonly Border _staff = new();
    private readonly LocalizedText _folder = Ui.Raw("", 12.5, Theme.InkDim, font: Theme.Mono);
    private readonly LocalizedText _versions = Ui.Text("", 12, Theme.InkMute, font: Theme.Mono);

    public SettingsView(LauncherApp app, INavigator nav) : base(app, nav)
    {
        var page = new StackPanel();
        page.Children.Add(Section("Compte", _account));
        page.Children.Add(Section("Jeu", GameCard()));
        page.Children.Add(Section("Affichage", DisplayCard()));
        page.Children.Add(Section("Support", SupportCard()));
        // The staff slot is added bare because RenderStaff wraps its own content in Section. When
        // it has no child it takes no space, so no gap or margin is left for other accounts.
        page.Children.Add(_staff);
        page.Children.Add(Section("À propos", Ui.VStack(_versions,
            Ui.M(Ui.Text("Projet communautaire à but éducatif, non affilié à Daybreak Game Company, Z1 Games ni aucun détenteur des droits sur H1Z1. Aucun asset du jeu n'est distribué avec le launcher.",
                12, Theme.InkMute, wrap: true), 0, 10, 0, 0))));
        Children.Add(Scroller(page, new Thickness(30, 6, 30, 30)));

        // The fields start empty, so these first calls fill them; Changed repeats them later.
        RenderAccount();
        RenderStaff();
        UpdateClient();
    }

    public override string Title => "Paramètres";

    protected override void Changed(string what)
    {
        switch (what)
        {
            // A session change redraws the staff slot too, since whether it shows anything depends
            // on the signed-in account.
            case "session": RenderAccount(); RenderStaff(); break;
            case "console": RenderStaff(); break;
            case "client": UpdateClient(); break;
        }
    }

    // ---------------------------------------------------------------- sections

    private void RenderAccount()
    {
        // With no session or account the name is empty, so the avatar shows "?", the role reads
        // Déconnecté and the sign-out button is disabled. A name such as "bob" gives "B".
        var account = App.Session?.Account;
        var name = account?.Username ?? "";
        var avatar = new Border
        {
            Width = 46, Height = 46, CornerRadius = new CornerRadius(23), Background = Theme.EmberGradient,
            Child = Ui.Align(Ui.Display(name.Length > 0 ? name[..1].ToUpperInvariant() : "?", 20, Brushes.White),
                HorizontalAlignment.Center, VerticalAlignment.Center),
        };
        // Admin is checked first, so an account that is both admin and staff reads Administrateur.
        var role = account is null ? "Déconnecté" : account.IsAdmin ? "Administrateur" : account.IsStaff ? "Modérateur" : "Survivant";
        var who = Ui.VStack(Ui.Raw(name, 16, Theme.Ink, FontWeights.SemiBold), Ui.M(Ui.Text(role, 12.5, Theme.InkDim), 0, 2, 0, 0),
            Ui.M(Ui.Text(account is { IsStaff: true } ? "Les sessions staff ne sont jamais mémorisées sur ce PC." : "Vous devrez vous reconnecter au prochain lancement.",
                11.5, Theme.InkMute), 0, 4, 0, 0));
        who.VerticalAlignment = VerticalAlignment.Center;

        var signOut = new FxButton("Se déconnecter", ButtonKind.Secondary, Icons.Logout, 38) { IsEnabled = account is not null };
        signOut.Click += (_, _) => App.SignOut();

        var grid = Ui.Columns(Ui.Auto, Ui.Star(), Ui.Auto);
        grid.Children.Add(avatar);
        grid.Children.Add(Ui.At(Ui.M(who, 16, 0, 12, 0), 0, 1));
        grid.Children.Add(Ui.At(Ui.Align(signOut, HorizontalAlignment.Right, VerticalAlignment.Center), 0, 2));
        _account.Child = grid;
    }

    private FrameworkElement GameCard()
    {
        var change = new FxButton("Changer…", ButtonKind.Secondary, Icons.Folder, 34, 12.5);
        // The returned task is discarded, so the click returns at once. The folder text changes
        // only when a client change runs UpdateClient.
        change.Click += (_, _) => _ = App.ChangeClientFolderAsync();
        var open = new FxButton("Ouvrir", ButtonKind.Secondary, Icons.External, 34, 12.5);
        open.Click += (_, _) => PageKit.OpenFolder(GameFiles.ClientDir);
        // Long paths are cut with an ellipsis; UpdateClient puts the full path in the tooltip.
        _folder.TextTrimming = TextTrimming.CharacterEllipsis;

        var minimize = new FxToggle(Settings.MinimizeOnPlay);
        minimize.Toggled += on => Settings.MinimizeOnPlay = on;

        return Ui.VStack(
            Row("Dossier du jeu", _folder, Ui.HStack(change, Ui.M(open, 8, 0, 0, 0))),
            Separator(),
            Row("Réduire le launcher pendant la partie", Note("Le launcher se met dans la barre des tâches quand le jeu démarre et revient à la fermeture."), minimize));
    }

    private FrameworkElement DisplayCard()
    {
        var motion = new FxToggle(Settings.ReduceMotion);
        motion.Toggled += on =>
        {
            Settings.ReduceMotion = on;
            // Settings is written first, then Nav.ApplyMotionSetting is called in the same
            // handler, so the flip is applied without leaving the page.
            Nav.ApplyMotionSetting();
        };
        return Ui.VStack(
            Row("Réduire les animations", Note("Désactive braises, parallaxe et transitions. Recommandé sur un PC modeste ; suit le réglage de Windows par défaut."), motion),
            Separator(),
            Row("Langue du launcher", Note("Changement immédiat, choix mémorisé sur cet ordinateur."), new LanguagePicker()));
    }

    private FrameworkElement SupportCard()
    {
        var export = new FxButton("Exporter le rapport", ButtonKind.Secondary, Icons.Download, 36);
        export.Click += (_, _) => App.ExportDiagnostic();
        var logs = new FxButton("Ouvrir les journaux", ButtonKind.Ghost, Icons.Folder, 36);
        logs.Click += (_, _) => PageKit.OpenFolder(AppPaths.LogsDir);
        var send = new FxButton("Choisir un extrait…", ButtonKind.Secondary, Icons.External, 36);
        send.Click += (_, _) => Nav.OpenSupportReport();
        var verbose = new FxToggle(Settings.VerboseLogs);
        verbose.Toggled += on => Settings.VerboseLogs = on;

        return Ui.VStack(
            Row("Rapport de diagnostic", Note("Un fichier .zip (versions, journaux du launcher et du client, sans mot de passe ni ticket) à envoyer au support."),
                Ui.HStack(logs, Ui.M(export, 8, 0, 0, 0))),
            Separator(),
            Row("Envoyer des logs au support", Note("Envoi volontaire, aperçu expurgé, numéro de suivi et conservation de sept jours."), send),
            Separator(),
            Row("Journaux détaillés", Note("À activer seulement si le support vous le demande."), verbose));
    }

    /// <summary>Staff tools: the received reports and the F8 console. Empty for other accounts.</summary>
    private void RenderStaff()
    {
        // No session, no account, or an account that is not staff all clear the slot.
        if (App.Session?.Account is not { IsStaff: true })
        {
            _staff.Child = null;
            return;
        }
        var reports = new FxButton("Lire les rapports", ButtonKind.Secondary, Icons.Shield, 36);
        reports.Click += (_, _) => Nav.OpenReceivedReports();

        var status = App.ConsoleStatus;
        // Any status not named here falls to the last line.
        var note = status switch
        {
            StaffConsoleStatus.Checking => "Vérification de la version disponible…",
            StaffConsoleStatus.UpToDate => "Installée et à jour. Elle s'ouvre en jeu avec la touche F8.",
            StaffConsoleStatus.NeedsInstall => "Non installée. Téléchargement depuis l'API réservée au staff, vérifié par SHA-256.",
            StaffConsoleStatus.NeedsUpdate => "Une version plus récente est disponible.",
            StaffConsoleStatus.Installing => "Téléchargement et vérification en cours…",
            StaffConsoleStatus.Unavailable => "Console indisponible sur le serveur pour le moment.",
            _ => "Console F8 réservée au staff.",
        };
        // NeedsUpdate reads Mettre à jour, UpToDate reads Réinstaller and Unavailable reads
        // Réessayer. Every other status, Checking, NeedsInstall and Installing among them, reads
        // Installer. Only NeedsInstall and NeedsUpdate get the primary style.
        var console = new FxButton(status switch
        {
            StaffConsoleStatus.NeedsUpdate => "Mettre à jour",
            StaffConsoleStatus.UpToDate => "Réinstaller",
            StaffConsoleStatus.Unavailable => "Réessayer",
            _ => "Installer",
        }, status == StaffConsoleStatus.NeedsInstall || status == StaffConsoleStatus.NeedsUpdate ? ButtonKind.Primary : ButtonKind.Secondary, Icons.Download, 36, 13)
        {
            // Of the named statuses only Checking leaves the button disabled; Installing keeps it
            // enabled but sets IsBusy.
            IsEnabled = status is StaffConsoleStatus.NeedsInstall or StaffConsoleStatus.NeedsUpdate or StaffConsoleStatus.UpToDate
                or StaffConsoleStatus.Unavailable or StaffConsoleStatus.Installing,
            IsBusy = status == StaffConsoleStatus.Installing,
        };
        // Every click starts the same install call whatever the label, and the task is discarded.
        // The button changes only when a console change reruns RenderStaff and builds a new one
        // from the new status.
        console.Click += (_, _) => _ = App.InstallStaffConsoleAsync();

        _staff.Child = Section("Staff", Ui.VStack(
            Row("Rapports reçus · staff", Note("Extraits reçus sur la production, accessibles seulement aux membres du staff."), reports),
            Separator(),
            Row("Console F8 staff", Note(note), console)));
    }

    private void UpdateClient()
    {
        _folder.Text = GameFiles.ClientDir;
        _folder.ToolTip = GameFiles.ClientDir;
        // A local API shows "locale". Otherwise ApiUrl shows only its host when it parses as an
        // absolute URI, dropping scheme, port and path, and shows as the raw string when it does
        // not.
        var api = Config.IsLocalApi ? "locale" : Uri.TryCreate(Config.ApiUrl, UriKind.Absolute, out var uri) ? uri.Host : Config.ApiUrl;
        // A client that is not installed shows "non installé" in place of a version.
        _versions.Text = $"Launcher {Config.Version} · client {App.InstalledVersion ?? "non installé"} · API {api}";
    }

    // ---------------------------------------------------------------- building blocks

    private static FrameworkElement Section(string title, UIElement content) =>
        Ui.M(Ui.VStack(SectionTitle(title), new Card { Padding = new Thickness(22, 18, 22, 18), Child = content }), 0, 0, 0, 22);

    /// <summary>A setting: its name and description on the left, its control on the right.</summary>
    private static Grid Row(string title, FrameworkElement description, FrameworkElement control)
    {
        // The title and description stretch in the first column, and the control takes its own
        // width at the right. The description's 24-pixel right margin keeps wrapped text off the
        // control.
        var grid = Ui.Columns(Ui.Star(), Ui.Auto);
        grid.Children.Add(Ui.VStack(Ui.Text(title, 14, Theme.Ink, FontWeights.SemiBold), Ui.M(description, 0, 4, 24, 0)));
        grid.Children.Add(Ui.At(Ui.Align(control, HorizontalAlignment.Right, VerticalAlignment.Center), 0, 1));
        return grid;
    }

    private static LocalizedText Note(string text) => Ui.Text(text, 12.5, Theme.InkMute, wrap: true);

    /// <summary>
    /// A 1-pixel line with 16 pixels above and below, placed between the rows of one card.
    /// </summary>
    private static Border Separator() => new() { Height = 1, Background = Theme.Line, Margin = new Thickness(0, 16, 0, 16) };
}
