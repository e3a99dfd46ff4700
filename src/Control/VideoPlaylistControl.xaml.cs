/*
 * Plays a list of cached local video files in a loop with the WPF MediaElement and reports how
 * long each one was shown. SetDataVideo builds path and metadata arrays with matching indexes from
 * a JSON program, keeping only entries whose src is in the download cache. RunVideoProgram sets
 * the player's Source to the current path and plays it. Media end, failure and a mouse press all
 * move on through nextVideo, which wraps back to the start. When the first entry has no file,
 * control goes back to the hosting SignageWindow.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Json;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using NorvaLix.Models;

namespace NorvaLix.Control
{
    public partial class VideoPlaylistControl : UserControl
    {
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VideoPlaylistControl));

        /// <summary>
        /// Maps src values to paths relative to NorvaLixConfig.LOCAL_DIRECTORY. It is supplied by
        /// the caller and dropped on unload.
        /// </summary>
        private Dictionary<string, string> cachedDownloadFile;

        private JsonObject[] mVideoMetadata = null;
        private JsonObject mMetadata;

        /// <summary>
        /// Holds a local path for each program position, with null for uncached or failed files. It
        /// must be set by SetDataVideo before any playback call.
        /// </summary>
        private string[] dataVideo = null;
        private int currentDataVideo = 0;
        /// <summary>
        /// A failed file waits here until the next RunVideoProgram deletes it. If the delete throws
        /// an IOException, the path is kept and the delete is tried again.
        /// </summary>
        private string fileWillBeDeleted = null;

        /// <summary>
        /// UTC milliseconds since 1970 at which the current showing began, or -1 once it has been
        /// reported.
        /// </summary>
        private long tsStartShowing = -1;
        private bool isWaitingToGetWindowForOpenMainWindow = false;

        public VideoPlaylistControl(Dictionary<string, string> cachedDownloadFile)
        {
            this.InitializeComponent();
            this.cachedDownloadFile = cachedDownloadFile;
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
            // A single left click does two things: the press skips to the next video, and the
            // release raises Click.
            myMediaElement.MouseDown += MyMediaElement_MouseDown;
            myMediaElement.Stretch = Stretch.UniformToFill;
            myMediaElement.MediaFailed += MyMediaElement_MediaFailed;

            this.Loaded += VideoPlaylistControl_Loaded;
        }

        private void MyMediaElement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            nextVideo();
        }

        private void VideoPlaylistControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isWaitingToGetWindowForOpenMainWindow)
                return;
            SignageWindow window = (SignageWindow)Window.GetWindow(this);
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
		
		/// <summary>
		/// Leaves null at each uncached position, so the indexes still match the program. With src
		/// values a, b and c where only a and c are cached, dataVideo becomes [pathA, null, pathC].
		/// </summary>
		public void SetDataVideo(JsonValue videoprogram) {
            mVideoMetadata = new JsonObject[videoprogram.Count];
            this.dataVideo = new string[videoprogram.Count];
            for (var i = 0; i < videoprogram.Count; i++) {
                if (!cachedDownloadFile.ContainsKey((string)videoprogram[i]["src"]))
                    continue;
                mVideoMetadata[i] = (JsonObject)videoprogram[i];
                this.dataVideo[i] = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[(string)videoprogram[i]["src"]];
                Console.WriteLine("URL: " + this.dataVideo[i]);
            }
        }

        public void RunVideoProgram()
        {
            // Converts local time to UTC epoch milliseconds by removing the local offset. At UTC-5
            // the value grows by 18,000,000 ms.
            tsStartShowing = (long)(System.DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds - (long)(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalMilliseconds;

            if (fileWillBeDeleted != null && File.Exists(fileWillBeDeleted))
            {
                System.Console.WriteLine(" *** DELETING FILE: " + fileWillBeDeleted);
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
            System.Console.WriteLine(" PLAYING HERE");
            // An index beyond the list leaves the current video as it is.
            if (currentDataVideo >= dataVideo.Length)
                return;
            if (dataVideo[currentDataVideo] == null)
            {
                // An uncached first entry hands control to the window. An uncached later entry is
                // skipped, and nextVideo calls back here for the following index.
                if (currentDataVideo == 0)
                {
                    SignageWindow window = (SignageWindow)Window.GetWindow(this);
                    // Not in a window yet: the Loaded handler opens the main window.
                    if (window == null)
                    {
                        isWaitingToGetWindowForOpenMainWindow = true;
                        return;
                    }
                    window.openMainWindow();
                }
                else
                    nextVideo();
            }
            else
            {
                System.Console.WriteLine("VIDEO AT : " + currentDataVideo + " IS : " + this.dataVideo[currentDataVideo]);
                // Setting Source loads the file, and Play starts it at once.
                myMediaElement.Source = new Uri(this.dataVideo[currentDataVideo], UriKind.Absolute);
                myMediaElement.Play();
            }
        }

        /// <summary>
        /// The failing file is marked for deletion and left out of the playlist as an uncached one
        /// is, and playback advances, so the error does not stop the loop.
        /// </summary>
        private void MyMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            MediaElement me = (MediaElement)sender;
            Console.WriteLine("DEBUG -> Sender: " + me.Source.ToString());
            Console.WriteLine("DEBUG -> MEDIA FAILED " + dataVideo[currentDataVideo] + " BECAUSE1: " + e.ErrorException.Message);
            fileWillBeDeleted = dataVideo[currentDataVideo];
            dataVideo[currentDataVideo] = null;
            nextVideo();
        }

        /// <summary>
        /// A non-transparent color is a hex string without the hash; "00FF00" gives "#00FF00",
        /// which is green.
        /// </summary>
        public void SetBackgroundColor(String color, String transparent)
        {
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
            // With UniformToFill the picture covers the control and the overflow is cropped, and
            // the alignment picks the part that stays in view. The keywords are case-sensitive.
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
                // Fill stretches the picture to the control's shape and leaves the alignment from
                // any earlier call.
                this.myMediaElement.Stretch = Stretch.Fill;
            }
            else
            {
                this.myMediaElement.Stretch = Stretch.Uniform;
            }
        }

        private void DoMediaEnded(object sender, RoutedEventArgs e)
        {

            // A report needs ads reporting on, metadata at this index and an open start time.
            if (NorvaLixConfig.isEnableAdsReport == 1 && mVideoMetadata != null && mVideoMetadata.Count() > currentDataVideo && tsStartShowing > -1)
            {
                long tsEndShowing = (long)(System.DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds - (long)(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).TotalMilliseconds;
                long diff_time = tsEndShowing - tsStartShowing;
                if (diff_time > 0)
                {
                    // The duration is in seconds, rounded half to even: 4500 ms gives 4, and 5500
                    // ms gives 6.
                    AdsDisplayReport adsReport = new AdsDisplayReport((String)mVideoMetadata[currentDataVideo]["content_uuid"], (String)mVideoMetadata[currentDataVideo]["content_name"], tsStartShowing, tsEndShowing, (int)Math.Round(diff_time / 1000f));
                    AdsDisplayReport.insert(adsReport);
                }
                tsStartShowing = -1;
            }
            nextVideo();
        }
        private void nextVideo()
        {

            currentDataVideo++;
            // Wraps past the end to index 0. A list of length 0 returns here without playing
            // anything.
            if (currentDataVideo >= dataVideo.Length)
            {
                if (dataVideo.Length == 0)
                {
                    return;
                }
                currentDataVideo = 0;
            }
            RunVideoProgram();
        }

        /// <summary>
        /// Handlers attach through AddHandler, so Click bubbles up like other routed events.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }
        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(NorvaLix.Control.VideoPlaylistControl.ClickEvent);
            this.RaiseEvent(newEventArgs);
        }
        private void OnClick()
        {
            this.RaiseClickEvent();
        }

        /// <summary>
        /// Stops and releases the player, and reports a showing still open at unload.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            myMediaElement.Stop();
            myMediaElement.Close();
            // Clearing Source leaves the player with no file.
            myMediaElement.Source = null;
            cachedDownloadFile = null;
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
    }
}
