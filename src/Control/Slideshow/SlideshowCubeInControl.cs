using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Cube in: the two slides turn like the inner faces of a cube about their shared edge.
    /// </summary>
    public class SlideshowCubeInControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            scaleAlong(from, 1, 0, 1);
            skew(from, 0, 30);
            scaleAlong(to, 0, 1, 0);
            skew(to, -30, 0);
        }
    }
}
