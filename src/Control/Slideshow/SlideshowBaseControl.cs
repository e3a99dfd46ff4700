using System;
using System.Collections.Generic;
using System.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace NorvaLix.Control.Slideshow
{
    /// <summary>
    /// Shows the cached file of each slide in turn, one slide every duration seconds, and loops.
    /// Each subclass is one transition between two slides; the slides move in the block's
    /// direction: "left" (the default), "right", "up" or "down".
    /// </summary>
    public abstract class SlideshowBaseControl : UserControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SlideshowBaseControl));

        /// <summary>How long one transition takes.</summary>
        protected static readonly TimeSpan TransitionTime = TimeSpan.FromMilliseconds(800);

        private readonly Grid stage = new Grid { ClipToBounds = true };
        private readonly List<string> slideFiles = new List<string>();
        private readonly DispatcherTimer slideTimer = new DispatcherTimer();
        private Stretch stretch = Stretch.Uniform;
        private Image currentSlide;
        private int currentIndex = -1;

        /// <summary>The unit vector in which the slides move: (-1, 0) moves them to the left.</summary>
        protected double DirectionX = -1;
        protected double DirectionY = 0;

        protected SlideshowBaseControl()
        {
            this.Content = stage;
            this.PreviewMouseLeftButtonUp += (sender, args) => RaiseEvent(new RoutedEventArgs(ClickEvent));
            slideTimer.Interval = TimeSpan.FromSeconds(5);
            slideTimer.Tick += (sender, args) => showNextSlide();
            this.Unloaded += (sender, args) => slideTimer.Stop();
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Takes the slides whose src is in the download cache, in their order; the others are
        /// left out.
        /// </summary>
        public void SetDataImage(JsonValue slideshow)
        {
            Dictionary<string, string> cachedDownloadFile = NorvaLixConfig.GetAllCachedResourceFiles();
            for (int i = 0; i < slideshow.Count; i++)
            {
                string src = (string)slideshow[i]["src"];
                if (src != null && cachedDownloadFile.ContainsKey(src))
                {
                    slideFiles.Add(NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[src]);
                }
            }
        }

        /// <summary>
        /// Any other value leaves the slides letterboxed (Uniform).
        /// </summary>
        public void SetScaleType(string scaleType)
        {
            if (scaleType == "centercrop")
            {
                stretch = Stretch.UniformToFill;
            }
            else if (scaleType == "inside")
            {
                stretch = Stretch.Uniform;
            }
            else if (scaleType == "stretch")
            {
                stretch = Stretch.Fill;
            }
        }

        /// <summary>
        /// color is hex digits without the leading '#'; "transparent" overrides it.
        /// </summary>
        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                this.Background = (Brush)new BrushConverter().ConvertFrom("#" + color);
            }
        }

        public void SetDataDirection(string direction)
        {
            DirectionX = direction == "right" ? 1 : (direction == "up" || direction == "down" ? 0 : -1);
            DirectionY = direction == "down" ? 1 : (direction == "up" ? -1 : 0);
        }

        /// <summary>Seconds each slide stays; less than one second counts as one.</summary>
        public void SetDataDuration(int duration)
        {
            slideTimer.Interval = TimeSpan.FromSeconds(Math.Max(1, duration));
        }

        /// <summary>
        /// Shows the first slide at once; with more than one slide the others follow in turn.
        /// </summary>
        public void BeginSlideShow()
        {
            showNextSlide();
            if (slideFiles.Count > 1)
            {
                slideTimer.Start();
            }
        }

        private void showNextSlide()
        {
            // A slide whose file cannot be read is left out of the loop.
            while (slideFiles.Count > 0)
            {
                currentIndex = (currentIndex + 1) % slideFiles.Count;
                try
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole file, so the cache keeps no handle on it.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(slideFiles[currentIndex], UriKind.Absolute);
                    bitmap.EndInit();
                    showSlide(bitmap);
                    return;
                }
                catch (NotSupportedException e)
                {
                    Console.WriteLine("SLIDESHOW CANNOT SHOW: " + slideFiles[currentIndex] + " " + e.Message);
                    slideFiles.RemoveAt(currentIndex);
                    currentIndex--;
                }
                catch (System.IO.IOException e)
                {
                    Console.WriteLine("SLIDESHOW CANNOT SHOW: " + slideFiles[currentIndex] + " " + e.Message);
                    slideFiles.RemoveAt(currentIndex);
                    currentIndex--;
                }
                catch (FormatException e)
                {
                    // A damaged image file (FileFormatException).
                    Console.WriteLine("SLIDESHOW CANNOT SHOW: " + slideFiles[currentIndex] + " " + e.Message);
                    slideFiles.RemoveAt(currentIndex);
                    currentIndex--;
                }
            }
        }

        private void showSlide(ImageSource source)
        {
            Image nextSlide = new Image { Source = source, Stretch = stretch, RenderTransformOrigin = new Point(0.5, 0.5) };
            TransformGroup transforms = new TransformGroup();
            transforms.Children.Add(new ScaleTransform());
            transforms.Children.Add(new SkewTransform());
            transforms.Children.Add(new RotateTransform());
            transforms.Children.Add(new TranslateTransform());
            nextSlide.RenderTransform = transforms;
            stage.Children.Add(nextSlide);

            Image previousSlide = currentSlide;
            currentSlide = nextSlide;
            if (previousSlide == null)
            {
                return;
            }

            transition(previousSlide, nextSlide);
            DispatcherTimer removeTimer = new DispatcherTimer { Interval = TransitionTime };
            removeTimer.Tick += (sender, args) =>
            {
                removeTimer.Stop();
                stage.Children.Remove(previousSlide);
            };
            removeTimer.Start();
        }

        /// <summary>
        /// Animates the change from the slide shown to the next one, which lies above it.
        /// </summary>
        protected abstract void transition(FrameworkElement from, FrameworkElement to);

        /// <summary>
        /// Moves a slide along the direction, in slide lengths: 0 is in place, 1 is one whole
        /// slide further in the direction.
        /// </summary>
        protected void slide(FrameworkElement slide, double from, double to)
        {
            TranslateTransform translate = transform<TranslateTransform>(slide);
            animate(translate, TranslateTransform.XProperty, from * DirectionX * ActualWidth, to * DirectionX * ActualWidth);
            animate(translate, TranslateTransform.YProperty, from * DirectionY * ActualHeight, to * DirectionY * ActualHeight);
        }

        protected void scale(FrameworkElement slide, double from, double to)
        {
            ScaleTransform scaleTransform = transform<ScaleTransform>(slide);
            animate(scaleTransform, ScaleTransform.ScaleXProperty, from, to);
            animate(scaleTransform, ScaleTransform.ScaleYProperty, from, to);
        }

        /// <summary>
        /// Scales a slide along the direction only, from its edge at the given side: 0 is the
        /// edge the slides move away from, 1 the edge they move towards.
        /// </summary>
        protected void scaleAlong(FrameworkElement slide, double from, double to, double edge)
        {
            double origin = DirectionX + DirectionY > 0 ? edge : 1 - edge;
            slide.RenderTransformOrigin = DirectionX != 0 ? new Point(origin, 0.5) : new Point(0.5, origin);
            animate(transform<ScaleTransform>(slide), DirectionX != 0 ? ScaleTransform.ScaleXProperty : ScaleTransform.ScaleYProperty, from, to);
        }

        protected void fade(FrameworkElement slide, double from, double to)
        {
            animate(slide, UIElement.OpacityProperty, from, to);
        }

        protected void rotate(FrameworkElement slide, double from, double to, Point origin)
        {
            slide.RenderTransformOrigin = origin;
            animate(transform<RotateTransform>(slide), RotateTransform.AngleProperty, from, to);
        }

        /// <summary>Skews a slide across the direction, in degrees.</summary>
        protected void skew(FrameworkElement slide, double from, double to)
        {
            animate(transform<SkewTransform>(slide), DirectionX != 0 ? SkewTransform.AngleYProperty : SkewTransform.AngleXProperty, from, to);
        }

        /// <summary>Puts the slide shown above the next one, for transitions that uncover it.</summary>
        protected void bringToFront(FrameworkElement slide)
        {
            Panel.SetZIndex(slide, 1);
        }

        /// <summary>
        /// Animates over the transition time, or over the part of it that starts at beginPart
        /// and lasts lengthPart (both fractions of it); until then the value is from.
        /// </summary>
        protected void animate(IAnimatable target, DependencyProperty property, double from, double to, double beginPart = 0, double lengthPart = 1)
        {
            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.Zero)));
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(from, KeyTime.FromTimeSpan(TimeSpan.FromTicks((long)(TransitionTime.Ticks * beginPart)))));
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(to, KeyTime.FromTimeSpan(TimeSpan.FromTicks((long)(TransitionTime.Ticks * (beginPart + lengthPart))))));
            target.BeginAnimation(property, animation);
        }

        protected static T transform<T>(FrameworkElement slide) where T : Transform
        {
            foreach (Transform child in ((TransformGroup)slide.RenderTransform).Children)
            {
                T found = child as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
