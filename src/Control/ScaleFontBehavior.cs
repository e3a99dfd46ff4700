/*
 * A behavior that shrinks a TextBlock's font until its wrapped text fits the block's height.
 * Whenever the text or the size changes, it starts again at MaxFontSize and steps down one point
 * at a time, measuring each size with FormattedText. It stops at the first size that fits, or once
 * the next size would fall below MinFontSize.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace NorvaLix.Control
{
    public class ScaleFontBehavior : Behavior<TextBlock>
    {
        public static readonly DependencyProperty MaxFontSizeProperty =
            DependencyProperty.Register(nameof(MaxFontSize), typeof(double), typeof(ScaleFontBehavior), new PropertyMetadata(120d));

        public static readonly DependencyProperty MinFontSizeProperty =
            DependencyProperty.Register(nameof(MinFontSize), typeof(double), typeof(ScaleFontBehavior), new PropertyMetadata(4d));

        public double MaxFontSize
        {
            get { return (double)GetValue(MaxFontSizeProperty); }
            set { SetValue(MaxFontSizeProperty, value); }
        }

        public double MinFontSize
        {
            get { return (double)GetValue(MinFontSizeProperty); }
            set { SetValue(MinFontSizeProperty, value); }
        }

        private readonly TextBlock dummy = new TextBlock();

        protected override void OnAttached()
        {
            var tbProperty = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
            // The descriptor observes changes to the Text property, which TextBlock has no event
            // for, so new text also triggers a resize.
            tbProperty?.AddValueChanged(AssociatedObject, (s, e) => CalculateFontSize());
            AssociatedObject.SizeChanged += (s, e) => CalculateFontSize();
            dummy.MaxWidth = AssociatedObject.MaxWidth;
            dummy.TextWrapping = AssociatedObject.TextWrapping;
        }

        /// <summary>
        /// With the defaults of 120 and 4, it tries 120, 119 and so on. If even 4 is too tall,
        /// maxSize becomes 3, the loop returns, and FontSize stays at 4.
        /// </summary>
        private void CalculateFontSize()
        {
            var maxSize = MaxFontSize;
            AssociatedObject.FontSize = maxSize;

            while (CalculateIsTextTrimmed(AssociatedObject))
            {
                maxSize--;
                if (maxSize < MinFontSize) return;
                AssociatedObject.FontSize = maxSize;
            }
        }

        /// <summary>
        /// Wraps the text at the block's set Width and reports whether the result is taller than
        /// its set Height. These are the set values, not the laid-out sizes.
        /// </summary>
        private bool CalculateIsTextTrimmed(TextBlock textBlock)
        {
            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            var formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground)
            { Trimming = TextTrimming.None };
            formattedText.MaxTextWidth = textBlock.Width;
            return formattedText.Height > textBlock.Height;
        }
    }
}
