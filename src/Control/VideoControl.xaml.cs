/*
 * Plays a video with the WPF MediaElement in a clickable control and reports on unload how long it
 * was shown. SetVideoURL sets the source, hooks the failure handler and starts playback, and
 * DoMediaEnded loops by seeking to one second. A media failure marks the file corrupted and
 * deletes it. Unloaded stops and releases the player, writes an ad display report from the
 * metadata and the start time taken in the constructor, then deletes a corrupted file still on
 * disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NorvaLix.Control {
    /// <summary>
    /// Interaction logic for VideoControl.xaml
    /// </summary>
    public partial class VideoControl : UserControl {

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VideoControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Needs "content_uuid" and "content_name" for the unload report; while null, no report is
        /// written.
        /// </summary>
        private JsonObject mMetadata;

        // This method raises the Click event
        void RaiseClickEvent() {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(VideoControl.ClickEvent);

            RaiseEvent(newEventArgs);
        }

        void OnClick() {
            RaiseClickEvent();
        }

        bool isFileCorrupted = false;
        /// <summary>
        /// Used both as the media URI and as the path passed to File.Delete, so deletion only works
        /// for a local file.
        /// </summary>
        string filePath = null;

        /// <summary>
        /// Start time in Unix-epoch milliseconds; -1 suppresses the report.
        /// </summary>
        long tsStartShowing = -1;

        public VideoControl() {
            InitializeComponent();
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
            this.myMediaElement.Stretch = Stretch.UniformToFill;

            // Subtracting the local UTC offset turns local epoch milliseconds into UTC ones: at
            // UTC-5 it adds 18,000,000 ms.
            tsStartShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
        }

        public void setMetadata(JsonObject metadata) {
            this.mMetadata = metadata;
        }

        /// <summary>
        /// url must be absolute or the Uri constructor throws; Play is called right after the
        /// source is set.
        /// </summary>
        public void SetVideoURL(String url) {
            filePath = url;
            myMediaElement.Source = new Uri(url, UriKind.Absolute);
            myMediaElement.MediaFailed += MyMediaElement_MediaFailed;
            myMediaElement.Play();
        }

        /// <summary>
        /// Only IOException is caught; any other error from File.Delete propagates to the caller of
        /// the event.
        /// </summary>
        private void MyMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e) {
            isFileCorrupted = true;
            try {
                File.Delete(filePath);
            } catch (IOException io) {
                io.StackTrace.ToString();
            }
        }

        public void SetIsMuted(bool isMuted) {
            this.myMediaElement.IsMuted = isMuted;
        }

        /// <summary>
        /// Unless transparent is "transparent", color is hex without '#', such as "000000" for
        /// black.
        /// </summary>
        public void SetBackgroundColor(String color, String transparent) {
            if (transparent == "transparent") {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else {
                var bc = new BrushConverter();
                this.Background = (Brush)bc.ConvertFrom("#" + color);
            }
        }

        /// <summary>
        /// UniformToFill overflows one axis and the alignment chooses the visible part, e.g.
        /// "bottomright" keeps the bottom-right corner. "stretch" ignores aspect ratio and keeps
        /// the previous alignment; other values show the whole frame with Uniform. crop must not be
        /// null.
        /// </summary>
        public void Crop(String crop) {
            if (crop.Equals("topleft")) {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Top;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else if (crop.Equals("topright")) {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Top;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if (crop.Equals("bottomright")) {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Bottom;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if (crop.Equals("bottomleft")) {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Bottom;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else if (crop.Equals("center")) {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Center;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Center;
            }
            else if (crop.Equals("stretch")) {
                this.myMediaElement.Stretch = Stretch.Fill;
            }
            else {
                // DEFAULT
                this.myMediaElement.Stretch = Stretch.Uniform;
            }
        }

        /// <summary>
        /// Seeks to one second rather than zero, then plays again to loop the video.
        /// </summary>
        private void DoMediaEnded(object sender, RoutedEventArgs e) {
            myMediaElement.Position = new TimeSpan(0, 0, 1);
            myMediaElement.Play();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            Console.WriteLine("VIDEO UNLOADED");
            // Stops and closes the player before reporting, so the report comes after playback has
            // ended.
            myMediaElement.Stop();
            myMediaElement.Close();
            myMediaElement.Source = null; /* Memory leak fix */
            // Reporting needs the global switch set to 1, metadata and a recorded start time.
            if (NorvaLixConfig.isEnableAdsReport == 1 && this.mMetadata != null && tsStartShowing > -1) {
                long tsNow = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
                long lDuration = tsNow - tsStartShowing;
                if (lDuration > 0) {
                    // 90,400 ms becomes 90.4 and rounds to 90 seconds; exact halves round to the
                    // even number.
                    float fDuration = (float)lDuration / 1000;
                    NorvaLix.Models.AdsDisplayReport adsReport = new NorvaLix.Models.AdsDisplayReport((String)mMetadata["content_uuid"], (String)mMetadata["content_name"], tsStartShowing, tsNow, (int)Math.Round(fDuration));
                    NorvaLix.Models.AdsDisplayReport.insert(adsReport);
                }

            }

            // Retries deletion after the player is closed, for a corrupted file the failure
            // handler left on disk.
            if (isFileCorrupted && File.Exists(filePath)) {
                try {
                    File.Delete(filePath);
                } catch (IOException io) {
                    io.StackTrace.ToString();
                }
            } 
        }

    }
}
