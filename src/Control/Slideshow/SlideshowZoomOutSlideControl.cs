using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Zoom-out slide: both slides shrink a little while they slide, the next growing back as it arrives.
    /// </summary>
    public class SlideshowZoomOutSlideControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            scale(from, 1, 0.8);
            slide(from, 0, 1);
            scale(to, 0.8, 1);
            slide(to, -1, 0);
        }
    }
}
