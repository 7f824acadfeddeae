/*
 * Builds a fixed forest scene once in the constructor: four depth bands of pines, each band merged
 * into a single one-colour mesh, plus a dark floor quad lit by one ambient and three directional
 * lights. Loaded, SizeChanged, IsVisibleChanged and Look all restart the same 320 ms timer, and
 * its tick calls Freeze to bake the viewport into an image. Look moves the camera and swaps the
 * live viewport back in. The _live flag is the shared state that decides which of the two is shown
 * and whether a bake is still pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Low-poly pine forest rendered in real WPF 3D and baked into a bitmap once
/// the camera has been still for a moment. The window is frameless on
/// a transparent layer, so a live 3D viewport leaves a resize trail through it
/// - every relayout re-renders the 3D surface as one-pixel slivers and none of
/// them fully overwrite the last. A viewport is also presenter-driven, so it
/// keeps rendering while the window sits idle. Holding a snapshot in place of
/// the viewport only once it has gone quiet removes both at once: the CPU cost
/// returns to zero and the panel can never be dirtier than one clean bitmap.
/// </summary>
internal sealed class Forest3D : Grid
{
    private readonly Viewport3D _viewport = new();
    private readonly Image _snapshot = new() { Stretch = Stretch.None, IsHitTestVisible = false, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
    private readonly PerspectiveCamera _camera;
    private readonly DispatcherTimer _settle = new() { Interval = TimeSpan.FromMilliseconds(320) };
    private double _lastX;
    private double _lastY;
    private bool _live = true;

    public Forest3D(double width, double height)
    {
        Width = width;
        // The panel takes the lower 52% of the height it is given and sits at the bottom of its
        // parent.
        Height = height * 0.52;
        VerticalAlignment = VerticalAlignment.Bottom;
        IsHitTestVisible = false;
        ClipToBounds = true;

        _camera = new PerspectiveCamera(new Point3D(0, 3.1, 16), new Vector3D(0, 0.02, -1), new Vector3D(0, 1, 0), 36);
        _viewport.Camera = _camera;
        _viewport.IsHitTestVisible = false;

        var group = new Model3DGroup();
        group.Children.Add(new AmbientLight(Color.FromRgb(62, 40, 50)));
        group.Children.Add(new DirectionalLight(Color.FromRgb(255, 176, 108), new Vector3D(0.55, -0.35, -0.75)));
        group.Children.Add(new DirectionalLight(Color.FromRgb(150, 64, 30), new Vector3D(-0.25, -0.1, 0.95)));
        group.Children.Add(new DirectionalLight(Color.FromRgb(36, 30, 56), new Vector3D(-0.6, -0.5, -0.3)));

        (double near, double far, int count, Color shade)[] layers =
        {
            (1, 10, 70, Color.FromRgb(33, 40, 31)),
            (10, 22, 95, Color.FromRgb(55, 43, 38)),
            (22, 45, 150, Color.FromRgb(88, 49, 44)),
            (45, 95, 220, Color.FromRgb(118, 60, 50))
        };
        // The fixed seed gives the same forest on every run. Pine draws from the same generator,
        // so adding or removing any draw shifts every later tree.
        var rnd = new Random(77);
        foreach (var layer in layers)
        {
            var mesh = new MeshGeometry3D();
            for (var i = 0; i < layer.count; i++)
            {
                // Depth is negative, inside the band: the band (1, 10) gives z between -1 and -10.
                var depth = -(layer.near + rnd.NextDouble() * (layer.far - layer.near));
                // The horizontal spread widens with distance. At depth -10 the half-width is 9 +
                // 7.5 = 16.5.
                var x = (rnd.NextDouble() * 2 - 1) * (9 + -depth * 0.75);
                // This clears a lane in front of the camera: trees within 2.4 of centre and nearer
                // than 16 are dropped 85% of the time. The third random draw only happens when the
                // first two tests pass.
                if (Math.Abs(x) < 2.4 && depth > -16 && rnd.NextDouble() < 0.85)
                    continue;
                // The base height is 1.7 to 4.2. Wide trees in the two nearer bands get +0.9, and
                // only the farthest band (far 95) gets +1.4. The band ending at 45 is not above
                // 45, so it gets no boost.
                var treeHeight = 1.7 + rnd.NextDouble() * 2.5 + (Math.Abs(x) > 7 && layer.far <= 22 ? 0.9 : 0) + (layer.far > 45 ? 1.4 : 0);
                // The canopy radius is 24% to 29% of tree height.
                var radius = treeHeight * (0.24 + rnd.NextDouble() * 0.05);
                Pine(mesh, x, depth, treeHeight, radius, rnd);
            }
            // Model freezes the mesh, so a band's trees must all be added before this call.
            group.Children.Add(Model(mesh, layer.shade));
        }

        var floor = new MeshGeometry3D();
        // The floor lies at y = 0, spanning x -70..70 and z 8..-45.
        Quad(floor, new Point3D(-70, 0, 8), new Point3D(70, 0, 8), new Point3D(70, 0, -45), new Point3D(-70, 0, -45));
        group.Children.Add(Model(floor, Color.FromRgb(14, 10, 12)));

        _viewport.Children.Add(new ModelVisual3D { Content = group });
        Children.Add(_viewport);
        Children.Add(_snapshot);
        _snapshot.Visibility = Visibility.Collapsed;

        // Stopping inside Tick makes the timer fire once per restart.
        _settle.Tick += (_, _) => { _settle.Stop(); Freeze(); };
        Loaded += (_, _) => RequestFreeze();
        SizeChanged += (_, _) => RequestFreeze();
        IsVisibleChanged += (_, _) => RequestFreeze();
    }

    /// <summary>
    /// Restarts the settle clock while the 3D is live; it only bakes once
    /// nothing has asked again for a moment.
    /// </summary>
    private void RequestFreeze()
    {
        // Once baked or hidden, nothing is rescheduled. Only Look brings the viewport back.
        if (!_live || !IsVisible)
            return;
        // Stop followed by Start restarts the full interval, so repeated requests push the bake
        // later.
        _settle.Stop();
        _settle.Start();
    }

    private void Freeze()
    {
        // Below 4 pixels nothing is baked and the viewport stays live.
        if (!_live || ActualWidth < 4 || ActualHeight < 4)
            return;
        // Forces the viewport's layout to be current before it is rendered.
        _viewport.UpdateLayout();
        var dpi = VisualTreeHelper.GetDpi(this);
        // The pixel size and dpi both scale with the display. At a scale of 1.5, a 400x200 panel
        // gives a 600x300 bitmap at 144 dpi, which still shows at 400x200 units.
        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth * dpi.DpiScaleX), (int)Math.Ceiling(ActualHeight * dpi.DpiScaleY), 96 * dpi.DpiScaleX, 96 * dpi.DpiScaleY, PixelFormats.Pbgra32);
        bitmap.Render(_viewport);
        bitmap.Freeze();
        _snapshot.Source = bitmap;
        // With Stretch.None, the explicit size keeps the image at panel size.
        _snapshot.Width = ActualWidth;
        _snapshot.Height = ActualHeight;
        _snapshot.Visibility = Visibility.Visible;
        _viewport.Visibility = Visibility.Collapsed;
        _live = false;
    }

    /// <summary>Looks toward a point, each axis -1..1, with a faint trailing parallax.</summary>
    public void Look(double px, double py)
    {
        // Moves under 0.0005 on both axes are ignored, so repeated identical calls do not wake a
        // baked panel.
        if (Math.Abs(px - _lastX) < 0.0005 && Math.Abs(py - _lastY) < 0.0005)
            return;
        _lastX = px;
        _lastY = py;
        if (!_live)
        {
            _viewport.Visibility = Visibility.Visible;
            _snapshot.Visibility = Visibility.Collapsed;
            _live = true;
        }
        _settle.Stop();
        _settle.Start();
        // The camera shifts opposite the pointer and turns slightly toward it. At px = 1 the
        // position x is -1.5 and the look x is 0.07, which gives the parallax.
        _camera.Position = new Point3D(-px * 1.5, 3.1 - py * 0.3, 16);
        _camera.LookDirection = new Vector3D(px * 0.07, 0.02, -1);
    }

    private static GeometryModel3D Model(MeshGeometry3D mesh, Color color)
    {
        mesh.Freeze();
        var material = new DiffuseMaterial(new SolidColorBrush(color));
        material.Freeze();
        // Using the same material on the back shows the faces whatever their winding.
        var model = new GeometryModel3D(mesh, material) { BackMaterial = material };
        model.Freeze();
        return model;
    }

    private static void Tri(MeshGeometry3D m, Point3D a, Point3D b, Point3D c)
    {
        // Triangles share no vertices: each call appends three fresh positions and their indices.
        var i = m.Positions.Count;
        m.Positions.Add(a);
        m.Positions.Add(b);
        m.Positions.Add(c);
        m.TriangleIndices.Add(i);
        m.TriangleIndices.Add(i + 1);
        m.TriangleIndices.Add(i + 2);
    }

    /// <summary>
    /// Points must be given in order around the quad, which is split along the a-c diagonal.
    /// </summary>
    private static void Quad(MeshGeometry3D m, Point3D a, Point3D b, Point3D c, Point3D d)
    {
        Tri(m, a, b, c);
        Tri(m, a, c, d);
    }

    private static void Pine(MeshGeometry3D m, double x, double z, double h, double radius, Random rnd)
    {
        // The trunk is three tapered quads with a base half-width of 11% of the radius. They
        // narrow to 0.7 of that at 30% of the height.
        var w = radius * 0.11;
        var b0 = new Point3D(x - w, 0, z - w);
        var b1 = new Point3D(x + w, 0, z - w);
        var b2 = new Point3D(x + w, 0, z + w);
        var b3 = new Point3D(x - w, 0, z + w);
        var top = h * 0.3;
        Quad(m, b0, b1, new Point3D(x + w * 0.7, top, z - w * 0.7), new Point3D(x - w * 0.7, top, z - w * 0.7));
        Quad(m, b1, b2, new Point3D(x + w * 0.7, top, z + w * 0.7), new Point3D(x + w * 0.7, top, z - w * 0.7));
        Quad(m, b2, b3, new Point3D(x - w * 0.7, top, z + w * 0.7), new Point3D(x + w * 0.7, top, z + w * 0.7));

        // Each tree gets a random rotation, and each tier turns a further 0.7 rad, so the spokes
        // of the tiers do not line up.
        var rotation = rnd.NextDouble() * Math.PI;
        const int tiers = 7;
        const int sides = 9;
        for (var t = 0; t < tiers; t++)
        {
            // The rings climb from 0.14h to 0.74h, and each apex sits 0.3h above its ring. For h =
            // 3, the first ring is at 0.42 with its apex at 1.32, and the top ring is at 2.22 with
            // its apex at 3.12. The radius shrinks to about 31% at the top tier.
            var frac = t / (double)tiers;
            var y = h * (0.14 + 0.7 * frac);
            var apex = new Point3D(x + (rnd.NextDouble() - 0.5) * radius * 0.06, y + h * 0.3, z);
            var r = radius * (1 - frac * 0.8);
            var ring = new Point3D[sides];
            for (var s = 0; s < sides; s++)
            {
                // Each spoke is jittered by up to ±0.225 of a sector. Its length varies between
                // 0.8 and 1.2 of r, and it droops by up to 5% of h.
                var a = rotation + t * 0.7 + (s + (rnd.NextDouble() - 0.5) * 0.45) * Math.PI * 2 / sides;
                var rr = r * (0.8 + rnd.NextDouble() * 0.4);
                ring[s] = new Point3D(x + Math.Cos(a) * rr, y - rnd.NextDouble() * h * 0.05, z + Math.Sin(a) * rr);
            }
            // Each tier is a fan of nine triangles from the apex to consecutive ring points, and
            // the modulo closes the cone.
            for (var s = 0; s < sides; s++)
                Tri(m, apex, ring[(s + 1) % sides], ring[s]);
        }
    }
}
