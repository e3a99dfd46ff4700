using System.Windows;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Accordion: the slide shown folds up towards its far edge while the next unfolds from its near edge.
    /// </summary>
    public class SlideshowAccordionControl : SlideshowBaseControl
    {
        protected override void transition(FrameworkElement from, FrameworkElement to)
        {
            scaleAlong(from, 1, 0, 1);
            scaleAlong(to, 0, 1, 0);
        }
    }
}
