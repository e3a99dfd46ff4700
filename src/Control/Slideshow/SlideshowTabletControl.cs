using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Tablet: the slides move as if turned on a tablet, slanting away as they go.
    /// </summary>
    public class SlideshowTabletControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            skew(from, 0, -20);
            slide(from, 0, 1);
            skew(to, 20, 0);
            slide(to, -1, 0);
        }
    }
}
