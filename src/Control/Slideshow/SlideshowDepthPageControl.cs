using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Depth page: the slide shown sinks back and fades while the next slides in over it.
    /// </summary>
    public class SlideshowDepthPageControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            scale(from, 1, 0.75);
            fade(from, 1, 0);
            slide(to, -1, 0);
        }
    }
}
