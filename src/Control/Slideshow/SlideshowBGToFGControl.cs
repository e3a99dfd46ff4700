using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Background to foreground: the next slide comes up from behind, growing and appearing, over the one shown.
    /// </summary>
    public class SlideshowBGToFGControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            scale(to, 0.5, 1);
            fade(to, 0, 1);
        }
    }
}
