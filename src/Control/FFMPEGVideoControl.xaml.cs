/*
 * Plays one video through the FFME media element inside a clickable control, keeps it playing, and
 * records how long the control was shown. SetVideoURL opens the file; MediaReady and a 500 ms
 * timer both call Play whenever the element is open but not playing, while the end handlers seek
 * back near the start. A media failure marks the file as corrupted and deletes it. On Unloaded the
 * timer and player are shut down, an ad display report is written from the metadata and the start
 * time taken in the constructor, and a corrupted file still on disk is deleted again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Json;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Unosquare.FFME.Common;

namespace NorvaLix.Control {
    /// <summary>
    /// Interaction logic for FFMPEGVideoControl.xaml
    /// </summary>
    public partial class FFMPEGVideoControl : UserControl {

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FFMPEGVideoControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Read only in UserControl_Unloaded, where it must hold "content_uuid" and "content_name";
        /// while it is null no report is written.
        /// </summary>
        private JsonObject mMetadata;

        // This method raises the Click event
        void RaiseClickEvent() {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FFMPEGVideoControl.ClickEvent);

            RaiseEvent(newEventArgs);
        }

        void OnClick() {
            RaiseClickEvent();
        }

        /// <summary>
        /// Set by either failure handler; Unloaded tries to delete the file again only when this is
        /// true.
        /// </summary>
        bool isFileCorrupted = false;
        /// <summary>
        /// The string given to SetVideoURL, used both as an absolute URI to open and as a path for
        /// File.Delete, so deletion only works when it names a local file.
        /// </summary>
        string filePath = null;

        /// <summary>
        /// Unix-epoch milliseconds at construction; -1 means no start time and suppresses the
        /// report.
        /// </summary>
        long tsStartShowing = -1;

        /// <summary>
        /// Runs on a thread-pool thread every 500 ms and, on the UI thread, calls Play whenever the
        /// media is open but paused or stopped, to keep the video running.
        /// </summary>
        System.Timers.Timer checkVideoPlayingState;

        public FFMPEGVideoControl() {
            InitializeComponent();
            // The preview event fires on any left-button release inside the control before child
            // elements see it, so Click is raised for every click.
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
            this.myMediaElement.Stretch = Stretch.UniformToFill;

            this.myMediaElement.MediaReady += MyMediaElement_MediaReady;
            this.myMediaElement.MediaFailed += MyMediaElement_MediaFailed1;

            // The timer starts as soon as the control is built, before any URL is set; the IsOpen
            // check in its handler makes those early ticks do nothing.
            checkVideoPlayingState = new System.Timers.Timer();
            checkVideoPlayingState.Elapsed += CheckVideoPlayingState_Elapsed; ;
            checkVideoPlayingState.Interval = 500;
            checkVideoPlayingState.Enabled = true;
            // Local now minus the epoch, minus the local UTC offset, gives UTC epoch milliseconds:
            // at UTC+2, 12:00 local counts as 12:00 UTC, and subtracting 7,200,000 ms brings it
            // back to the 10:00 UTC value.
            tsStartShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
        }

        private void CheckVideoPlayingState_Elapsed(object sender, ElapsedEventArgs e) {
            // Invoke blocks the timer thread until the UI thread has run the check, because the
            // media element belongs to the UI thread.
            Dispatcher.Invoke(() => {
                if (!myMediaElement.IsPlaying && myMediaElement.IsOpen)  {
                    myMediaElement.Play();
                } else {
                    // DO NOTHING
                }
            });
        }

        /// <summary>
        /// Starts playback once the media is ready, unless the element is already playing.
        /// </summary>
        private void MyMediaElement_MediaReady(object sender, EventArgs e) {
            if (myMediaElement.IsPlaying) {
                Console.WriteLine("IS PLAYING");
            } else {
                Console.WriteLine("IS NOT PLAYING");
                myMediaElement.Play();
            }
        }

        /// <summary>
        /// Only IOException is caught; other errors from File.Delete, such as a null path when no
        /// URL was ever set, propagate.
        /// </summary>
        private void MyMediaElement_MediaFailed1(object sender, MediaFailedEventArgs e) {
            isFileCorrupted = true;

            try {
                File.Delete(filePath);
            } catch (IOException io) {
                io.StackTrace.ToString();
            }
        }

        public void setMetadata(JsonObject metadata) {
            this.mMetadata = metadata;
        }

        /// <summary>
        /// Throws if url is not absolute; the same string is kept for deletion on failure or
        /// unload.
        /// </summary>
        public void SetVideoURL(String url) {
            filePath = url;
            myMediaElement.Open(new Uri(filePath, UriKind.Absolute));
        }

        /// <summary>
        /// Handles the WPF-style failure arguments the same way: mark the file corrupted, then try
        /// to delete it.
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
        /// Unless transparent is "transparent", color is hex digits without the leading '#', e.g.
        /// "FF0000" for red or "80FF0000" for half-transparent red; an unparsable string makes the
        /// converter throw.
        /// </summary>
        public void SetBackgroundColor(String color, String transparent) {
            if (transparent == "transparent") {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else {
                var bc = new BrushConverter();
                this.Background = (Brush)bc.ConvertFrom("#"+color);
            }
        }

        /// <summary>
        /// UniformToFill covers the control and overflows on one axis, and the alignment picks
        /// which part stays visible: "topleft" keeps the top-left corner and crops the right or
        /// bottom. "stretch" fills without keeping aspect ratio and leaves the alignment as it was;
        /// any other value fits the whole frame with Uniform. crop must not be null.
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
            } else {
                // DEFAULT
                this.myMediaElement.Stretch = Stretch.Uniform;
            }
        }

        /// <summary>
        /// Loops by seeking to the 1 second mark rather than zero and playing again.
        /// </summary>
        private void DoMediaEnded(object sender, RoutedEventArgs e) {
            myMediaElement.Position = new TimeSpan(0, 0, 1);
            myMediaElement.Play();
        }

        private void myMediaElement_MediaEnded(object sender, EventArgs e) {
            // Only seeks; playback then resumes through the 500 ms timer, which finds the element
            // open but not playing.
            myMediaElement.Position = TimeSpan.FromMilliseconds(1);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {

            // The timer is shut down before Stop and Close so no later tick calls Play on the
            // closed element.
            if (this.checkVideoPlayingState != null) {
                this.checkVideoPlayingState.Stop();
                this.checkVideoPlayingState.Dispose();
                this.checkVideoPlayingState.Enabled = false;
            }

            Console.WriteLine("VIDEO UNLOADED");
            myMediaElement.Stop();
            myMediaElement.Close();

            // A report is written only when reporting is enabled, metadata was set and a start
            // time exists.
            if (NorvaLixConfig.isEnableAdsReport == 1 && this.mMetadata != null && tsStartShowing > -1) {
                long tsNow = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
                long lDuration = tsNow - tsStartShowing;
                if (lDuration > 0) {
                    // Milliseconds become rounded seconds: 12,600 ms gives 12.6 and so 13;
                    // Math.Round sends midpoints to the even number, so 12,500 ms gives 12.
                    float fDuration = (float)lDuration / 1000;
                    NorvaLix.Models.AdsDisplayReport adsReport = new NorvaLix.Models.AdsDisplayReport((String)mMetadata["content_uuid"], (String)mMetadata["content_name"], tsStartShowing, tsNow, (int)Math.Round(fDuration));
                    NorvaLix.Models.AdsDisplayReport.insert(adsReport);
                }
            }

            // A second delete attempt, made after the player is stopped and closed, for a
            // corrupted file that the failure handler did not remove.
            if (isFileCorrupted && File.Exists(filePath)) {
                try {
                    File.Delete(filePath);
                }
                catch (IOException io) {
                    io.StackTrace.ToString();
                }
            }
        }
    }
}
