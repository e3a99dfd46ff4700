/*
 * Attaches to a TextBlock placed directly in a Border and shrinks its font until the wrapped text
 * fits the border's height. Every Text change or size change restarts the search at MaxFontSize
 * and steps down one point at a time, measuring each size with FormattedText against the border's
 * size minus the block's margins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using NorvaLix.Helpers;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace NorvaLix.Control
{
    class ScaleFontInsideBorderBehavior : Behavior<TextBlock>
    {
        /// <summary>
        /// Defaults of 120 and 4 apply when the attaching code does not set these.
        /// </summary>
        public static readonly DependencyProperty MaxFontSizeProperty = DependencyProperty.Register("MaxFontSize", typeof(double), typeof(ScaleFontInsideBorderBehavior), new PropertyMetadata(120.0));
        public static readonly DependencyProperty MinFontSizeProperty = DependencyProperty.Register("MinFontSize", typeof(double), typeof(ScaleFontInsideBorderBehavior), new PropertyMetadata(4.0));

        private readonly TextBlock dummy = new TextBlock();

        public double MaxFontSize
        {
            get
            {
                return (double)GetValue(MaxFontSizeProperty);
            }
            set
            {
                SetValue(MaxFontSizeProperty, value);
            }
        }

        public double MinFontSize
        {
            get
            {
                return (double)GetValue(MinFontSizeProperty);
            }
            set
            {
                SetValue(MinFontSizeProperty, value);
            }
        }

        /// <summary>
        /// Hooks both Text changes and SizeChanged so the fit is recomputed after new content or
        /// after layout changes the available space.
        /// </summary>
        protected override void OnAttached()
        {
            DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
            if (dependencyPropertyDescriptor != null)
                dependencyPropertyDescriptor.AddValueChanged(AssociatedObject, (object s, EventArgs e) => CalculateFontSize());
            AssociatedObject.SizeChanged += (object s, SizeChangedEventArgs e) => CalculateFontSize();
            dummy.MaxWidth = AssociatedObject.MaxWidth;
            dummy.TextWrapping = AssociatedObject.TextWrapping;
        }

        /// <summary>
        /// With Max 120 and Min 4 it tries 120, 119, and so on, stopping at the first size that
        /// fits; if none does, fontSize reaches 3, the loop breaks and the label keeps 4, so the
        /// font never drops below MinFontSize.
        /// </summary>
        void CalculateFontSize()
        {
            if (AssociatedObject == null) return;

            try
            {
                double fontSize = MaxFontSize;

                // Starting from the maximum each time lets the text grow again after it gets
                // shorter or the border grows.
                AssociatedObject.FontSize = fontSize; // reset the font size

                while ((CalculateIsTextTrimmed(AssociatedObject)))
                {
                    fontSize--;
                    if (fontSize < MinFontSize) break;

                    AssociatedObject.FontSize = fontSize;
                }
            }
            catch (NullReferenceException ne) {
                // modifying the font size in this method is triggering it's affected property again.
            }
        }

        /// <summary>
        /// True when the text, wrapped at the available width, is taller than the border's inner
        /// height; only height decides. A parent that is not a Border throws InvalidCastException,
        /// and a null parent throws a NullReferenceException that CalculateFontSize catches.
        /// </summary>
        private bool CalculateIsTextTrimmed(TextBlock textBlock)
        {
            Typeface typeface = new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch);

            FormattedText formatted = new FormattedText(
                textBlock.Text,
                System.Threading.Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground)
            { Trimming = TextTrimming.None };

            double availableWidth = ((Border)textBlock.Parent).ActualWidth - textBlock.Margin.Left - textBlock.Margin.Right;

            // Before layout the border's ActualWidth can be 0, so a 20 px wrap width is used
            // instead of a non-positive one.
            if (availableWidth <= 0) {
                System.Console.WriteLine("VALUE LESS THAN 0");
                formatted.MaxTextWidth = 20;
            }
            else {
                formatted.MaxTextWidth = availableWidth;
            }

            return (formatted.Height > ((Border)textBlock.Parent).ActualHeight - textBlock.Margin.Top - textBlock.Margin.Bottom);
        }
    }
}
