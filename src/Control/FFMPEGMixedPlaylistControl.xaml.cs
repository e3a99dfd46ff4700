/*
 * Plays a looping playlist of images, videos (through the FFME media element) and web pages in one
 * WPF control, and logs how long each item was on screen. SetMixedMediaItems must run before
 * StartPlay: it keeps only images and videos whose files are cached, plus every website. nextMedia
 * is the single place that advances. It closes the display record of the item that was showing,
 * deletes a file a failed item marked, wraps the index, and hands the next item to playVideo,
 * playImage or playWebsite. Videos advance on the media-ended or failure handlers, while images
 * and websites advance on one-shot timers that marshal back to the UI thread. Unload stops the
 * timers, records the last item and releases the players.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using NorvaLix.Models;
using Unosquare.FFME.Common;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for FFMPEGMixedPlaylistControl.xaml
    /// </summary>
    public partial class FFMPEGMixedPlaylistControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered with Bubble routing, so once raised on this control it also travels up to its
        /// ancestors.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(FFMPEGMixedPlaylistControl));

        /// <summary>
        /// The filtered playlist of MixedMedia items; unplayable images and websites with bad
        /// addresses are removed from it during playback.
        /// </summary>
        private ArrayList mixedMediaItems;
        /// <summary>
        /// Index of the item on screen; StartPlay sets -1 so the first increment in nextMedia lands
        /// on 0.
        /// </summary>
        private int currentMediaIndex = 0;
        /// <summary>
        /// Maps an item's source to the cached file name; it is only read here.
        /// </summary>
        private Dictionary<string, string> cachedDownloadFile;
        private Timer imageSlideshowTimer;
        private Timer websiteTimer;
        /// <summary>
        /// Path of an item that failed to play, deleted at the next advance; it is cleared only
        /// when the delete succeeds.
        /// </summary>
        private string fileWillBeDeleted = null;
        private Timer checkVideoPlayingState;
        /// <summary>
        /// Start of the current item's display in Unix milliseconds (UTC); -1 means there is
        /// nothing to report yet.
        /// </summary>
        private long tsStartShowing = -1;

        public FFMPEGMixedPlaylistControl(Dictionary<string, string> cachedDownloadFile)
        {
            this.InitializeComponent();
            this.cachedDownloadFile = cachedDownloadFile;
            // The preview (tunnelling) event runs before child elements handle the release, so a
            // click over the video or image still raises Click.
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
            myVideo.Stretch = Stretch.UniformToFill;
            myImage.Stretch = Stretch.UniformToFill;
            // Both stay hidden until nextMedia shows the first item.
            myImage.Visibility = Visibility.Collapsed;
            myVideo.Visibility = Visibility.Collapsed;
            this.myVideo.MediaReady += this.MyMediaElement_MediaReady;
            this.myVideo.MediaFailed += this.MyMediaElement_MediaFailed1;

            // PROBLEMATIK FFME, jadi video kebuntu, uda stop tapi ga lanjut ke slot berikutnya
            checkVideoPlayingState = new Timer();
            checkVideoPlayingState.Elapsed += CheckVideoPlayingState_Elapsed;
            checkVideoPlayingState.Interval = 500;
            // Runs from construction until Unload; ticks before playback do nothing because the
            // video is not visible yet.
            checkVideoPlayingState.Enabled = true;

            this.myWebBrowser.Visibility = Visibility.Collapsed;
            this.myWebBrowser.LoadCompleted += MyWebBrowser_LoadCompleted;
        }

        private void MyWebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Document exists only after a navigation, so SetSilent can reach the browser object at
        /// this point and not before.
        /// </summary>
        public void OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            SetSilent(this.myWebBrowser, true); // make it silent
        }

        /// <summary>
        /// Runs every 500 ms on a timer thread and checks on the UI thread, through the Dispatcher:
        /// if a visible video is open but not playing, it calls Play again so playback does not
        /// stall without reaching MediaEnded.
        /// </summary>
        private void CheckVideoPlayingState_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (myVideo.Visibility == Visibility.Visible)
                {
                    if (!myVideo.IsPlaying && myVideo.IsOpen)
                    {
                        myVideo.Play();
                    }
                }
            });
        }

        /// <summary>
        /// Marks the failing video's file for deletion and moves on; nextMedia deletes it before
        /// the next item opens.
        /// </summary>
        private void MyMediaElement_MediaFailed1(object sender, MediaFailedEventArgs e)
        {
            MixedMedia mixedMediaItem = (MixedMedia)mixedMediaItems[currentMediaIndex];
            fileWillBeDeleted = mixedMediaItem.localSource;
            nextMedia();
        }

        /// <summary>
        /// Starts playback once FFME reports the media ready, if the Play call in playVideo did not
        /// already start it.
        /// </summary>
        private void MyMediaElement_MediaReady(object sender, EventArgs e)
        {
            if (myVideo.IsPlaying)
            {
                Console.WriteLine("IS PLAYING");
            }
            else
            {
                Console.WriteLine("IS NOT PLAYING");
                myVideo.Play();
            }
        }

        private void DoMediaEnded(object sender, RoutedEventArgs e)
        {
            nextMedia();
        }

        private void myMediaElement_MediaEnded(object sender, EventArgs e)
        {
            nextMedia();
        }

        /// <summary>
        /// With -1, the increment makes the index 0 and shownMediaIndex is -1, so no report is
        /// written for a previous item.
        /// </summary>
        public void StartPlay()
        {
            currentMediaIndex = -1;
            nextMedia();
        }

        /// <summary>
        /// Builds a new list rather than changing the caller's: images and videos are kept only
        /// when their source is in the cache, websites are always kept without a localSource, and
        /// any other type is dropped.
        /// </summary>
        public void SetMixedMediaItems(ArrayList mixedMediaItems)
        {
            this.mixedMediaItems = new ArrayList();

            for (int i = 0; i < mixedMediaItems.Count; i++)
            {
                MixedMedia mixedMediaItem = (MixedMedia)mixedMediaItems[i];
                string source = null;
                if (mixedMediaItem.type == "image")
                {
                    source = mixedMediaItem.source;
                }
                else if (mixedMediaItem.type == "video")
                {
                    source = mixedMediaItem.source;
                }
                else if (mixedMediaItem.type == "website")
                {
                    this.mixedMediaItems.Add(mixedMediaItem);
                }

                // add only if file already in cached folder
                if (source == null || !cachedDownloadFile.ContainsKey(source)) continue;
                // The cache maps a source to a file name relative to
                // NorvaLixConfig.LOCAL_DIRECTORY. Players use localSource, never the remote
                // source.
                mixedMediaItem.localSource = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[source];
                this.mixedMediaItems.Add(mixedMediaItem);
            }
        }

        /// <summary>
        /// Same handling as MyMediaElement_MediaFailed1, for the ExceptionRoutedEventArgs
        /// signature.
        /// </summary>
        private void MyMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            MixedMedia mixedMediaItem = (MixedMedia)mixedMediaItems[currentMediaIndex];
            fileWillBeDeleted = mixedMediaItem.localSource;
            // lanjut
            nextMedia();
        }

        /// <summary>
        /// Order matters: increment, report the item just shown, restart timing, wrap, delete a
        /// marked file, then show the new item. Example with three items while index 2 is showing:
        /// the index becomes 3, item 2 is reported, and the index wraps to 0.
        /// </summary>
        private void nextMedia()
        {
            currentMediaIndex++;
            if (currentMediaIndex >= mixedMediaItems.Count)
            {
                // An empty playlist stops here with nothing shown, and the index is left past the
                // end.
                if (mixedMediaItems.Count <= 0) return;
            }

            // close the state
            int shownMediaIndex = currentMediaIndex - 1;
            // shownMediaIndex is the item being left; after a wrap it is Count-1, the last item,
            // because the wrap below happens after this report.
            if(shownMediaIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > shownMediaIndex && tsStartShowing > -1)
            {
                // Local time since 1970 minus the local UTC offset gives UTC Unix milliseconds;
                // for example, at UTC+7, 07:00 local on 1 Jan 1970 gives 25,200,000 − 25,200,000 =
                // 0.
                long tsEndShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
                long difftime = tsEndShowing - tsStartShowing;
                if(difftime > 0)
                {
                    MixedMedia shownMediaItem = (MixedMedia)mixedMediaItems[shownMediaIndex];
                    // The duration is rounded to whole seconds: 1,400 ms gives 1, and 3,500 ms
                    // gives 4.
                    AdsDisplayReport adsDisplayReport = new AdsDisplayReport(shownMediaItem.content_uuid, shownMediaItem.content_name, tsStartShowing, tsEndShowing, (int)Math.Round(difftime / 1000f));
                    AdsDisplayReport.insert(adsDisplayReport);
                }
            }

            // start state baru
            tsStartShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);

            // Wrapping happens only after the report, so the last item is reported with its own
            // index.
            if (currentMediaIndex >= mixedMediaItems.Count)
            {
                currentMediaIndex = 0;
            }
            // tiap slide show selesai akan mencoba buang file yg tidak dapat diproses
            if (fileWillBeDeleted != null && File.Exists(fileWillBeDeleted))
            {
                // An IOException leaves the path marked, so the delete is tried again at the next
                // advance.
                try
                {
                    File.Delete(fileWillBeDeleted);
                    fileWillBeDeleted = null;
                }
                catch (IOException e)
                {
                    e.StackTrace.ToString();
                }
            }

            // An item whose type is none of the three shows nothing and starts no timer, so
            // playback waits there.
            MixedMedia mixedMediaItem = (MixedMedia)mixedMediaItems[currentMediaIndex];
            if (mixedMediaItem.type == "video")
            {
                Console.WriteLine("ON SLIDESHOW END NEXT IS SHOW VIDEO");
                playVideo(mixedMediaItem);
            }
            else
            {
                if (mixedMediaItem.type == "image")
                {
                    playImage(mixedMediaItem);
                }
                else if (mixedMediaItem.type == "website")
                {
                    playWebsite(mixedMediaItem);
                }
            }
        }

        /// <summary>
        /// localSource must be an absolute path for this Uri; a video leaves the screen only
        /// through a media-ended or failure handler.
        /// </summary>
        private void playVideo(MixedMedia mixedMediaItem)
        {
            myVideo.Open(new Uri(mixedMediaItem.localSource, UriKind.Absolute));
            myVideo.Play();
            myVideo.Visibility = Visibility.Visible;
            myImage.Visibility = Visibility.Collapsed;
            myImage.Source = null;
            // Blanking the browser stops any page still loaded from a previous website item.
            myWebBrowser.Navigate("about:blank");
            myWebBrowser.Visibility = Visibility.Collapsed;
        }

        private void playImage(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT IMAGE");
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                Console.WriteLine(" - SOURCE: " + mixedMediaItem.source);
                Console.WriteLine(" - LOCAL SOURCE: " + mixedMediaItem.localSource);
                Console.WriteLine(" - SLIDESHOW DURATION: " + mixedMediaItem.image_slide_time.ToString());
                bitmap.UriSource = new Uri(mixedMediaItem.localSource, UriKind.Absolute);
                bitmap.EndInit();
                myImage.Source = bitmap;

                // Seconds to milliseconds: an image_slide_time of 10 gives a 10,000 ms one-shot
                // timer, which replaces the field for each image.
                imageSlideshowTimer = new System.Timers.Timer(mixedMediaItem.image_slide_time * 1000);
                imageSlideshowTimer.Elapsed += OnSlideshowEnd;
                imageSlideshowTimer.AutoReset = false;
                imageSlideshowTimer.Enabled = true;

                myImage.Visibility = Visibility.Visible;
                myVideo.Visibility = Visibility.Collapsed;
                myVideo.Stop();
                myVideo.Close();
                myWebBrowser.Navigate("about:blank");
                myWebBrowser.Visibility = Visibility.Collapsed;
                Console.WriteLine(" - REACH HERE");
            }
            catch (NotSupportedException e)
            {
                // The decode failure is raised before the timer is created, so no slideshow timer
                // runs for this image.
                GC.Collect();
                GC.WaitForPendingFinalizers(); // To free the locked resource
                myImage.Source = null;
                try
                {
                    fileWillBeDeleted = mixedMediaItem.localSource;
                }
                catch (IOException ie)
                {
                    ie.StackTrace.ToString();
                }
                e.StackTrace.ToString();
                // An image that cannot be decoded is left out of the playlist, as its file is
                // deleted, and skipped at once instead of waiting for its slide time.
                mixedMediaItems.RemoveAt(currentMediaIndex);
                // The next increment returns to the same slot, which now holds the following item.
                // For [A,B,C] with B failing at index 1, the list becomes [A,C], the index becomes
                // 0 and then 1, and C is shown. If the only item fails, the list empties and
                // nextMedia returns without showing anything.
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                nextMedia(); // lanjut
            }
        }

        private void playWebsite(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT WEBSITE");
            try
            {
                Console.WriteLine("SOURCE: " + mixedMediaItem.source);
                // Websites load their remote source directly; no cached file is used.
                Uri uriGoTo = new Uri(mixedMediaItem.source, UriKind.Absolute);
                myWebBrowser.Navigate(uriGoTo);

                // website_time is in seconds, so 30 gives a 30,000 ms one-shot timer.
                websiteTimer = new System.Timers.Timer(mixedMediaItem.website_time * 1000);
                websiteTimer.Elapsed += OnWebsiteEnd;
                websiteTimer.AutoReset = false;
                websiteTimer.Enabled = true;

                myWebBrowser.Visibility = Visibility.Visible;
                myImage.Visibility = Visibility.Collapsed;
                myImage.Source = null;
                myVideo.Visibility = Visibility.Collapsed;
                myVideo.Stop();
                myVideo.Close();
                Console.WriteLine(" - REACH HERE");
            }
            catch (NotSupportedException e)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers(); // To free the locked resource
                myImage.Source = null;
                try
                {
                    fileWillBeDeleted = mixedMediaItem.localSource;
                }
                catch (IOException ie)
                {
                    ie.StackTrace.ToString();
                }
                e.StackTrace.ToString();
                // Unlike the UriFormatException path, this item stays in the playlist and will be
                // tried again on the next pass.
                nextMedia(); // lanjut
            }
            catch (UriFormatException e)
            {
                // An address that is not an absolute URI is left out of the playlist.
                e.StackTrace.ToString();
                // Same index trace as in playImage: the following item moves into this slot and
                // the decrement makes nextMedia land on it.
                mixedMediaItems.RemoveAt(currentMediaIndex);
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                nextMedia(); // lanjut
            }
        }

        public void SetIsMuted(bool isMuted)
        {
            myVideo.IsMuted = isMuted;
        }

        /// <summary>
        /// The outer check avoids dispatching after Unload has cleared the field. The inner check
        /// covers Unload running between the two checks. Clearing the field before nextMedia means
        /// a later tick cannot advance twice.
        /// </summary>
        private void OnSlideshowEnd(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("ON SLIDESHOW END");
            if (imageSlideshowTimer != null)
            {
                Dispatcher.Invoke(() =>
                {
                    if (imageSlideshowTimer == null) return;
                    imageSlideshowTimer.Stop();
                    imageSlideshowTimer = null;
                    nextMedia(); // lanjut
                });
            }
        }

        private void OnWebsiteEnd(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("ON WEBSITE END");
            // Navigating to about:blank stops the page before the next item is shown. Unload
            // clears the field, so a callback queued before it does nothing.
            Dispatcher.Invoke(() =>
            {
                if (websiteTimer == null) return;
                myWebBrowser.Navigate("about:blank");
                myWebBrowser.Visibility = Visibility.Collapsed;
                nextMedia(); // lanjut
            });
        }

        /// <summary>
        /// color is hex without the leading '#': "FF0000" becomes "#FF0000", red. A value
        /// BrushConverter cannot parse makes ConvertFrom throw.
        /// </summary>
        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                return;
            }

            // konversi color hex
            BrushConverter bc = new BrushConverter();
            this.Background = (Brush)bc.ConvertFrom("#" + color);
        }

        /// <summary>
        /// crop must not be null. "center" fills and crops around the middle, "stretch" distorts to
        /// fill, and any other value fits the whole picture inside the control.
        /// </summary>
        public void Crop(string crop)
        {
            if (crop.Equals("center"))
            {
                myVideo.Stretch = Stretch.UniformToFill;
                myImage.Stretch = Stretch.UniformToFill;
                myVideo.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                myVideo.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            }
            else if (crop.Equals("stretch"))
            {
                myVideo.Stretch = Stretch.Fill;
                myImage.Stretch = Stretch.Fill;
            }
            else
            {
                myVideo.Stretch = Stretch.Uniform;
                myImage.Stretch = Stretch.Uniform;
            }
        }

        /// <summary>
        /// CLR wrapper so code can subscribe with += like a normal event.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FFMPEGMixedPlaylistControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        private void OnClick()
        {
            RaiseClickEvent();
        }

        /// <summary>
        /// The playback checker is stopped first, so it cannot call Play on the video being closed
        /// below.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (checkVideoPlayingState != null)
            {
                checkVideoPlayingState.Stop();
                checkVideoPlayingState.Dispose();
                checkVideoPlayingState.Enabled = false;
            }
            myVideo.Stop();
            myVideo.Close();
            myImage.Source = null;

            // No advance happens here, so the item on screen is currentMediaIndex itself, not the
            // index minus one.
            if(currentMediaIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > currentMediaIndex && tsStartShowing > -1)
            {
                long tsEndShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
                long difftime = tsEndShowing - tsStartShowing;
                if (difftime > 0)
                {
                    MixedMedia mixedMediaItem = (MixedMedia)mixedMediaItems[currentMediaIndex];
                    AdsDisplayReport adsDisplayReport = new AdsDisplayReport(mixedMediaItem.content_uuid, mixedMediaItem.content_name, tsStartShowing, tsEndShowing, (int)Math.Round(difftime / 1000f));
                    AdsDisplayReport.insert(adsDisplayReport);
                }
            }

            myWebBrowser.Navigate("about:blank");
            myWebBrowser.Dispose();
            // Clearing the timer fields makes any OnSlideshowEnd or OnWebsiteEnd callback already
            // queued return without advancing.
            if (imageSlideshowTimer != null)
            {
                imageSlideshowTimer.Stop();
                imageSlideshowTimer = null;
            }
            if (websiteTimer != null)
            {
                websiteTimer.Stop();
                websiteTimer = null;
            }
        }
        /// <summary>
        /// Throws ArgumentNullException when browser is null.
        /// </summary>
        public static void SetSilent(System.Windows.Controls.WebBrowser browser, bool silent)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            // Before any page has loaded, Document is null and the call does nothing.
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // The Silent property of the browser object suppresses its dialog boxes, such
                    // as script error prompts; it is set through late-bound IDispatch because no
                    // IWebBrowser2 interface is declared here.
                    webBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        /// <summary>
        /// COM IServiceProvider declared locally so a browser service can be requested from the
        /// document object.
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            /// <summary>
            /// PreserveSig returns the HRESULT instead of throwing; SetSilent ignores it and checks
            /// ppvObject for null instead.
            /// </summary>
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }
    }
}
