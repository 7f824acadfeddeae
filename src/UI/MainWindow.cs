/*
 * Main launcher window that draws a fixed 1120×700 design frame, scaled to the screen by a
 * Viewbox. The frame stacks the login view, the shell (sidebar, top bar, page views), the window
 * buttons, the modal host and the toasts. Launcher events may arrive from another thread, so they
 * are marshalled to the dispatcher and routed by key: "session" switches between login and shell,
 * "server" refreshes the status pill, and "profile" refreshes the Home title. Go builds page views
 * on demand, swaps them and slides the sidebar indicator. Animations pause while the window is
 * inactive or minimized. Closing during a busy operation is cancelled and asks for confirmation
 * first.
 */
namespace ZALRATEC.Next.UI;

using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using ZALRATEC.Next.Core;

/// <summary>
/// Shell principal (opaque) : sidebar gauche 216 px, barre titre 58 px, contenu.
/// </summary>
internal sealed class MainWindow : Window, IShell, INavigator
{
    /// <summary>
    /// Logical design size. All layout below is in these units, and the Viewbox scales the whole
    /// frame to the real window size.
    /// </summary>
    private const double DesignW = 1120, DesignH = 700;
    /// <summary>
    /// TopBarH is also the WindowChrome caption height, so this 58-unit strip is the area that
    /// drags the window.
    /// </summary>
    private const double SidebarW = 216, TopBarH = 58;

    private readonly LauncherApp _app;
    /// <summary>
    /// Key for the first page shown after login, also read by RunPreviewScript. A null or unknown
    /// key lands on Home.
    /// </summary>
    private readonly string _startScreen;
    private readonly Grid _frame = new();
    private readonly Grid _shell = new();
    /// <summary>
    /// Not readonly: the login view is dropped after the shell fades in and rebuilt by ShowLogin,
    /// so it can be null while the shell is shown.
    /// </summary>
    private LoginView _login;
    private readonly ModalHost _modal = new();
    private readonly ToastHost _toasts = new();

    // shell
    private readonly Grid _viewHost = new();
    /// <summary>
    /// Page views are created lazily by GetView and cached for the window's lifetime. They are only
    /// hidden when not in use.
    /// </summary>
    private readonly Dictionary<Page, View> _views = [];
    /// <summary>
    /// Filled by AddNav. Go reads it to set selection, and PlaceIndicator reads it to find the item
    /// to point at.
    /// </summary>
    private readonly Dictionary<Page, NavItem> _nav = [];
    /// <summary>
    /// Last page passed to Go. PlaceIndicator aims at this page's nav item.
    /// </summary>
    private Page _page;
    private View _current;
    private readonly Grid _sidebar = new();
    private readonly Border _indicator = new();
    /// <summary>
    /// The Y offset of the indicator from the top of the sidebar. It is either animated or set
    /// directly by PlaceIndicator.
    /// </summary>
    private readonly TranslateTransform _indicatorMove = new();
    private readonly TextBlock _title = new();
    /// <summary>
    /// The light run holds the view's translated Title and the strong run its optional TitleStrong.
    /// </summary>
    private readonly Run _titleLight = new(), _titleStrong = new();
    private readonly Border _serverDot = Ui.Dot(Theme.InkMute, 8);
    private readonly TextBlock _serverText = Ui.Text("Connexion au serveur…", 12.5, Theme.InkDim, FontWeights.Medium);
    private readonly TextBlock _serverPing = Ui.Mono("", 11, Theme.InkMute);
    private readonly Border _accountAvatarText = new();
    private readonly TextBlock _accountName = Ui.Raw("", 13, Theme.Ink, FontWeights.SemiBold);
    private readonly TextBlock _accountSub = Ui.Text("", 11.5, Theme.InkMute);
    /// <summary>
    /// Groups continuous loops such as the server dot pulse. The group is activated when the shell
    /// first appears.
    /// </summary>
    private readonly LoopGroup _loops = new();
    /// <summary>
    /// _shellVisible guards ShowShell and ShowLogin against repeats and tells pending fade
    /// callbacks which screen is wanted. _closeConfirmed lets the second Close pass through
    /// OnClosing.
    /// </summary>
    private bool _shellVisible, _closeConfirmed;

    public MainWindow(LauncherApp app, string startScreen)
    {
        _app = app;
        _startScreen = startScreen;
        // Created here because BuildFrame adds it to the frame. It stays collapsed until OnLoaded.
        _login = new LoginView(app);

        Title = "ZALRATEC — Crown of the King";
        Icon = LoadIcon();
        Background = Theme.Bg;
        FontFamily = Theme.Body;

        // Sets the WPF language from the launcher culture so that culture-aware formatting follows
        // it. RefreshLanguage repeats this.
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(L.Culture.IetfLanguageTag);
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;
        // No system chrome, and with CanMinimize plus a zero resize border the window keeps its
        // computed size.
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.CanMinimize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Ideal);
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);

        // Example: a 1280×680 work area gives min(672/700, 1272/1120) = 0.96, so the window is
        // 1075.2×672. A 1920×1040 area gives a value above 1, which is capped to 1.0.
        var fit = FitScale();
        Width = DesignW * fit;
        Height = DesignH * fit;

        // Anything interactive inside the caption strip must call SetIsHitTestVisibleInChrome, or
        // the chrome takes its clicks for dragging.
        WindowChrome.SetWindowChrome(this, new WindowChrome
        {
            CaptionHeight = TopBarH,
            ResizeBorderThickness = new Thickness(0),
            GlassFrameThickness = new Thickness(1),
            CornerRadius = new CornerRadius(0),
            UseAeroCaptionButtons = false,
        });

        // BuildShell must run first: BuildFrame adds _shell as the frame's first child, and
        // ShowLogin later inserts the login view at index 1 relying on that order.
        BuildShell();
        BuildFrame(fit);

        // Registers this window with the app as its shell/navigator before subscribing to app
        // changes.
        _app.Attach(this);
        // Le launcher tourne en thread : l'UI doit reprendre la main sur le dashboard.
        _app.Changed += what => { if (Dispatcher.CheckAccess()) OnAppChanged(what); else Dispatcher.BeginInvoke(() => OnAppChanged(what)); };

        // The native styling needs the HWND, which exists only from SourceInitialized on.
        SourceInitialized += (_, _) => Native.StyleWindow(this, Theme.LineHiColor);
        Loaded += OnLoaded;
        // Activation, deactivation and minimize/restore all re-evaluate whether animations should
        // run.
        Activated += (_, _) => SyncAnimationActivity();
        Deactivated += (_, _) => SyncAnimationActivity();
        StateChanged += (_, _) => SyncAnimationActivity();
        PreviewKeyDown += OnPreviewKeyDown;
        Closing += OnClosing;
        L.Changed += RefreshLanguage;
        // L.Changed is unsubscribed on close so the closed window does not keep handling language
        // changes.
        Closed += (_, _) => { L.Changed -= RefreshLanguage; };
    }

    private static ImageSource LoadIcon()
    {
        // Any failure to read or decode the icon leaves Icon null, so startup never fails because
        // of it.
        try
        {
            var path = Path.Combine(AppPaths.InstallDir, "zalratec.ico");
            return File.Exists(path) ? BitmapFrame.Create(new Uri(path)) : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// Fenêtre ouverte à 1120×700 logique, jamais agrandie au-delà : elle n'est
    /// réduite que si le bureau est plus petit.
    /// </summary>
    private static double FitScale()
    {
        // Keeps 8 units of margin against the work area on each axis before taking the smaller
        // ratio.
        var a = SystemParameters.WorkArea;
        return Math.Min(1.0, Math.Min((a.Height - 8) / DesignH, (a.Width - 8) / DesignW));
    }

    // ---------------------------------------------------------------- construction

    private void BuildFrame(double fit)
    {
        // The frame keeps the design size. Since the window is DesignW×DesignH times one factor,
        // the Fill stretch keeps the aspect ratio.
        _frame.Width = DesignW;
        _frame.Height = DesignH;
        _frame.Background = Theme.Bg;
        // Both start hidden. OnLoaded reveals the login, and a "session" change reveals the shell.
        _shell.Visibility = Visibility.Collapsed;
        _login.Visibility = Visibility.Collapsed;

        // Child order is z-order. The shell is at the bottom, login above it, then window buttons,
        // and modal and toasts cover everything.
        _frame.Children.Add(_shell);
        _frame.Children.Add(_login);
        _frame.Children.Add(WindowButtons());
        _frame.Children.Add(_modal);
        _frame.Children.Add(_toasts);

        // Le Viewbox met le cadre de conception à l'échelle de la fenêtre.
        var viewbox = new Viewbox { Child = _frame, Stretch = Stretch.Fill, StretchDirection = StretchDirection.Both };
        Content = viewbox;
    }

    private void BuildShell()
    {
        // Fixed sidebar column, with the rest given to the main area.
        _shell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(SidebarW) });
        _shell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        BuildSidebar();
        Ui.At(_sidebar, 0, 0);
        _shell.Children.Add(_sidebar);

        var main = new Grid();
        // Top bar row at the caption height, with the page host filling the rest.
        main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(TopBarH) });
        main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Ui.At(main, 0, 1);

        var top = BuildTopBar();
        Ui.At(top, 0, 0);
        main.Children.Add(top);

        Ui.At(_viewHost, 1, 0);
        main.Children.Add(_viewHost);
        _shell.Children.Add(main);
    }

    private void BuildSidebar()
    {
        _sidebar.Background = Theme.SidebarGradient;
        // A 1-unit line drawn along the sidebar's right edge.
        _sidebar.Children.Add(new Border
        {
            Width = 1, Background = Theme.Line, HorizontalAlignment = HorizontalAlignment.Right,
        });

        // Logo dans la hauteur de la barre titre.
        var crown = Icons.Make(Icons.Crown, Theme.EmberHi, 24, 1.5, false);
        crown.Effect = new DropShadowEffect
        {
            Color = Theme.EmberColor, BlurRadius = 14, ShadowDepth = 0, Opacity = 0.65,
        };
        var words = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                Ui.Display("CROWN OF", 15, Theme.Ink, FontWeights.Bold),
                Ui.M(Ui.Display("THE KING", 15, Theme.Ink, FontWeights.Bold), 0, -3, 0, 0),
            },
        };
        var brand = Ui.HStack(
            Ui.M(crown, 0, 0, 12, 0), words);
        // Height equal to TopBarH centres the brand in the caption band next to the title.
        brand.Margin = new Thickness(26, 0, 0, 0);
        brand.VerticalAlignment = VerticalAlignment.Top;
        brand.Height = TopBarH;
        // Centres the crown against the two-line wordmark.
        brand.Children[0].SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        _sidebar.Children.Add(brand);

        // Navigation
        var nav = new StackPanel { Margin = new Thickness(12, 76, 12, 0), VerticalAlignment = VerticalAlignment.Top };
        AddNav(nav, Page.Home, "Accueil", Icons.Home);
        AddNav(nav, Page.Library, "Bibliothèque", Icons.Library);
        AddNav(nav, Page.Matches, "Matchs", Icons.Matches);
        AddNav(nav, Page.Leaderboard, "Classement", Icons.Leaderboard);
        _sidebar.Children.Add(nav);

        // Bas de la sidebar : compte joueur + paramètres + version
        var bottom = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(12, 0, 12, 16) };
        bottom.Children.Add(AccountChip());
        // Settings goes through AddNav too, so it gets selection styling and indicator placement
        // like the top items.
        AddNav(bottom, Page.Settings, "Paramètres", Icons.Settings, margin: 8);
        // Version label, with a preview suffix when the app runs in preview mode.
        bottom.Children.Add(Ui.M(Ui.Mono("v" + Config.Version + (_app.Preview ? " · APERÇU" : ""), 10.5, Theme.InkMute), 14, 10, 0, 0));
        _sidebar.Children.Add(bottom);

        // Indicateur ember lumineux
        _indicator.Width = 3;
        _indicator.Height = 20;
        _indicator.CornerRadius = new CornerRadius(0, 3, 3, 0);
        _indicator.Background = Theme.EmberGradient;
        _indicator.HorizontalAlignment = HorizontalAlignment.Left;
        _indicator.VerticalAlignment = VerticalAlignment.Top;
        _indicator.RenderTransform = _indicatorMove;
        _indicator.Effect = new DropShadowEffect
        {
            Color = Theme.EmberColor, BlurRadius = 12, ShadowDepth = 0, Opacity = 0.8,
        };
        _sidebar.Children.Add(_indicator);

        // A sidebar resize moves items, so the indicator is snapped again without animation.
        _sidebar.SizeChanged += (_, _) => PlaceIndicator(false);
    }

    /// <summary>
    /// Registers the item under its page, and a second item for the same page replaces the first in
    /// _nav. Clicking navigates through Go.
    /// </summary>
    private NavItem AddNav(Panel host, Page page, string text, string icon, double margin = 4)
    {
        var item = new NavItem(page, text, icon) { Margin = new Thickness(0, 0, 0, margin) };
        item.Click += (_, _) => Go(page);
        _nav[page] = item;
        host.Children.Add(item);
        return item;
    }

    /// <summary>
    /// Account card with an initial avatar, a name and a role line. Clicking it opens Settings.
    /// </summary>
    private FrameworkElement AccountChip()
    {
        var av = new Border { Width = 34, Height = 34, CornerRadius = new CornerRadius(17), Background = Theme.EmberGradient, Child = _accountAvatarText };
        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(11, 0, 0, 0) };
        stack.Children.Add(_accountName);
        stack.Children.Add(_accountSub);
        var g = Ui.Columns(GridLength.Auto, new GridLength(1, GridUnitType.Star));
        Ui.At(av, 0, 0);
        Ui.At(stack, 0, 1);
        g.Children.Add(av);
        g.Children.Add(stack);
        // Each chip gets its own brush, so the hover animation only changes this chip's
        // background.
        var hover = new SolidColorBrush(Color.FromArgb(10, 255, 255, 255));
        var box = new Border
        {
            Background = hover, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12), Padding = new Thickness(10, 9, 10, 9), Child = g,
            Cursor = Cursors.Hand,
            Margin = new Thickness(0, 0, 0, 0),
        };
        // Hover raises the white overlay alpha from 10 to 22 in 120 ms, and leaving returns it in
        // 160 ms.
        box.MouseEnter += (_, _) => Anim.ColorTo(hover, Color.FromArgb(22, 255, 255, 255), 120);
        box.MouseLeave += (_, _) => Anim.ColorTo(hover, Color.FromArgb(10, 255, 255, 255), 160);
        box.MouseLeftButtonUp += (_, _) => Go(Page.Settings);
        return box;
    }

    private FrameworkElement BuildTopBar()
    {
        // Two runs in one TextBlock, filled by UpdateTitle.
        _title.Inlines.Add(_titleLight);
        _title.Inlines.Add(_titleStrong);
        _title.FontSize = 17;
        _title.FontFamily = Theme.Body;
        _title.VerticalAlignment = VerticalAlignment.Center;
        _titleLight.Foreground = Theme.InkDim;
        _titleStrong.Foreground = Theme.Ink;
        _titleStrong.FontWeight = FontWeights.SemiBold;

        // pill serveur
        var pill = new Border
        {
            Background = Theme.White04, BorderBrush = Theme.Line, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(16), Padding = new Thickness(13, 6, 14, 7),
            VerticalAlignment = VerticalAlignment.Center,
            Child = Ui.HStack(Ui.M(_serverDot, 0, 0, 9, 0), _serverText, Ui.M(_serverPing, 10, 1, 0, 0)),
        };
        // The pulse is registered in _loops, so it follows that group's activity.
        Anim.Pulse(_serverDot, 0.4, 1.0, 1700, _loops);

        var grid = Ui.Columns(new GridLength(1, GridUnitType.Star), GridLength.Auto);
        _title.Margin = new Thickness(30, 0, 0, 0);
        Ui.At(_title, 0, 0);
        // The 220-unit right margin keeps the pill clear of the window buttons, which are overlaid
        // top-right on the frame.
        pill.Margin = new Thickness(0, 0, 220, 0);
        Ui.At(pill, 0, 1);
        grid.Children.Add(_title);
        grid.Children.Add(pill);
        return grid;
    }

    private FrameworkElement WindowButtons()
    {
        // Icon-only buttons. Their accessible names are set just below.
        var min = new FxButton("", ButtonKind.Ghost, Icons.Minimize, 34d, 12) { Width = 40 };
        min.Click += (_, _) => WindowState = WindowState.Minimized;
        var close = new FxButton("", ButtonKind.Ghost, Icons.Close, 34d, 12) { Width = 40 };
        // Close goes through OnClosing, which may cancel it.
        close.Click += (_, _) => Close();
        AutomationProperties.SetName(min, L.T("Réduire"));
        AutomationProperties.SetName(close, L.T("Fermer"));
        // Without this, clicks on the buttons would hit the caption area and start a window drag.
        WindowChrome.SetIsHitTestVisibleInChrome(min, true);
        WindowChrome.SetIsHitTestVisibleInChrome(close, true);

        var s = Ui.HStack(Ui.M(new LanguagePicker(), 0, 0, 14, 0), min, Ui.M(close, 2, 0, 0, 0));
        s.HorizontalAlignment = HorizontalAlignment.Right;
        s.VerticalAlignment = VerticalAlignment.Top;
        s.Margin = new Thickness(0, 12, 14, 0);
        return s;
    }

    // ---------------------------------------------------------------- navigation

    public void Go(Page page)
    {
        // Navigation is ignored without a session, which also covers the keyboard shortcuts.
        if (_app.Session == null) return;
        var view = GetView(page);
        // Selecting the current page is a no-op, so the title does not replay its animation.
        if (ReferenceEquals(_current, view)) return;

        // The old view is deactivated before it is hidden. The new view is shown before Activated
        // runs.
        if (_current != null)
        {
            _current.Deactivated();
            _current.Visibility = Visibility.Collapsed;
        }
        _current = view;
        _page = page;
        view.Visibility = Visibility.Visible;
        view.Activated();

        // Exactly the item for the target page becomes selected.
        foreach (var (p, item) in _nav) item.IsSelected = p == page;
        // Starts a slide now, then, after a layout pass at background priority, places the
        // indicator again from freshly measured positions. This covers items not yet measured when
        // Go runs.
        PlaceIndicator(true);
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { _sidebar.UpdateLayout(); PlaceIndicator(false); }));

        // The title is animated on each real page change.
        UpdateTitle(true);
    }

    private View GetView(Page page)
    {
        // Returns the cached view when one exists. Otherwise it builds one, and Home is the
        // fallback for any page not listed.
        if (_views.TryGetValue(page, out var v)) return v;
        View view = page switch
        {
            Page.Library => new LibraryView(_app, this),
            Page.Matches => new MatchesView(_app, this),
            Page.Leaderboard => new LeaderboardView(_app, this),
            Page.Settings => new SettingsView(_app, this),
            _ => new HomeView(_app, this),
        };
        // New views are added hidden, and Go makes them visible.
        view.Visibility = Visibility.Collapsed;
        _views[page] = view;
        _viewHost.Children.Add(view);
        return view;
    }

    // L'indicateur glisse vers le centre de l'item sélectionné, une fois celui-ci
    // chargé et mesuré.
    private void PlaceIndicator(bool animate)
    {
        // Does nothing when the current page has no nav item or the item is not loaded yet.
        if (!_nav.TryGetValue(_page, out var item) || !item.IsLoaded) return;
        // A zero height means layout has not run. The indicator is hidden rather than placed at a
        // wrong spot.
        if (_sidebar.ActualHeight <= 0 || item.ActualHeight <= 0)
        {
            _indicator.Visibility = Visibility.Collapsed;
            return;
        }
        _indicator.Visibility = Visibility.Visible;
        // Example: an item whose top is at 120 in sidebar coordinates and whose height is 40 gives
        // 120 + (40 − 20) / 2 = 130.
        var center = item.TranslatePoint(new Point(0, 0), _sidebar).Y + (item.ActualHeight - _indicator.Height) / 2;
        if (animate)
        {
            // Slides over 520 ms with the expo easing.
            Anim.To(_indicatorMove, TranslateTransform.YProperty, center, 520, 0, Anim.Expo);
            return;
        }
        // The running animation is removed first, because an animated value would otherwise hide
        // the local Y set next.
        _indicatorMove.BeginAnimation(TranslateTransform.YProperty, null);
        _indicatorMove.Y = center;
    }

    private void UpdateTitle(bool animate)
    {
        // Nothing to show before the first view is chosen.
        if (_current == null) return;
        _titleLight.Text = L.T(_current.Title);
        _titleStrong.Text = _current.TitleStrong ?? "";
        // Without a strong part, the light run takes the strong look so the title never looks
        // faded.
        _titleLight.Foreground = _current.TitleStrong == null ? Theme.Ink : Theme.InkDim;
        _titleLight.FontWeight = _current.TitleStrong == null ? FontWeights.SemiBold : FontWeights.Normal;
        if (animate) Anim.Rise(_title, 0, 8, 360);
    }

    // ---------------------------------------------------------------- session

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Fades the window in over 380 ms while the frame grows from 98.5% to full size around its
        // centre.
        Opacity = 0;
        var t = new ScaleTransform(0.985, 0.985, DesignW / 2, DesignH / 2);
        _frame.RenderTransform = t;
        Anim.Fade(this, 1, 380);
        Anim.To(t, ScaleTransform.ScaleXProperty, 1, 520, 0, Anim.Expo);
        Anim.To(t, ScaleTransform.ScaleYProperty, 1, 520, 0, Anim.Expo);
        _login.Visibility = Visibility.Visible;
        // Login is shown immediately. Startup runs in the background, and its result arrives later
        // as app changes.
        _login.Show();
        // Fire-and-forget: StartAsync catches its own exceptions.
        _ = StartAsync();
    }

    private async Task StartAsync()
    {
        // Any startup failure is logged and shown as an error dialog without a retry action.
        try { await _app.StartAsync(); }
        catch (Exception ex)
        {
            Log.Error("démarrage du launcher", ex);
            ShowError(Errors.From(ex), null);
        }
    }

    /// <summary>
    /// Change keys are plain strings, and unknown keys are ignored.
    /// </summary>
    private void OnAppChanged(string what)
    {
        if (what == "session")
        {
            if (_app.Session != null) ShowShell(); else ShowLogin();
            UpdateAccount();
        }
        else if (what == "server") UpdateServerPill();
        else if (what == "profile")
        {
            // Only the Home title is refreshed on a profile change.
            if (_current is HomeView) UpdateTitle(false);
        }
    }

    private void ShowShell()
    {
        // Repeated session notifications do not rebuild the shell.
        if (_shellVisible) return;
        _shellVisible = true;
        _loops.Active = true;
        _shell.Visibility = Visibility.Visible;
        UpdateAccount();
        UpdateServerPill();

        _shell.Opacity = 0;
        Anim.Fade(_shell, 1, 320);
        // The login view is captured so the fade callback works on this instance. It bails out if
        // ShowLogin ran during the 280 ms fade, and only clears _login if no newer view replaced
        // it.
        var lv = _login;
        if (lv != null)
        {
            Anim.Fade(lv, 0, 280, 0, () =>
            {
                if (!_shellVisible) return;
                lv.ReleaseResources();
                _frame.Children.Remove(lv);
                if (ReferenceEquals(_login, lv)) _login = null;
            });
        }

        // Clearing _current makes Go run even when the start page equals the page shown before the
        // last logout. ShowLogin has already deactivated that view.
        _current = null;
        // The start key picks the first page. Several preview keys open the library, and any other
        // value, null included, opens Home.
        var page = _startScreen switch
        {
            "library" or "install" or "update" or "installing" or "uninstall" => Page.Library,
            "matches" => Page.Matches,
            "leaderboard" => Page.Leaderboard,
            "settings" => Page.Settings,
            _ => Page.Home,
        };
        Go(page);
        // Snaps the indicator right away, as the shell has just become visible.
        PlaceIndicator(false);
        // Runs on each shell appearance. It returns at once outside preview mode.
        RunPreviewScript();
    }

    private void ShowLogin()
    {
        // Already on the login screen: nothing to do.
        if (!_shellVisible && _login?.Visibility == Visibility.Visible) return;
        _shellVisible = false;
        _current?.Deactivated();
        _current = null;
        // Views stay cached but hidden, so a later login reuses them.
        foreach (var v in _views.Values) v.Visibility = Visibility.Collapsed;
        // The recreated login is inserted at index 1, above the shell and below buttons, modal and
        // toasts.
        if (_login == null)
        {
            _login = new LoginView(_app);
            _frame.Children.Insert(1, _login);
        }
        _login.Visibility = Visibility.Visible;
        _login.Opacity = 0;
        _login.Show();
        Anim.Fade(_login, 1, 320);
        // The shell fades out over 240 ms and is collapsed only when the fade ends.
        Anim.Fade(_shell, 0, 240, 0, () => _shell.Visibility = Visibility.Collapsed);
    }

    private void UpdateAccount()
    {
        var a = _app.Session?.Account;
        var name = a?.Username ?? "";
        // The avatar shows the first letter, upper-cased ("alice" shows "A"), or "?" when there is
        // no name.
        _accountAvatarText.Child = Ui.Align(Ui.Display(name.Length > 0 ? name[..1].ToUpperInvariant() : "?", 15, Brushes.White),
            HorizontalAlignment.Center, VerticalAlignment.Center);
        _accountName.Text = name;
        // Admin takes precedence over staff. Any other account, or none at all, gets the default
        // role label.
        _accountSub.Text = a != null && a.IsAdmin ? "Administrateur" : a != null && a.IsStaff ? "Modérateur" : "Survivant";
    }

    private void UpdateServerPill()
    {
        var st = _app.GameStatus;
        // Maintenance takes precedence over the online state and hides the player count.
        if (st is { Maintenance: true })
        {
            _serverDot.Background = Theme.Gold;
            _serverText.Text = "Maintenance en cours";
            _serverText.Foreground = Theme.Gold;
            _serverPing.Text = "";
            return;
        }
        // ServerOnline is tri-state. PingMs having a value separates "game offline" from "cannot
        // connect" and "unknown" from "still checking".
        switch (_app.ServerOnline)
        {
            case true:
                _serverDot.Background = Theme.Ok;
                _serverText.Text = "Serveur de jeu en ligne";
                _serverText.Foreground = Theme.Ink;
                // The player count falls back to 0 when no status is known.
                _serverPing.Text = $"{_app.GameStatus?.Players ?? 0} joueurs";
                break;
            case false:
                _serverDot.Background = Theme.Err;
                _serverText.Text = _app.PingMs.HasValue ? "Serveur de jeu hors ligne" : "Connexion impossible";
                _serverText.Foreground = Theme.Err;
                _serverPing.Text = "";
                break;
            default:
                _serverDot.Background = Theme.InkMute;
                _serverText.Text = _app.PingMs.HasValue ? "État du jeu inconnu" : "Vérification des services…";
                _serverText.Foreground = Theme.InkDim;
                _serverPing.Text = "";
                break;
        }
    }

    // ---------------------------------------------------------------- global

    /// <summary>
    /// Réapplique le réglage d'animation au ticker et aux boucles continues.
    /// </summary>
    public void ApplyMotionSetting()
    {
        // The ticker and all loop groups re-read the motion setting.
        Ticker.Refresh();
        LoopGroup.RecomputeAll();
    }

    private void RefreshLanguage()
    {
        // Only the window language and the title are refreshed here.
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(L.Culture.IetfLanguageTag);
        UpdateTitle(false);
    }

    private void SyncAnimationActivity()
    {
        // Animations run only while the window is active and not minimized, and each change is
        // logged.
        var paused = !IsActive || WindowState == WindowState.Minimized;
        Ticker.Paused = paused;
        Anim.Suspended = paused;
        Log.Info($"animations : paused={paused} window={WindowState} active={IsActive}");
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // While a modal is open, every key goes to it, and page shortcuts are disabled.
        if (_modal.IsOpen)
        {
            _modal.EnsureFocus();
            _modal.HandleKey(e);
            return;
        }
        // Navigation clavier (sans modal) : CTRL+1…5.
        if (_app.Session == null || !Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) return;
        // Ctrl+1 to Ctrl+5 map to the five pages. Other keys stay unhandled and reach the focused
        // control.
        var page = e.Key switch
        {
            Key.D1 => Page.Home,
            Key.D2 => Page.Library,
            Key.D3 => Page.Matches,
            Key.D4 => Page.Leaderboard,
            Key.D5 => Page.Settings,
            _ => (Page?)null,
        };
        if (page is { } p) { e.Handled = true; Go(p); }
    }

    private async void OnClosing(object sender, CancelEventArgs e)
    {
        // With nothing running, or after confirmation, the close proceeds and the app is disposed.
        if (_closeConfirmed || !_app.IsBusy)
        {
            _closeConfirmed = true;
            _app.Dispose();
            return;
        }
        // Cancel must be set before the await, because the Closing event reads it as soon as the
        // handler returns.
        e.Cancel = true;
        // During an active uninstall, the close is refused outright with a warning toast.
        if (_app.Op == Operation.Uninstalling && _app.Transfer?.Phase == TransferPhase.Uninstalling)
        {
            Toast(ToastKind.Warning, "Désinstallation en cours", "Attendez la fin de la désinstallation avant de fermer le launcher.");
            return;
        }
        // The dialog wording depends on whether the game is launching or running, on an uninstall
        // not yet started, or on a download.
        bool gameRunning = _app.Op is Operation.Launching or Operation.Playing;
        if (!await Confirm(gameRunning ? "Fermer le launcher ?" : "Interrompre l'opération ?",
            gameRunning ? "Le jeu continuera, mais sans le launcher votre session ne sera pas renouvelée au retour au lobby : vous devrez le relancer pour rejouer."
                : _app.Op == Operation.Uninstalling ? "La désinstallation n'a pas commencé. Aucun fichier n'a été supprimé."
                : "Le téléchargement s'arrête. Il reprendra exactement où il en était à la prochaine ouverture.",
            "Fermer quand même", "Rester",
            icon: Icons.Warning)) return;
        // The flag is set before Close, so the re-entered OnClosing takes the fast path and
        // disposes the app.
        _closeConfirmed = true;
        _app.CancelOperation();
        Close();
    }

    // ---------------------------------------------------------------- service public

    public void Toast(ToastKind kind, string title, string message = null, string code = null, Action action = null, string actionLabel = null)
        => _toasts.Show(kind, title, message, code, action, actionLabel);

    public void ShowError(LauncherError error, Action retry)
    {
        // The error dialog offers retry, diagnostic export, and a support report prefilled with
        // the error code.
        Dialogs.Error(_modal, error, retry, () => _app.ExportDiagnostic(), () => OpenSupportReport(error.Code));
    }

    public Task<bool> Confirm(string title, string message, string confirm,
        string cancel = "Annuler", string detail = null, string icon = Icons.Download)
        => Dialogs.Confirm(_modal, title, message, confirm, cancel, detail, icon);

    public Task<string> PickFolder(string description)
    {
        // The folder dialog is modal and synchronous, and it is wrapped in a completed task.
        var d = new Microsoft.Win32.OpenFolderDialog { Title = L.T(description), Multiselect = false };
        // Returns null when the dialog is cancelled or the folder name is blank.
        return Task.FromResult(d.ShowDialog(this) == true && !string.IsNullOrWhiteSpace(d.FolderName) ? d.FolderName : null);
    }

    public void SetWindowMinimized(bool minimized)
    {
        // Restoring also activates the window to bring it to the front.
        WindowState = minimized ? WindowState.Minimized : WindowState.Normal;
        if (!minimized) Activate();
    }

    public void OpenNote(PatchNote note) => Dialogs.Note(_modal, note);
    public void OpenSupportReport(string errorCode = null)
        => SupportDialogs.Submit(_modal, _app, errorCode);
    public void OpenReceivedReports()
        => SupportDialogs.ReadReceived(_modal, _app);

    private async void RunPreviewScript()
    {
        // Only in preview mode with a start screen. It waits 1100 ms after the shell appears, then
        // stages the requested state. Unknown keys do nothing.
        if (!_app.Preview || _startScreen == null) return;
        await Task.Delay(1100);
        switch (_startScreen)
        {
            case "install": _app.PreviewSetClient(ClientState.NotInstalled); break;
            case "update": _app.PreviewSetClient(ClientState.UpdateAvailable); break;
            case "installing": _app.PreviewSetClient(ClientState.NotInstalled); _ = _app.InstallOrUpdateAsync(); break;
            case "playing": _ = _app.PlayAsync(); break;
            case "error": ShowError(Errors.ClientCrashedAtStart(8, "0xC0000005"), () => { }); break;
            case "report": OpenSupportReport("E-GAME-004"); break;
            case "uninstall": _ = _app.UninstallClientAsync(); break;
            case "note":
                // Opens the first note only when the list is loaded and not empty.
                if (_app.Notes.Value is { Count: > 0 } notes) OpenNote(notes[0]);
                break;
            case "toast":
                Toast(ToastKind.Success, "Client mis à jour", "0.23.4.161178 → 0.23.4.161181 : 14 fichier(s), 312,4 Mo.");
                Toast(ToastKind.Warning, "Versions indisponibles", "Le launcher n'a pas pu lire la liste des versions publiées.",
                    "E-UPD-001", () => { }, "Réessayer");
                break;
        }
    }

    /// <summary>
    /// Explicit interface implementation that exposes the window's own dispatcher to IShell.
    /// </summary>
    Dispatcher IShell.Dispatcher => Dispatcher;
}
