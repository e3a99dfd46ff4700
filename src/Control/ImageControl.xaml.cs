/*
 * Displays one image from an absolute URI, with an optional stretch mode, background colour,
 * animation and a bubbling Click event raised on left-button release. Callers supply metadata, the
 * image URL and display options after construction, and the constructor records the moment the
 * control was created. On unload the control ends the blink loop and drops the image. If ads
 * reporting is enabled and metadata was given, it also stores how long the image was shown. A file
 * that fails to decode is deleted right away and, if that delete fails, once more on unload.
 */
using System;
using System.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.Windows.Input;
using NorvaLix.Models;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for ImageControl.xaml
    /// </summary>
    public partial class ImageControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the JSON read on unload; its "content_uuid" and "content_name" entries are cast to
        /// strings for the display report.
        /// </summary>
        private JsonObject mMetadata;
        private string filePath = null;
        private bool isFileCorrupted = false;
        private bool isUnloaded = false;
        /// <summary>
        /// Start of the display period in milliseconds since 1970 UTC; -1 marks it as unset, and
        /// the unload report is skipped unless the value is above -1.
        /// </summary>
        long tsStartShowing = -1;

        public ImageControl()
        {
            this.InitializeComponent();

            // PreviewMouseLeftButtonUp tunnels down from this control, so releasing the button
            // over any child element also raises Click.
            this.PreviewMouseLeftButtonUp += (object sender, System.Windows.Input.MouseButtonEventArgs args) =>
            {
                this.OnClick();
            };

            // DateTime.Now minus the epoch counts local wall-clock milliseconds, so the local UTC
            // offset is subtracted to get UTC-based milliseconds; with an offset of +7 hours,
            // 25,200,000 ms are taken off.
            this.tsStartShowing = (long)(
                    DateTime.Now.Subtract(new DateTime(1970, 1, 1))
                    .TotalMilliseconds 
                    - 
                    TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds
                );
        }

        public void setMetadata(JsonObject metadata)
        {
            this.mMetadata = metadata;
        }

        /// <summary>
        /// Picks an animation by name; "none" and any unrecognized name leave the image as it is.
        /// </summary>
        public void BeginImageAnimation(string animationType)
        {
            if (animationType == "none")
            {

            }
            else if (animationType == "blink")
            {
                this.RunAnimationBlink();
            }
            else if (animationType == "fadein")
            {
                this.RunAnimationFadeIn();
            }
            else if (animationType == "rotate")
            {
                this.RunAnimationRotate();
            }
        }

        /// <summary>
        /// Each pass fades opacity from 1 to 0 over one second, then starts a new storyboard, so
        /// the blinking continues until the control is unloaded.
        /// </summary>
        private void RunAnimationBlink()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = 1.0; da.To = 0.0;
            da.Duration = new Duration(TimeSpan.FromSeconds(1));

            Storyboard sb = new Storyboard();
            sb.Children.Add(da);
            Storyboard.SetTarget(sb, myImageControl);
            Storyboard.SetTargetProperty(sb, new PropertyPath(OpacityProperty));
            // Each pass fades from 1 to 0 over one second, then starts a new storyboard, so
            // blinking repeats until the control is unloaded.
            sb.Completed += (object sender, EventArgs args) =>
            {
                myImageControl.Opacity = 1.0;

                if (!isUnloaded)
                    this.RunAnimationBlink();
            };

            sb.Begin();
        }

        /// <summary>
        /// Fades the image in once, from fully transparent to opaque, over five seconds.
        /// </summary>
        private void RunAnimationFadeIn()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = 0.0; da.To = 1.0;
            da.Duration = new Duration(TimeSpan.FromSeconds(5));

            Storyboard sb = new Storyboard();
            sb.Children.Add(da);
            Storyboard.SetTarget(sb, myImageControl);
            Storyboard.SetTargetProperty(sb, new PropertyPath(OpacityProperty));
            sb.Completed += (object sender, EventArgs args) =>
            {
                myImageControl.Opacity = 1.0;
            };

            sb.Begin();
        }

        /// <summary>
        /// Spins the image a full turn every second, forever; the animation runs on a new
        /// RotateTransform, so the spin shows only while that transform remains the image's
        /// RenderTransform.
        /// </summary>
        private void RunAnimationRotate()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = 0; da.To = 360;
            da.Duration = new Duration(TimeSpan.FromSeconds(1));
            da.RepeatBehavior = RepeatBehavior.Forever;

            RotateTransform rt = new RotateTransform();
            rt.BeginAnimation(RotateTransform.AngleProperty, da);

            // The relative origin (0.5, 0.5) makes the image rotate about its centre instead of
            // its top-left corner.
            myImageControl.RenderTransformOrigin = new Point(0.5, 0.5);
            myImageControl.RenderTransform = rt;
        }

        /// <summary>
        /// Stores the path for later deletion, then loads the image. Only NotSupportedException,
        /// raised when the data can't be decoded, is handled here. Other errors, such as a
        /// malformed URI rejected by the Uri constructor, reach the caller.
        /// </summary>
        public void SetImageURL(string url)
        {
            filePath = url;

            Console.WriteLine("URL: "+url);

            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(url, UriKind.Absolute);
                image.EndInit();

                myImageControl.Source = image;
            }
            catch (NotSupportedException ex)
            {
                // Forces a collection and waits for finalizers before deleting, so any
                // unreferenced object still tied to the file has been finalized first.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                myImageControl.Source = null;
                // Stays true even if the delete below fails, which lets the unload handler try the
                // delete again.
                isFileCorrupted = true;

                try
                {
                    File.Delete(filePath);
                }
                catch (IOException ioe)
                {
                    ioe.StackTrace.ToString();
                }

                ex.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Maps the scale name to a WPF Stretch: "centercrop" fills and crops, "inside" fits the
        /// whole image, and "stretch" distorts it to fill. Any other name keeps the current mode.
        /// </summary>
        public void SetScaleType(string scaleType) {
            
            if (scaleType == "centercrop")
            {
                myImageControl.Stretch = Stretch.UniformToFill;
            }
            else if(scaleType == "inside") {
                myImageControl.Stretch = Stretch.Uniform;
            }
            else if (scaleType == "stretch")
            {
                myImageControl.Stretch = Stretch.Fill;
            }
        }

        /// <summary>
        /// Color is hex without the leading '#', e.g. "FF0000" becomes "#FF0000"; only the exact
        /// word "transparent" in the second argument ignores the color.
        /// </summary>
        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                var bc = new BrushConverter();
                this.Background = (Brush)bc.ConvertFrom("#" + color);
            }
        }

        /// <summary>
        /// Click RoutedEvent
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ImageControl));

        /// <summary>
        /// Occurs when the control is clicked.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add
            {
                AddHandler(ClickEvent, value);
            }
            remove
            {
                RemoveHandler(ClickEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="Click"/> event. 
        /// </summary>
        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Invokes the <see cref="Click"/> event. 
        /// </summary>
        private void OnClick()
        {
            this.RaiseClickEvent();
        }

        /// <summary>
        /// Setting isUnloaded first makes the next blink completion stop its loop.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            isUnloaded = true;
            myImageControl.Source = null;

            if (NorvaLixConfig.isEnableAdsReport == 1) {
                if (mMetadata != null && tsStartShowing > -1) {
                    long tsEndShowing = (long)(
                        DateTime.Now.Subtract(new DateTime(1970, 1, 1))
                        .TotalMilliseconds
                        -
                        TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds
                    );

                    // Only a positive duration produces a report.
                    long durationShowing_ms = tsEndShowing - this.tsStartShowing;

                    if (durationShowing_ms > 0) {
                        // Seconds are rounded with Math.Round's default to-even midpoint rule:
                        // 12,600 ms gives 13, while 2,500 ms gives 2.
                        AdsDisplayReport adReport = new AdsDisplayReport(
                            (string)mMetadata["content_uuid"],
                            (string)mMetadata["content_name"],
                            this.tsStartShowing,
                            tsEndShowing,
                            (int)Math.Round(((float)durationShowing_ms / 1000))
                        );
                        AdsDisplayReport.insert(adReport);
                    }
                }
            }
            
            // Tries again to delete a file that failed to decode, for the case where the delete in
            // SetImageURL threw.
            if (isFileCorrupted && File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (IOException ioe)
                {
                    ioe.StackTrace.ToString();
                }
            }
        }
    }
}
