/*
 * Holds the shared visual tokens: a palette parsed from hex strings, frozen solid and gradient
 * brushes built from it, a tier-to-color mapping and font families. Every brush factory freezes
 * its result, making it immutable and usable from any thread, so one instance can serve all
 * elements. Static fields initialize in declaration order, so the color fields must stay above the
 * brushes that read them. The display font comes from the user fonts folder when it holds a .ttf
 * file and falls back to system families otherwise.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

// Tokens visuels.
// Brushes "frozen shared singletons" : jamais de new SolidColorBrush à la demande.
internal static class Theme
{
    /// <summary>
    /// Parses any string ColorConverter accepts, such as #rrggbb or #aarrggbb. An invalid string
    /// throws, and because the fields below call this during type initialization, one bad literal
    /// would make the whole class fail to load.
    /// </summary>
    public static Color C(string hex) => (Color)ColorConverter.ConvertFromString(hex);

    private static SolidColorBrush Solid(Color color)
    {
        var b = new SolidColorBrush(color);
        // Freezing makes the brush read-only, so it can be shared across threads and elements with
        // no change tracking.
        b.Freeze();
        return b;
    }

    public static LinearGradientBrush Gradient(double x0, double y0, double x1, double y1,
        params (double offset, Color color)[] stops)
    {
        // Points are relative to the filled element's bounding box by default, so (0,0) to (1,1)
        // runs corner to corner.
        var g = new LinearGradientBrush { StartPoint = new Point(x0, y0), EndPoint = new Point(x1, y1) };
        // Each tuple becomes one stop; GradientStop takes the color first, then the offset, the
        // reverse of the tuple order.
        foreach (var s in stops) g.GradientStops.Add(new GradientStop(s.color, s.offset));
        g.Freeze();
        return g;
    }

    public static RadialGradientBrush Radial(Color center, Color edge, double cx = 0.5, double cy = 0.5, double radius = 0.5)
    {
        // Origin and center share one point, so the gradient spreads evenly around (cx, cy); a
        // radius of 0.5 in relative units reaches the box edges.
        var g = new RadialGradientBrush(center, edge)
        {
            GradientOrigin = new Point(cx, cy),
            Center = new Point(cx, cy),
            RadiusX = radius, RadiusY = radius
        };
        g.Freeze();
        return g;
    }

    /// <summary>
    /// Keeps the RGB and replaces the alpha, so (EmberColor, 128) gives #80ff6a2b. Each call
    /// allocates a new frozen brush.
    /// </summary>
    public static Brush WithAlpha(Color color, byte alpha) => Solid(Color.FromArgb(alpha, color.R, color.G, color.B));

    // Couleur de la barre rareté par tier.
    public static Color TierColor(int tier) => tier switch
    {
        1 => C("#d58a52"), 2 => C("#c4cbd6"), 3 => C("#ffc247"),
        4 => C("#3fd6c6"), 5 => C("#6db8ff"), 6 => C("#d27dff"),
        _ => C("#6c6c79")
    };

    // Police d'affichage (Oswald, assets/fonts). Repli sur Bahnschrift/Segoe UI si le
    // fichier est absent du dossier utilisateur (amorçage incomplet). file:/// + fragment #.
    private static FontFamily LoadDisplay()
    {
        try
        {
            var dir = AppPaths.FontsDir;
            // Only checks that some .ttf file exists, not that it holds Oswald; if that family is
            // absent, WPF tries the next name in the list.
            if (Directory.Exists(dir) && Directory.GetFiles(dir, "*.ttf").Length > 0)
            {
                var baseUri = new Uri("file:///" + dir.Replace('\\', '/').TrimEnd('/') + "/");
                return new FontFamily(baseUri, "./#Oswald, Bahnschrift, Segoe UI");
            }
        }
        catch (Exception ex) { Log.Warn("police d'affichage non chargée", ex); }
        // Reached when the folder is absent, holds no .ttf file, or an exception was logged above.
        return new FontFamily("Bahnschrift, Segoe UI");
    }

    // ---- palette de base ----------------------------------------------------
    public static readonly Color BgColor = C("#09090b");
    public static readonly Color PanelColor = C("#0d0d10");
    public static readonly Color CardColor = C("#131317");
    public static readonly Color CardHiColor = C("#1a1a20");
    public static readonly Color LineColor = C("#25252c");
    public static readonly Color LineHiColor = C("#3a3a44");
    public static readonly Color InkColor = C("#f5f5f7");
    public static readonly Color InkDimColor = C("#a3a3b0");
    public static readonly Color InkMuteColor = C("#6c6c79");
    public static readonly Color EmberColor = C("#ff6a2b");
    public static readonly Color EmberHiColor = C("#ff9a45");
    public static readonly Color EmberLoColor = C("#d4431a");
    public static readonly Color GoldColor = C("#ffc247");
    public static readonly Color OkColor = C("#4fd18b");
    public static readonly Color ErrColor = C("#ff5d63");
    public static readonly Color InfoColor = C("#5aa9ff");

    // ---- brushs partagés ----------------------------------------------------
    public static readonly Brush Bg = Solid(BgColor);
    public static readonly Brush Panel = Solid(PanelColor);
    public static readonly Brush Card = Solid(CardColor);
    public static readonly Brush CardHi = Solid(CardHiColor);
    public static readonly Brush Line = Solid(LineColor);
    public static readonly Brush LineHi = Solid(LineHiColor);
    public static readonly Brush Ink = Solid(InkColor);
    public static readonly Brush InkDim = Solid(InkDimColor);
    public static readonly Brush InkMute = Solid(InkMuteColor);
    public static readonly Brush Ember = Solid(EmberColor);
    public static readonly Brush EmberHi = Solid(EmberHiColor);
    public static readonly Brush Gold = Solid(GoldColor);
    public static readonly Brush Ok = Solid(OkColor);
    public static readonly Brush Err = Solid(ErrColor);
    public static readonly Brush Info = Solid(InfoColor);
    /// <summary>
    /// Reuses the predefined Brushes.Transparent, which is already frozen, instead of building one
    /// with Solid.
    /// </summary>
    public static readonly Brush Transparent = Brushes.Transparent;
    /// <summary>
    /// Alpha runs out of 255: 10 is about 4%, 20 about 8%, 31 about 12%, 102 is 40% and 178 about
    /// 70%, matching the field names.
    /// </summary>
    public static readonly Brush White04 = Solid(Color.FromArgb(10, 255, 255, 255));
    public static readonly Brush White08 = Solid(Color.FromArgb(20, 255, 255, 255));
    public static readonly Brush White12 = Solid(Color.FromArgb(31, 255, 255, 255));
    public static readonly Brush Black40 = Solid(Color.FromArgb(102, 0, 0, 0));
    public static readonly Brush Scrim = Solid(Color.FromArgb(178, 4, 4, 6));

    // Dégradé ambre signature (bouton primaire, accents).
    public static readonly Brush EmberGradient = Gradient(0, 0, 1, 1,
        (0, EmberHiColor), (0.55, EmberColor), (1, EmberLoColor));
    /// <summary>
    /// A left-to-right gradient along the horizontal midline with two stops, unlike the diagonal
    /// three-stop one above.
    /// </summary>
    public static readonly Brush EmberGradientH = Gradient(0, 0.5, 1, 0.5,
        (0, EmberHiColor), (1, EmberLoColor));
    /// <summary>
    /// Both this gradient and the sidebar one run top to bottom, darkening slightly.
    /// </summary>
    public static readonly Brush CardGradient = Gradient(0, 0, 0, 1,
        (0, C("#18181d")), (1, C("#111115")));
    public static readonly Brush SidebarGradient = Gradient(0, 0, 0, 1,
        (0, C("#0f0f13")), (1, C("#0a0a0d")));

    // Polices.
    public static readonly FontFamily Body = new("Segoe UI Variable Text, Segoe UI");
    public static readonly FontFamily Mono = new("Cascadia Mono, Consolas");
    /// <summary>
    /// Runs last among the field initializers; a failure inside LoadDisplay is logged and falls
    /// back instead of breaking type initialization.
    /// </summary>
    public static readonly FontFamily Display = LoadDisplay();
}
