using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Zoom out: the slide shown shrinks into the centre and uncovers the next.
    /// </summary>
    public class SlideshowZoomOutControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            bringToFront(from);
            scale(from, 1, 0);
        }
    }
}
