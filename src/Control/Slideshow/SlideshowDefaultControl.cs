using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// A plain slide: the next slide pushes the one shown out in the direction.
    /// </summary>
    public class SlideshowDefaultControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            slide(from, 0, 1);
            slide(to, -1, 0);
        }
    }
}
