using System.Windows.Media;

namespace ZALRATEC.Next.UI;

// Un seul CompositionTarget.Rendering partagé.
internal static class Ticker
{
    private static readonly List<IFrameUpdatable> Items = new();
    private static bool _hooked;
    private static bool _paused;
    /// <summary>
    /// TimeSpan.MinValue is a sentinel for "no reference frame yet".
    /// </summary>
    private static TimeSpan _last = TimeSpan.MinValue;

    // Plafond ~31 FPS : les animations d'accent n'ont aucun besoin de 60/120 Hz.
    private const double MinStep = 1d / 31d;

    public static bool Paused
    {
        get => _paused;
        set { _paused = value; Sync(); }
    }

    public static void Add(IFrameUpdatable item)
    {
        if (!Items.Contains(item)) Items.Add(item);
        Sync();
    }

    public static void Remove(IFrameUpdatable item)
    {
        Items.Remove(item);
        Sync();
    }

    private static void Sync()
    {
        // The Rendering handler is attached only while there is work to do, which avoids the
        // per-frame cost when everything is idle, paused or animations are disabled.
        bool want = !_paused && Items.Count > 0 && Anim.Enabled;
        if (want && !_hooked)
        {
            // The reference time is reset on rehook so that time spent unhooked is not counted as
            // one huge delta.
            _last = TimeSpan.MinValue;
            CompositionTarget.Rendering += OnRendering;
            _hooked = true;
        }
        else if (!want && _hooked)
        {
            CompositionTarget.Rendering -= OnRendering;
            _hooked = false;
        }
    }

    private static void OnRendering(object? sender, EventArgs e)
    {
        var now = ((RenderingEventArgs)e).RenderingTime;
        // The first frame only records the time, so the first update arrives at least one step
        // later.
        if (_last == TimeSpan.MinValue) { _last = now; return; }
        double dt = (now - _last).TotalSeconds;
        // The skipped frames are absorbed into the next delta because _last is only advanced once
        // a step is taken.
        if (dt < MinStep) return;   // throttle : on attend l'intervalle cible
        _last = now;
        // After a stall, delta is capped at 100 ms, so animations resume smoothly instead of
        // jumping; for example, a 2 s freeze yields dt = 0.1.
        dt = Math.Min(dt, 0.1);     // cap 100 ms (alignement sur reprise après gel)
        // Indexing re-reads Count each pass, so Add/Remove from inside Update does not throw, but
        // it may skip or repeat an item during that frame.
        for (int i = 0; i < Items.Count; i++)
        {
            var item = Items[i];
            if (item.IsActive) item.Update(dt);
        }
    }

    // Recalcule l'état (appelé quand la visibilité d'un item change).
    public static void Refresh() => Sync();
}
