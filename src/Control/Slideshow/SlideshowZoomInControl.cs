using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Zoom in: the next slide grows from the centre over the slide shown.
    /// </summary>
    public class SlideshowZoomInControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            scale(to, 0, 1);
        }
    }
}
