using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZALRATEC.Next.UI;

/// <summary>
/// Panel card: a dark gradient surface with a hairline border, the
/// recurring surface of the UI.
/// </summary>
internal class Card : Border
{
    /// <summary>
    /// Radius defaults to 14; the support dialogs pass 18.
    /// </summary>
    public Card(double radius = 14)
    {
        CornerRadius = new CornerRadius(radius);
        Background = Theme.CardGradient;
        BorderBrush = Theme.Line;
        BorderThickness = new Thickness(1);
        // Pixel snapping keeps the one-pixel border crisp.
        SnapsToDevicePixels = true;
    }
}
