using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Stack: the next slide slides in over the slide shown, which stays in place.
    /// </summary>
    public class SlideshowStackControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            slide(to, -1, 0);
        }
    }
}
