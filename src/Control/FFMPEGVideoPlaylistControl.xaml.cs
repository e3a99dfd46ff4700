/*
 * Plays a list of cached local video files in a loop with the FFME player and reports how long
 * each one was shown. SetDataVideo turns a JSON program into two arrays with matching indexes, one
 * of paths and one of metadata, and keeps only entries whose src is in the shared download cache.
 * RunVideoProgram opens the entry at currentDataVideo, and the ready, ended and failed handlers
 * move that index on through nextVideo, which wraps back to the start. A half-second timer
 * restarts playback whenever open media is not playing. When the first entry has no file, control
 * goes back to the hosting SignageWindow instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Json;
using System.Linq;
using System.Timers;
using System.Windows;
using NorvaLix.Models;
using System.Windows.Media;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace NorvaLix.Control {
    public partial class FFMPEGVideoPlaylistControl : UserControl
    {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FFMPEGVideoPlaylistControl));

        /// <summary>
        /// Maps a program entry's src to a path under NorvaLixConfig.LOCAL_DIRECTORY. The caller
        /// supplies it, this class only reads it, and the unload handler drops the reference.
        /// </summary>
        private Dictionary<string, string> cachedDownloadFile;

        /// <summary>
        /// Has the same length and indexes as dataVideo. An entry stays null when its src is not
        /// cached.
        /// </summary>
        private JsonObject[] mVideoMetadata = null;
        private JsonObject mMetadata;

        /// <summary>
        /// Holds a full local path for each program position, or null where the file is not cached
        /// or has failed. It is null until SetDataVideo runs, so RunVideoProgram and nextVideo need
        /// that call first.
        /// </summary>
        private string[] dataVideo = null;
        private int currentDataVideo = 0;
        private Timer checkVideoPlayingState;
        /// <summary>
        /// Path of the last file that failed to play. It is deleted at the start of the next
        /// RunVideoProgram, and it stays set if that delete throws an IOException, so the delete is
        /// tried again on the run after.
        /// </summary>
        private string fileWillBeDeleted = null;

        /// <summary>
        /// Start of the current showing in UTC milliseconds since 1970, or -1 when no showing is
        /// open for an ads report.
        /// </summary>
        private long tsStartShowing = -1;
        /// <summary>
        /// Set when the first entry is uncached and the control has no window yet, so the Loaded
        /// handler can finish handing control back.
        /// </summary>
        private bool isWaitingToGetWindowForOpenMainWindow = false;

        public FFMPEGVideoPlaylistControl(Dictionary<string, string> cachedDownloadFile)
        {
            this.InitializeComponent();
            this.cachedDownloadFile = cachedDownloadFile;
            // The preview left-button-up event reaches this control before its children, so
            // releasing the button anywhere over the video raises Click.
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
            myMediaElement.Stretch = Stretch.UniformToFill;
            myMediaElement.MediaReady += MyMediaElement_MediaReady;

            myMediaElement.MediaFailed += MyMediaElement_MediaFailed1;

            checkVideoPlayingState = new System.Timers.Timer();
            checkVideoPlayingState.Elapsed += CheckVideoPlayingState_Elapsed;
            // Sets the restart check to twice a second; the timer runs until the control unloads.
            checkVideoPlayingState.Interval = 500;
            checkVideoPlayingState.Enabled = true;

            this.Loaded += FFMPEGVideoPlaylistControl_Loaded;
        }

        /// <summary>
        /// Only acts while media is open, so it never starts anything between Stop and the next
        /// Open. The element is read on the UI thread, through the Dispatcher.
        /// </summary>
        private void CheckVideoPlayingState_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (!myMediaElement.IsPlaying && myMediaElement.IsOpen)
                {
                    myMediaElement.Play();
                }
            });
        }

        /// <summary>
        /// The flag is set when the first video is not cached before the control is in a window.
        /// </summary>
        private void FFMPEGVideoPlaylistControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isWaitingToGetWindowForOpenMainWindow)
                return;
            SignageWindow window= (SignageWindow) Window.GetWindow(this);
            window.openMainWindow();
        }

        public void setMetadata(JsonObject metadata)
        {
            this.mMetadata = metadata;
        }

        public void SetIsMuted(bool isMuted)
        {
 
            myMediaElement.IsMuted = isMuted;

        }
		
		public void SetDataVideo(JsonValue videoprogram) {
            mVideoMetadata = new JsonObject[videoprogram.Count];
            this.dataVideo = new string[videoprogram.Count];
            // Indexes follow the program positions. For a three-entry program whose second src is
            // not cached, dataVideo becomes [path0, null, path2] and mVideoMetadata keeps a null
            // at 1.
            for (var i = 0; i < videoprogram.Count; i++)
            {
                if (!cachedDownloadFile.ContainsKey((string)videoprogram[i]["src"]))
                    continue;
                mVideoMetadata[i] = (JsonObject)videoprogram[i];
                this.dataVideo[i] = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[(string)videoprogram[i]["src"]];
                Console.WriteLine("URL: " + this.dataVideo[i]);
            }
        }

        public void RunVideoProgram()
        {
            // DateTime.Now minus the epoch gives local-clock milliseconds, and subtracting the
            // local UTC offset turns that into UTC. At UTC+7, a local 15:00 becomes 08:00 UTC,
            // which is 25,200,000 ms less.
            tsStartShowing = (long)(System.DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds - (long)(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalMilliseconds;
            // The failed file is no longer open here, since the player has moved on to another
            // entry or is about to be stopped.
            if (fileWillBeDeleted != null && File.Exists(fileWillBeDeleted))
            {
                try
                {
                    File.Delete(fileWillBeDeleted);
                    fileWillBeDeleted = null;
                }
                catch (IOException iox)
                {
                    iox.StackTrace.ToString();
                }
            }
            // An index past the end does nothing and leaves the player as it is.
            if (currentDataVideo < dataVideo.Length)
            {
				if (dataVideo[currentDataVideo] == null) {
                    // If the first entry is uncached, there is nothing to start the loop from, so
                    // the window's main view takes over. A gap later in the list is skipped
                    // through nextVideo, which calls back into this method.
                    if (currentDataVideo==0)
                    {
						SignageWindow window = (SignageWindow) Window.GetWindow(this);
						// Until the control is in a window there is nothing to hand control back
						// to: the Loaded handler does it then.
						if (window == null){
							isWaitingToGetWindowForOpenMainWindow = true;
							return;
						}
						window.openMainWindow();
                    }
                    else
                        nextVideo();
				} else {

                    Console.WriteLine("PLAYING : " + this.dataVideo[currentDataVideo]);
                    // Stops the previous media before opening the next one. Opening does not start
                    // playback; MediaReady and the timer do that.
                    myMediaElement.Stop();
                    
                    myMediaElement.Open(new Uri(this.dataVideo[currentDataVideo], UriKind.Absolute));
                }
            }
        }

        private void MyMediaElement_MediaReady(object sender, EventArgs e)
        {
            Console.WriteLine("MEDIA IS READY FOR INDEX: " + this.currentDataVideo);
            // Starts the newly opened media unless it is already playing.
            if (myMediaElement.IsPlaying)
            {
                Console.WriteLine("IS PLAYING");
            }
            else
            {
                Console.WriteLine("IS NOT PLAYING");
                myMediaElement.Play();
            }
        }

        /// <summary>
        /// Wired to the player's failure event. The failing path is marked for deletion and left
        /// out of the playlist as an uncached one is, and playback moves on, so a broken file is
        /// deleted on the next run and not played again.
        /// </summary>
        private void MyMediaElement_MediaFailed1(object sender, MediaFailedEventArgs e)
        {
            Console.WriteLine("DEBUG -> MEDIA FAILED " + dataVideo[currentDataVideo] + " BECAUSE: " + e.ErrorException.Message);
            fileWillBeDeleted = dataVideo[currentDataVideo];
            dataVideo[currentDataVideo] = null;
            nextVideo();
        }

        /// <summary>
        /// Does the same steps as the FFME failure handler, but takes the WPF
        /// ExceptionRoutedEventArgs signature.
        /// </summary>
        private void MyMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Console.WriteLine("DEBUG -> MEDIA FAILED " + dataVideo[currentDataVideo] + " BECAUSE: " + e.ErrorException.Message);
            fileWillBeDeleted = dataVideo[currentDataVideo];
            dataVideo[currentDataVideo] = null;
            nextVideo();
        }

        public void SetBackgroundColor(String color, String transparent)
        {
            // Only the exact string "transparent" clears the background. Otherwise color is a hex
            // value without the hash, for example "FF0000" becomes "#FF0000", which is red.
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                BrushConverter bc = new BrushConverter();
                this.Background = (Brush)bc.ConvertFrom("#" + color);
            }
        }

        public void Crop(String crop)
        {
            // UniformToFill fills the control and cuts off the overflow, and the alignment chooses
            // which corner or centre stays visible. The keywords are case-sensitive.
            if (crop.Equals("topleft"))
            {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Top;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else if (crop.Equals("topright"))
            {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Top;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if (crop.Equals("bottomright"))
            {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Bottom;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Right;
            }
            else if (crop.Equals("bottomleft"))
            {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Bottom;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Left;
            }
            else if (crop.Equals("center"))
            {
                this.myMediaElement.Stretch = Stretch.UniformToFill;
                this.myMediaElement.VerticalAlignment = VerticalAlignment.Center;
                this.myMediaElement.HorizontalAlignment = HorizontalAlignment.Center;
            }
            else if (crop.Equals("stretch"))
            {
                // Fill distorts the picture to the control's shape and keeps whatever alignment an
                // earlier call set.
                this.myMediaElement.Stretch = Stretch.Fill;
            }
            else
            {
                // Any other keyword letterboxes the whole frame.
                this.myMediaElement.Stretch = Stretch.Uniform;
            }
        }

        private void DoMediaEnded(object sender, RoutedEventArgs e)
        {

            // Reports only when ads reporting is on, the metadata covers the current index and a
            // start time is still open.
            if (NorvaLixConfig.isEnableAdsReport == 1 && mVideoMetadata != null && mVideoMetadata.Count() > currentDataVideo && tsStartShowing > -1)
            {
                long tsEndShowing = (long) (System.DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds - (long)(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalMilliseconds;
                long diff_time = tsEndShowing - tsStartShowing;
                if (diff_time > 0)
                {
                    // The duration is rounded to whole seconds with Math.Round, which rounds
                    // halves to even: 2600 ms gives 3, and 2500 ms gives 2.
                    AdsDisplayReport adsReport = new AdsDisplayReport((String)mVideoMetadata[currentDataVideo]["content_uuid"], (String)mVideoMetadata[currentDataVideo]["content_name"], tsStartShowing, tsEndShowing, (int)Math.Round(diff_time / 1000f));
                    AdsDisplayReport.insert(adsReport);
                }
                // Closes the showing so the same one is never reported twice.
                tsStartShowing = -1;
            }
            nextVideo();
        }
        private void nextVideo()
        {
            currentDataVideo++;
            // An empty playlist stops here. Wrapping to 0 would otherwise call RunVideoProgram
            // with nothing to play.
            if (currentDataVideo >= dataVideo.Length && dataVideo.Length == 0)
            {
                return;
            }
            // Wraps back to the start. With three entries, index 2 moves to 3 and then to 0, so
            // the loop never ends on its own.
            if (currentDataVideo >= dataVideo.Length)
            {
                currentDataVideo = 0;
            }
            RunVideoProgram();
        }

        /// <summary>
        /// A bubbling routed event, so parent elements can handle a click on the video.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }
        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FFMPEGVideoPlaylistControl.ClickEvent);
            this.RaiseEvent(newEventArgs);
        }
        private void OnClick()
        {
            this.RaiseClickEvent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the timer first, so it cannot call Play on the player after it is closed
            // below.
            if (checkVideoPlayingState != null)
            {
                checkVideoPlayingState.Stop();
                checkVideoPlayingState.Dispose();
                checkVideoPlayingState.Enabled = false;
            }
            myMediaElement.Stop();
            myMediaElement.Close();
            cachedDownloadFile = null;
            // Reports a showing that was still running when the control unloaded, using the same
            // rules as at media end.
            if (NorvaLixConfig.isEnableAdsReport == 1 && mVideoMetadata != null && mVideoMetadata.Count() > currentDataVideo && tsStartShowing > -1)
            {
                long tsEndShowing = (long)(System.DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds - (long)(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalMilliseconds;
                long diff_time = tsEndShowing - tsStartShowing;
                if (diff_time > 0)
                {
                    AdsDisplayReport adsReport = new AdsDisplayReport((String)mVideoMetadata[currentDataVideo]["content_uuid"], (String)mVideoMetadata[currentDataVideo]["content_name"], tsStartShowing, tsEndShowing, (int)Math.Round(diff_time / 1000f));
                    AdsDisplayReport.insert(adsReport);
                }
                tsStartShowing = -1;
            }
        }

        /// <summary>
        /// Runs when the player reaches the end of the media. It reports and advances in the same
        /// way as DoMediaEnded.
        /// </summary>
        private void myMediaElement_MediaEnded(object sender, EventArgs e)
        {
            if (NorvaLixConfig.isEnableAdsReport == 1 && mVideoMetadata != null && mVideoMetadata.Count() > currentDataVideo && tsStartShowing > -1)
            {
                long tsEndShowing = (long)(System.DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds - (long)(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalMilliseconds;
                long diff_time = tsEndShowing - tsStartShowing;
                if (diff_time > 0)
                {
                    AdsDisplayReport adsReport = new AdsDisplayReport((String)mVideoMetadata[currentDataVideo]["content_uuid"], (String)mVideoMetadata[currentDataVideo]["content_name"], tsStartShowing, tsEndShowing, (int)Math.Round(diff_time / 1000f));                    
                    AdsDisplayReport.insert(adsReport);
                }
                tsStartShowing = -1;
            }
            nextVideo();
        }
    }
}
