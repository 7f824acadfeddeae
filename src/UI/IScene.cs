using System.Windows;
using Point = System.Windows.Point;

namespace ZALRATEC.Next.UI;

// Common contract for every background scene.
internal interface IScene
{
    /// <summary>
    /// This is the visual root hosted behind the pages.
    /// </summary>
    FrameworkElement Element { get; }
    LoopGroup Group { get; }
    void Pointer(double nx, double ny);
}
