/*
 * Runs the launcher's sign-in screen: a forest backdrop, a brand header and one card that switches
 * between three panes. From the choice pane, the browser flow in StartDevice asks the app for a
 * user code, shows it with a countdown and then waits on the app until the code is approved. The
 * form flow in SubmitForm sends the trimmed login and the password to the app. Each attempt gets a
 * fresh CancellationTokenSource through Restart, which cancels the one before it. Leaving a pane,
 * Show and ReleaseResources all go through Cancel, so a superseded attempt ends without showing an
 * error. ForestScene builds the backdrop layers and passes pointer positions to the 3D forest.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Sign-in screen over the forest scene. Three panes share one card: the choice (browser or
/// login/password), the browser sign-in with its user code and countdown, and the login form.
/// Signing in raises "session" on the app; the window then swaps this screen for the shell.
/// </summary>
internal sealed class LoginView : Grid
{
    private readonly LauncherApp _app;
    /// <summary>
    /// The scene is built for 1120 by 700, and its glow and shade are sized from these numbers.
    /// </summary>
    private readonly ForestScene _scene = new(1120, 700);
    private readonly FrameworkElement _brand;
    private readonly Card _card = new(18) { Width = 420, Padding = new Thickness(28, 26, 28, 24) };
    /// <summary>
    /// The three panes share one grid cell; ShowPane keeps exactly one of them visible.
    /// </summary>
    private readonly StackPanel _choice = new(), _device = new(), _form = new();

    // Browser sign-in.
    private readonly LocalizedText _code = Ui.Raw("", 34, Theme.Ink, FontWeights.Bold, Theme.Mono, align: TextAlignment.Center);
    private readonly LocalizedText _codeHint = Ui.Text("", 12.5, Theme.InkMute, align: TextAlignment.Center);
    private readonly FxButton _openSite = new("Ouvrir le site", ButtonKind.Primary, Icons.External, 44, 14);
    private readonly FxButton _copy = new("Copier le code", ButtonKind.Secondary, Icons.Copy, 44);
    private readonly StackPanel _waiting;
    private readonly LocalizedText _countdown = Ui.Mono("", 11.5, Theme.InkMute);
    private readonly LocalizedText _deviceError = Ui.Text("", 12.5, Theme.Err, wrap: true);
    /// <summary>
    /// Ticks every second while a code is displayed, refreshing the countdown; Cancel stops it.
    /// </summary>
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Last device start received; it stays null until a code arrives, and while it is null, Open
    /// and Copy do nothing.
    /// </summary>
    private DeviceStart? _start;
    /// <summary>
    /// UTC instant at which the user code expires, computed from ExpiresIn when the code arrives.
    /// </summary>
    private DateTime _expiresAt;

    // Login and password.
    private readonly FxInput _user = new("Pseudo ou e-mail", Icons.User);
    private readonly FxInput _password = new("Mot de passe", Icons.Lock, password: true);
    private readonly LocalizedText _formError = Ui.Text("", 12.5, Theme.Err, wrap: true);
    private readonly FxButton _submit = new("Se connecter", ButtonKind.Primary, null, 48, 15);

    /// <summary>Cancels the sign-in in flight; replaced by every new attempt.</summary>
    private CancellationTokenSource? _cts;

    public LoginView(LauncherApp app)
    {
        _app = app;
        Background = Theme.Bg;
        ClipToBounds = true;
        Children.Add(_scene.Element);

        var crown = Icons.Make(Icons.Crown, Theme.EmberHi, 40, 1.5);
        crown.Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = Theme.EmberColor, BlurRadius = 22, ShadowDepth = 0, Opacity = 0.8 };
        _brand = Ui.VStack(
            Ui.Align(crown, HorizontalAlignment.Center, VerticalAlignment.Top),
            Ui.Align(Ui.M(Ui.Display("CROWN OF THE KING", 34, Theme.Ink, FontWeights.Bold), 0, 10, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Top),
            Ui.M(Ui.Text("Connectez-vous pour rejoindre le combat.", 14, Theme.InkDim, align: TextAlignment.Center), 0, 4, 0, 22));

        BuildChoice();
        // Kept so StartDevice can hide the waiting line until a code exists.
        _waiting = BuildDevice();
        BuildForm();

        var panes = new Grid { Children = { _choice, _device, _form } };
        // Alpha 236 of 255 keeps the card nearly opaque over the scene.
        _card.Background = Theme.WithAlpha(Theme.CardColor, 236);
        _card.Child = panes;
        var column = Ui.VStack(_brand, _card);
        Children.Add(Ui.Align(Ui.M(column, 0, 30, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Center));

        _tick.Tick += (_, _) => UpdateCountdown();
        // Pointer position in -1..1 on both axes drives the forest's parallax.
        MouseMove += (_, e) =>
        {
            // Guards the division before the first layout, while the size is still zero.
            if (ActualWidth <= 0 || ActualHeight <= 0) return;
            var p = e.GetPosition(this);
            // Maps the position to -1..1; for example, x = 840 on a width of 1120 gives 840 / 1120
            // × 2 − 1 = 0.5.
            _scene.Pointer(p.X / ActualWidth * 2 - 1, p.Y / ActualHeight * 2 - 1);
        };
        ShowPane(_choice, false);
    }

    /// <summary>Called each time the screen appears: back to the choice, entrance animation.</summary>
    public void Show()
    {
        // Stops any sign-in left running and clears the password, but keeps the typed login.
        Cancel();
        _password.Value = "";
        _formError.Visibility = Visibility.Collapsed;
        _user.SetError(false);
        _password.SetError(false);
        // Reactivates the scene's loops, which Release switches off.
        _scene.Group.Active = true;
        ShowPane(_choice, false);
        Anim.Rise(_brand, 80, 14, 520);
        Anim.Rise(_card, 160, 18, 560);
    }

    /// <summary>Called once the screen has faded out for good: stops the flow, the timer and the scene.</summary>
    public void ReleaseResources()
    {
        Cancel();
        _scene.Release();
    }

    // ---------------------------------------------------------------- panes

    private void BuildChoice()
    {
        var browser = new FxButton("Se connecter avec le navigateur", ButtonKind.Primary, Icons.Globe, 52, 15);
        browser.Click += (_, _) => StartDevice();
        var form = new FxButton("Identifiant et mot de passe", ButtonKind.Secondary, Icons.Key, 44);
        // Switching to the form cancels any browser flow still running.
        form.Click += (_, _) => { Cancel(); ShowPane(_form); _user.FocusInput(); };

        var or = Ui.Columns(Ui.Star(), Ui.Auto, Ui.Star());
        or.Children.Add(Ui.Align(new Border { Height = 1, Background = Theme.Line }, HorizontalAlignment.Stretch, VerticalAlignment.Center));
        or.Children.Add(Ui.At(Ui.M(Ui.Text("ou", 12, Theme.InkMute), 12, 0, 12, 0), 0, 1));
        or.Children.Add(Ui.At(Ui.Align(new Border { Height = 1, Background = Theme.Line }, HorizontalAlignment.Stretch, VerticalAlignment.Center), 0, 2));

        _choice.Children.Add(browser);
        _choice.Children.Add(Ui.M(Ui.Text("Recommandé : vous validez sur zalratec.fr, votre mot de passe ne passe jamais par le launcher.",
            12, Theme.InkMute, wrap: true, align: TextAlignment.Center), 6, 10, 6, 0));
        _choice.Children.Add(Ui.M(or, 0, 18, 0, 18));
        _choice.Children.Add(form);
    }

    /// <summary>Builds the browser pane and returns its "waiting" line.</summary>
    private StackPanel BuildDevice()
    {
        _openSite.Click += (_, _) => OpenSite();
        _copy.Click += (_, _) => CopyCode();
        var cancel = new FxButton("Annuler", ButtonKind.Ghost, null, 38);
        // Cancelling stops the poll and the countdown before returning to the choice pane.
        cancel.Click += (_, _) => { Cancel(); ShowPane(_choice); };

        var codeBox = new Border
        {
            Background = Theme.WithAlpha(Colors.Black, 90), BorderBrush = Theme.LineHi, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12), Padding = new Thickness(12, 14, 12, 14), MinHeight = 78,
            Child = new Grid { Children = { _code, Ui.Align(_codeHint, HorizontalAlignment.Center, VerticalAlignment.Center) } },
        };
        var buttons = Ui.Columns(Ui.Star(), Ui.Px(10), Ui.Star());
        buttons.Children.Add(_openSite);
        buttons.Children.Add(Ui.At(_copy, 0, 2));

        var dot = Ui.Dot(Theme.Ember, 8);
        // The dot pulses within the scene's loop group, so it stops along with the scene.
        Anim.Pulse(dot, 0.35, 1, 1500, _scene.Group);
        var waiting = Ui.Columns(Ui.Auto, Ui.Star(), Ui.Auto);
        waiting.Children.Add(Ui.M(dot, 0, 0, 9, 0));
        waiting.Children.Add(Ui.At(Ui.Text("En attente de votre validation…", 12.5, Theme.InkDim), 0, 1));
        waiting.Children.Add(Ui.At(Ui.Align(_countdown, HorizontalAlignment.Right, VerticalAlignment.Center), 0, 2));
        var waitingRow = Ui.VStack(waiting);

        _device.Children.Add(Ui.Text("Étape 1 · ouvrez le site", 11.5, Theme.EmberHi, FontWeights.SemiBold));
        _device.Children.Add(Ui.M(Ui.Text("Entrez ce code sur zalratec.fr pour autoriser le launcher :", 13, Theme.InkDim, wrap: true), 0, 6, 0, 14));
        _device.Children.Add(codeBox);
        _device.Children.Add(Ui.M(buttons, 0, 14, 0, 0));
        _device.Children.Add(Ui.M(waitingRow, 2, 16, 2, 0));
        _device.Children.Add(Ui.M(_deviceError, 0, 12, 0, 0));
        _device.Children.Add(Ui.M(cancel, 0, 10, 0, 0));
        return waitingRow;
    }

    private void BuildForm()
    {
        _user.Submitted += () => _password.FocusInput();
        _password.Submitted += SubmitForm;
        _submit.Click += (_, _) => SubmitForm();
        var browser = new FxButton("Utiliser le navigateur plutôt", ButtonKind.Ghost, Icons.Globe, 38);
        browser.Click += (_, _) => StartDevice();

        _form.Children.Add(_user);
        _form.Children.Add(Ui.M(_password, 0, 12, 0, 0));
        _form.Children.Add(Ui.M(_formError, 2, 10, 2, 0));
        _form.Children.Add(Ui.M(_submit, 0, 16, 0, 0));
        _form.Children.Add(Ui.M(browser, 0, 10, 0, 0));
    }

    private void ShowPane(StackPanel pane, bool animate = true)
    {
        foreach (var p in new[] { _choice, _device, _form }) p.Visibility = p == pane ? Visibility.Visible : Visibility.Collapsed;
        if (animate) Anim.Rise(pane, 0, 10, 320);
    }

    // ---------------------------------------------------------------- browser sign-in

    private async void StartDevice()
    {
        // Restart cancels the previous attempt, so each click asks for a new code.
        var cts = Restart();
        _start = null;
        _code.Text = "";
        _codeHint.Text = "Connexion au service ZALRATEC…";
        _codeHint.Visibility = Visibility.Visible;
        _openSite.IsEnabled = _copy.IsEnabled = false;
        _copy.Text = "Copier le code";
        _waiting.Visibility = Visibility.Collapsed;
        _deviceError.Visibility = Visibility.Collapsed;
        ShowPane(_device);
        try
        {
            var start = await _app.BeginDeviceLoginAsync(cts.Token);
            // If the attempt was cancelled while the request ran, it returns without touching a
            // pane that may already show something else.
            if (cts.IsCancellationRequested) return;
            _start = start;
            _code.Text = start.UserCode;
            _codeHint.Visibility = Visibility.Collapsed;
            _openSite.IsEnabled = _copy.IsEnabled = true;
            _waiting.Visibility = Visibility.Visible;
            // For example, an ExpiresIn of 900 sets the expiry fifteen minutes ahead, which the
            // countdown first shows as 15:00.
            _expiresAt = DateTime.UtcNow.AddSeconds(start.ExpiresIn);
            UpdateCountdown();
            _tick.Start();
            // Polls until the code is approved on the site; the "session" change then hides this screen.
            await _app.CompleteDeviceLoginAsync(start, cts.Token);
        }
        catch (Exception ex) when (!cts.IsCancellationRequested)
        {
            // Reached only when this attempt was not cancelled: the code, buttons and waiting line
            // are disabled or hidden, and the error is shown instead.
            _tick.Stop();
            _waiting.Visibility = Visibility.Collapsed;
            _codeHint.Visibility = Visibility.Collapsed;
            _openSite.IsEnabled = _copy.IsEnabled = false;
            _deviceError.Text = Errors.From(ex).Report();
            _deviceError.Visibility = Visibility.Visible;
        }
        catch (Exception) { /* cancelled: the pane was left */ }
        finally
        {
            // Only the current attempt stops the timer; a superseded attempt must not stop the
            // countdown of the newer one.
            if (ReferenceEquals(cts, _cts)) _tick.Stop();
        }
    }

    private void UpdateCountdown()
    {
        var left = _expiresAt - DateTime.UtcNow;
        // Clamped so an expired code reads 0:00 rather than a negative time.
        if (left < TimeSpan.Zero) left = TimeSpan.Zero;
        // TotalMinutes is used rather than Minutes, so a code lasting over an hour shows, for
        // example, 75:30.
        _countdown.Text = $"expire dans {(int)left.TotalMinutes}:{left.Seconds:00}";
    }

    private void OpenSite()
    {
        if (_start is null) return;
        // UseShellExecute lets the system open the address with its default handler.
        try { Process.Start(new ProcessStartInfo(_start.VerificationUri) { UseShellExecute = true }); }
        catch (Exception ex)
        {
            Log.Warn("ouverture du site de connexion impossible", ex);
            _deviceError.Text = Errors.From(ex).Report();
            _deviceError.Visibility = Visibility.Visible;
        }
    }

    private async void CopyCode()
    {
        if (_start is null) return;
        try
        {
            Clipboard.SetText(_start.UserCode);
            _copy.Text = "Copié ✓";
        }
        catch (Exception ex)
        {
            // The clipboard can be held by another program.
            Log.Warn("copie du code impossible", ex);
            _copy.Text = "Copie impossible";
        }
        // The result stays visible for 1.8 s before the label reverts; with several quick clicks,
        // the first delay to finish resets it.
        await Task.Delay(1800);
        _copy.Text = "Copier le code";
    }

    // ---------------------------------------------------------------- login and password

    private async void SubmitForm()
    {
        // Ignores new submissions while one is in flight, such as Enter pressed twice.
        if (_submit.IsBusy) return;
        // Only the login is trimmed; the password is sent exactly as typed.
        var user = _user.Value.Trim();
        var password = _password.Value;
        if (user.Length == 0 || password.Length == 0)
        {
            // Each empty field is marked on its own, and focus goes to the first one missing.
            _user.SetError(user.Length == 0);
            _password.SetError(password.Length == 0);
            ShowFormError("Saisissez votre identifiant et votre mot de passe.");
            (user.Length == 0 ? _user : _password).FocusInput();
            return;
        }
        var cts = Restart();
        _formError.Visibility = Visibility.Collapsed;
        _submit.IsBusy = true;
        _user.InputEnabled = _password.InputEnabled = false;
        try
        {
            await _app.SignInAsync(user, password, cts.Token);
        }
        catch (Exception ex) when (!cts.IsCancellationRequested)
        {
            var error = Errors.From(ex);
            ShowFormError(error.Report());
            // Bad credentials are recognised by comparing error codes with
            // Errors.BadCredentials(); the password field is then marked and focused.
            if (error.Code == Errors.BadCredentials().Code) { _password.SetError(true); _password.FocusInput(); }
        }
        catch (Exception) { /* cancelled: the form was left */ }
        finally
        {
            // This runs after cancellation too, so the form is usable again the next time it
            // appears.
            _submit.IsBusy = false;
            _user.InputEnabled = _password.InputEnabled = true;
        }
    }

    private void ShowFormError(string text)
    {
        _formError.Text = text;
        _formError.Visibility = Visibility.Visible;
    }

    // ---------------------------------------------------------------- helpers

    private CancellationTokenSource Restart()
    {
        Cancel();
        // The new source is stored before it is returned, so Cancel and the ReferenceEquals check
        // in StartDevice both see it.
        return _cts = new CancellationTokenSource();
    }

    private void Cancel()
    {
        // Clearing the field after cancelling lets StartDevice's finally tell that its own attempt
        // is no longer current.
        _cts?.Cancel();
        _cts = null;
        _tick.Stop();
    }
}

/// <summary>
/// Login backdrop: a dusk sky with an ember glow breathing on the horizon, over the low-poly
/// forest. The pointer turns the forest's camera slightly, except with reduced motion.
/// </summary>
internal sealed class ForestScene : IScene
{
    private readonly Grid _root = new() { IsHitTestVisible = false, ClipToBounds = true };
    private readonly Forest3D _forest;

    public ForestScene(double width, double height)
    {
        _root.Background = Theme.Gradient(0, 0, 0, 1,
            (0, Theme.C("#07070a")), (0.5, Theme.C("#140c0d")), (0.72, Theme.C("#2c130c")), (1, Theme.C("#09090b")));
        // The glow is 90% of the width and 55% of the height, raised by 18% of the height; at 1120
        // by 700, that is 1008 by 385, sitting 126 px above the bottom.
        var glow = new Border
        {
            Width = width * 0.9, Height = height * 0.55,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, height * 0.18),
            Background = Theme.Radial(Color.FromArgb(110, 255, 106, 43), Color.FromArgb(0, 255, 106, 43)),
        };
        _forest = new Forest3D(width, height);
        // Darkens the foot of the frame so the card stays readable over the trees.
        var shade = new Border
        {
            Height = height * 0.35, VerticalAlignment = VerticalAlignment.Bottom,
            Background = Theme.Gradient(0, 0, 0, 1, (0, Color.FromArgb(0, 9, 9, 11)), (1, Color.FromArgb(235, 9, 9, 11))),
        };
        // Adding order sets the stacking: the glow behind the forest, the shade in front of it.
        _root.Children.Add(glow);
        _root.Children.Add(_forest);
        _root.Children.Add(shade);
        // The glow's pulse belongs to the scene's group, so Release stops it too.
        Anim.Pulse(glow, 0.6, 1, 7000, Group);
    }

    public FrameworkElement Element => _root;

    public LoopGroup Group { get; } = new();

    /// <summary>nx and ny run from -1 (left, top) to 1 (right, bottom).</summary>
    public void Pointer(double nx, double ny)
    {
        if (!Anim.Enabled) return;
        // Both inputs are clamped to -1..1 before they reach the forest.
        _forest.Look(Math.Clamp(nx, -1, 1), Math.Clamp(ny, -1, 1));
    }

    /// <summary>Pauses the loops and drops the 3D forest.</summary>
    public void Release()
    {
        Group.Active = false;
        // Only the forest is taken out of the tree; the sky, glow and shade stay.
        _root.Children.Remove(_forest);
    }
}
