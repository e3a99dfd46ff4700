using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Fade: the slide shown fades out as the next fades in.
    /// </summary>
    public class SlideshowFadeControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            fade(from, 1, 0);
            fade(to, 0, 1);
        }
    }
}
