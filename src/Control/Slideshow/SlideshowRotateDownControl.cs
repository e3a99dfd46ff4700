using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Rotate down: the slides swing about a point below them as they move.
    /// </summary>
    public class SlideshowRotateDownControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            rotate(from, 0, 30 * (DirectionX + DirectionY), new Point(0.5, 1));
            slide(from, 0, 1);
            rotate(to, -30 * (DirectionX + DirectionY), 0, new Point(0.5, 1));
            slide(to, -1, 0);
        }
    }
}
