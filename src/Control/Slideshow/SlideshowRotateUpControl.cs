using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Rotate up: the slides swing about a point above them as they move.
    /// </summary>
    public class SlideshowRotateUpControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            rotate(from, 0, -30 * (DirectionX + DirectionY), new Point(0.5, 0));
            slide(from, 0, 1);
            rotate(to, 30 * (DirectionX + DirectionY), 0, new Point(0.5, 0));
            slide(to, -1, 0);
        }
    }
}
