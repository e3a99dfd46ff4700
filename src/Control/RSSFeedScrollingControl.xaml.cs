/*
 * Shows the titles of one RSS feed as a single line that scrolls right to left without end. SetURL
 * stores the address and fetches at once, and a one-minute timer fetches again on a worker thread.
 * getFeed updates the label on the UI thread only when the text changes. SetSpeed turns the speed
 * setting and the label width into an animation duration, which BeginMarquee uses, so SetSpeed
 * must run first. Once a marquee is running, each feed change reruns both.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for RSSFeedScrollingControl.xaml
    /// </summary>
    public partial class RSSFeedScrollingControl : System.Windows.Controls.UserControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RSSFeedScrollingControl));
        string url;
        string currentContent;

        DoubleAnimation myDoubleAnimation;

        int secondTime = 0;
        string speed;
        /// <summary>
        /// Created and started in the constructor, so fetching repeats every minute whether or not
        /// SetURL has run yet.
        /// </summary>
        System.Timers.Timer myTimer = null;

        public RSSFeedScrollingControl()
        {
            InitializeComponent();

            PreviewMouseLeftButtonUp += (sender, args) => OnClick();
            myTimer = new System.Timers.Timer();
            myTimer.Elapsed += getFeed;
            myTimer.Interval = 60000;
            myTimer.Enabled = true;
        }

        /// <summary>
        /// The field keeps the raw string, and "default" is mapped to 5 only in the local copy, so
        /// calls from getFeed map it again each time.
        /// </summary>
        public void SetSpeed(string speed)
        {
            this.speed = speed;
            // User controll size
            myLabel.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Size desiredSize = myLabel.DesiredSize;

            // Set speed feature
            if (speed == "default")
            {
                speed = "5";
            }
            // This ratio converts the control width into label units. With a Height of 60 and a
            // label 30 high, the ratio is 2, and a Width of 800 becomes 400.
            double scaleRatio = this.Height / desiredSize.Height;
            Console.WriteLine("LABEL SIZE WIDTH: " + desiredSize.Width + ", WIDTH: " + this.Width + ", SCALE RATIO: " + scaleRatio);
            // The number of widths the text fills, rounded up. A label 1000 wide over 400 gives 3,
            // and speed 5 gives (21 - 5) * 3 = 48 seconds.
            int blockNum = Convert.ToInt32(Math.Ceiling(desiredSize.Width / (this.Width / scaleRatio)));
            int modifySpeed = (21 - int.Parse(speed));
            secondTime = modifySpeed * blockNum;
        }
        public void ValidateSize()
        {
            myCanvas.MaxWidth = this.Width;
            myCanvas.MaxHeight = this.Height;
        }

        /// <summary>
        /// Moves the label from the right edge, in label units, to minus its own width, so the text
        /// enters fully from the right and leaves fully on the left before repeating.
        /// </summary>
        public void BeginMarquee(double blockDetailWidth)
        {
            // User controll size
            myLabel.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Size desiredSize = myLabel.DesiredSize;
            double scaleRatio = this.Height / desiredSize.Height;

            myDoubleAnimation = new DoubleAnimation();

            myDoubleAnimation.From = (this.Width / scaleRatio);
            myDoubleAnimation.To = 0 - desiredSize.Width;
            myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(secondTime));

            myDoubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            TranslateTransform myTranslateTransform = new TranslateTransform();

            
            // A new transform replaces the old one, so a restart does not stack animations.
            myTranslateTransform.BeginAnimation(TranslateTransform.XProperty, myDoubleAnimation);

            myLabel.RenderTransform = myTranslateTransform;
        }
        

        /// <summary>
        /// Joins all feed titles into one line with separators. The label is updated only when the
        /// text changes, which avoids needless layout passes; a running marquee is then measured
        /// and started again for the new text.
        /// </summary>
        void getFeed(Object source, System.Timers.ElapsedEventArgs e)
        {
            
            // Called from the timer thread, or from the caller's thread through SetURL.
            List<SimpleRSS.feed> listOfRSSFeed = new List<SimpleRSS.feed>();
            List<string> urls = new List<string>();
            urls.Add(url);
            listOfRSSFeed = SimpleRSS.RSS.getFeeds(urls);
            string newContent = "";
            foreach (SimpleRSS.feed rssFeed in listOfRSSFeed)
            {
                // Each title is followed by a separator. An empty feed list gives an empty string,
                // which still differs from the initial null content.
                newContent += rssFeed.title + "  ◉  ";
            }
            if (currentContent != newContent)
            {
                this.currentContent = newContent;
                this.Dispatcher.Invoke(() =>
                {
                    myLabel.Text = newContent;
                    // myDoubleAnimation stays null until BeginMarquee has run, so a feed change
                    // restarts the marquee only if it was already started.
                    if (myDoubleAnimation != null)
                    {
                        SetSpeed(speed);
                        BeginMarquee(this.Width);
                    }
                });
            }
            
        }

        public void SetURL(string url)
        {
            this.url = url;

            // lets start get data
            getFeed(null, null);
        }

        public void SetFontWeight(string fontWeight)
        {
            if(fontWeight == "regular")
            {
                myLabel.FontWeight = FontWeights.Normal;
            }
            else if(fontWeight == "bold")
            {
                myLabel.FontWeight = FontWeights.Bold;
            }
        }

        public void SetFontFamily(string fontFamilyName) { SetFontFamily(fontFamilyName, null); }
        /// <summary>
        /// A GUID name together with a font object loads the cached file named by
        /// fontObject["file"], using the family fontObject["name"]. Any other name except "default"
        /// loads from the application package, so "Roboto" becomes "./Fonts/Roboto/#Roboto". A GUID
        /// name without a font object takes that second path.
        /// </summary>
        public void SetFontFamily(string fontFamilyName, System.Json.JsonObject fontObject)
        {
            // Font Family
            Dictionary<string, string> cachedDownloadFile = NorvaLixConfig.GetAllCachedResourceFiles();
            if (NorvaLix.Helpers.UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
            {
                myLabel.FontFamily = new FontFamily(new Uri(NorvaLixConfig.LOCAL_DIRECTORY + "/" + cachedDownloadFile[fontObject["file"]]),fontObject["name"]);
            }
            else if (fontFamilyName != "default")
            {
                myLabel.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }
        }
        public void SetFontColor(string color)
        {
            BrushConverter bc = new BrushConverter();
            
            // color is hex without the '#'.
            Brush brush = (Brush)bc.ConvertFrom("#" + color);
            myLabel.Foreground = brush;
        }

        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                BrushConverter bc = new BrushConverter();
                Brush brush = (Brush)bc.ConvertFrom("#" + color);
                this.Background = brush;
            }
        }

        public event RoutedEventHandler Click
        {
            // Add the event handler for this event based on the routed event system
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        private void RaiseClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ClickEvent);
            RaiseEvent(args);
        }

        void OnClick()
        {
            RaiseClickEvent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (myTimer != null)
            {
                // Disposing the timer ends the minute-by-minute fetching when the control leaves
                // the tree.
                myTimer.Dispose();
                myTimer = null;
            }
                
        }
    }
}
