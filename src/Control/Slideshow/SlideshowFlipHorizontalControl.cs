using System.Windows;
using System.Windows.Media;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Flip horizontal: the slide shown turns edge-on in the first half, and the next turns face-on in the second.
    /// </summary>
    public class SlideshowFlipHorizontalControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            animate(transform<ScaleTransform>(from), ScaleTransform.ScaleXProperty, 1, 0, 0, 0.5);
            animate(transform<ScaleTransform>(to), ScaleTransform.ScaleXProperty, 0, 1, 0.5, 0.5);
        }
    }
}
