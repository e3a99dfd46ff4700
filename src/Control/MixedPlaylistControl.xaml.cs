/*
 * Plays a looping playlist of videos, images and web pages, showing one item at a time in three
 * overlaid elements and hiding the other two. SetMixedMediaItems filters the input and resolves
 * image and video sources to local files through the cache dictionary, and StartPlay then begins
 * at the first item. nextMedia is the single step that every ending, failure and timer calls: it
 * reports how long the previous item was shown, wraps the index, deletes a file flagged as broken,
 * and dispatches by type. The index, the start timestamp and the pending file to delete are shared
 * across all these calls.
 */
using NorvaLix.Models;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using static System.Net.WebRequestMethods;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for MixedPlaylistControl.xaml
    /// </summary>
    public partial class MixedPlaylistControl : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// A bubbling routed event named "Click", raised whenever the left mouse button is released
        /// anywhere over the control.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MixedPlaylistControl));

        /// <summary>
        /// The filtered playlist of MixedMedia items. It stays null until SetMixedMediaItems runs,
        /// and nextMedia reads it without a null check.
        /// </summary>
        ArrayList mixedMediaItems;
        
        /// <summary>
        /// Index of the item on screen. StartPlay sets it to -1 so that the first increment in
        /// nextMedia lands on 0.
        /// </summary>
        int currentMediaIndex = 0;
        /// <summary>
        /// Maps a media source to a local file name, which is appended to
        /// NorvaLixConfig.LOCAL_DIRECTORY to build the path that is played.
        /// </summary>
        Dictionary<string, string> cachedDownloadFile;

        /// <summary>
        /// Path of a file that failed to load. It is deleted at the start of a later nextMedia
        /// call, once the element that used it has moved on, and stays set until a delete succeeds.
        /// </summary>
        string fileWillBeDeleted = null;
        /// <summary>
        /// Start time of the current item in Unix milliseconds. -1 means there is nothing to report
        /// when the item ends.
        /// </summary>
        long tsStartShowing = -1;
        
        /// <summary>
        /// Each of these one-shot timers is recreated for every image or website shown, and the
        /// field always holds the latest one.
        /// </summary>
        System.Timers.Timer imageSlideshowTimer;
        System.Timers.Timer websiteTimer;

        public MixedPlaylistControl(Dictionary<string, string> cachedDownloadFile)
        {
            
            InitializeComponent();
            // The caller's dictionary is stored by reference, so entries added to it later are
            // seen by SetMixedMediaItems.
            this.cachedDownloadFile = cachedDownloadFile;

            PreviewMouseLeftButtonUp += (sender, args) => OnClick();
            myVideo.Stretch = Stretch.UniformToFill;
            myImage.Stretch = Stretch.UniformToFill;


            // Make sure all hidden
            myImage.Visibility = Visibility.Hidden;
            myVideo.Visibility = Visibility.Hidden;
            // Web browser
            myWebBrowser.Visibility = Visibility.Hidden;
            
            // The handler attached here has an empty body.
            myWebBrowser.LoadCompleted += MyWebBrowser_LoadCompleted;
        }

        private void DoMediaEnded(object sender, RoutedEventArgs e)
        {
            nextMedia();
        }

        private void MyWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
        }

        public void OnNavigated(object sender, NavigationEventArgs e)
        {
            // Turns off script error dialogs for the page just loaded. This needs a loaded
            // document, which is why it runs after navigation.
            SetSilent(myWebBrowser, true);
        }

        public void StartPlay()
        {
            // With the index at -1, the shownIndex check in nextMedia is -1, so no report is
            // written for a previous item.
            currentMediaIndex = -1;
            nextMedia();
        }

        public void SetMixedMediaItems(ArrayList mixedMediaItems)
        {
            // cek file yang gak ada
            this.mixedMediaItems = new ArrayList();
            // Images and videos are kept only when their source has an entry in the cache.
            // Websites are kept as they are, and items of any other type leave sourceName null and
            // are dropped. For example, a video whose source is not a cache key never reaches the
            // playlist.
            for(int idx = 0; idx < mixedMediaItems.Count; idx++)
            {
                MixedMedia currentMixedMedia = (MixedMedia)mixedMediaItems[idx];
                string sourceName = null;
                // khusus image nya aja yang di cek fisik
                if(currentMixedMedia.type == "image")
                {
                    sourceName = currentMixedMedia.source;
                }
                else if(currentMixedMedia.type == "video")
                {
                    sourceName = currentMixedMedia.source;
                }
                else if (currentMixedMedia.type == "website")
                {
                    this.mixedMediaItems.Add(currentMixedMedia);
                    continue;
                }

                // kalo sourceName null, skip
                if (sourceName == null) continue;
                // kalo key gak ada nya di cachedDownloadFile, skip
                if (cachedDownloadFile.ContainsKey(sourceName) == false) continue;
                
                // set the local source
                currentMixedMedia.localSource = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[sourceName];
                this.mixedMediaItems.Add(currentMixedMedia);
                
            }
        }

        /// <summary>
        /// Handles a video that cannot be played. The path is flagged for deletion, but the item
        /// stays in the playlist, unlike an image that fails to decode.
        /// </summary>
        private void MyMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            MixedMedia currentMixedMedia = (MixedMedia)mixedMediaItems[currentMediaIndex];

            // video ini akan di delete
            fileWillBeDeleted = currentMixedMedia.localSource;

            nextMedia();
        }
        

        /// <summary>
        /// Advances to the next item. Every path that ends an item (video end, video failure, a
        /// timer firing, or a skipped item) comes back here.
        /// </summary>
        void nextMedia()
        {
            // Media Next
            currentMediaIndex++;
            // After the increment the index is at least 0, so this returns only when the playlist
            // is empty.
            if (currentMediaIndex >= mixedMediaItems.Count && mixedMediaItems.Count <= 0) return;

            // Create the report of the media shown before
            int shownIndex = currentMediaIndex - 1;
            // Reports the item that just ended. When the index runs past the end, for example from
            // 2 to 3 with three items, shownIndex is 2, so the last item is reported before the
            // wrap to 0.
            if (shownIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > shownIndex && tsStartShowing > -1)
            {
                // Milliseconds since 1970 on the local clock, minus the local UTC offset. This
                // gives a UTC epoch time: 14:00 local at UTC+7 becomes the epoch value of 07:00
                // UTC.
                long tsEndShow = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
                long duration = tsEndShow - tsStartShowing;
                if (duration > 0)
                {
                    MixedMedia mm = (MixedMedia)mixedMediaItems[shownIndex];
                    // The duration is rounded to whole seconds, so 7499 ms gives 7 and 12600 ms
                    // gives 13.
                    AdsDisplayReport reportAds = new AdsDisplayReport(mm.content_uuid, mm.content_name, tsStartShowing, tsEndShow, (int)Math.Round(duration / 1000f));

                    // insert the report
                    AdsDisplayReport.insert(reportAds);
                }
            }
            // The start time for the item about to show is taken before the wrap and before
            // playback starts.
            tsStartShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);

            if (currentMediaIndex >= mixedMediaItems.Count)
            {
                currentMediaIndex = 0;
            }

            // hapus file yang rusak sebelumnya
            if (fileWillBeDeleted != null && System.IO.File.Exists(fileWillBeDeleted))
            {
                try
                {
                    System.IO.File.Delete(fileWillBeDeleted);
                    fileWillBeDeleted = null;
                }
                catch (System.IO.IOException e)
                {
                    e.StackTrace.ToString();
                }
            }

            // SetMixedMediaItems keeps only these three types, so one of the branches always runs.
            MixedMedia currentMediaItem = (MixedMedia)mixedMediaItems[currentMediaIndex];
            if(currentMediaItem.type == "video")
            {
                Console.WriteLine("ON SLIDESHOW END NEXT IS SHOW VIDEO");
                playVideo(currentMediaItem);
            }
            else if (currentMediaItem.type == "image")
            {
                playImage(currentMediaItem);
            }
            else if(currentMediaItem.type == "website")
            {
                playWebsite(currentMediaItem);
            }
        }

        /// <summary>
        /// Shows a local video and hides the image and web elements. The next step comes from
        /// MediaEnded through DoMediaEnded, or from MediaFailed.
        /// </summary>
        void playVideo(MixedMedia mixedMediaItem)
        {
            
            // Load media
            myVideo.Source = new System.Uri(mixedMediaItem.localSource, System.UriKind.Absolute);
            // Kalo fail, nanti akan di delete
            myVideo.MediaFailed -= new EventHandler<ExceptionRoutedEventArgs>(MyMediaElement_MediaFailed);
            // Removing the handler before adding it keeps exactly one MediaFailed subscription,
            // however many videos are played.
            myVideo.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(MyMediaElement_MediaFailed);
            // Play it
            myVideo.Play();
            // Make it visible
            myVideo.Visibility = Visibility.Visible;
            // Hide image
            myImage.Visibility = Visibility.Hidden;
            // Clearing the source drops the previous bitmap as well as hiding it.
            myImage.Source = null;
            // Hide web
            myWebBrowser.Navigate("about:blank");
            myWebBrowser.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows an image for image_slide_time seconds through a one-shot timer. A
        /// NotSupportedException, such as an undecodable file, marks the file for deletion, leaves
        /// the item out of the playlist and moves on.
        /// </summary>
        void playImage(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT IMAGE");
            // Only NotSupportedException is caught, so other exceptions from the bitmap or the
            // timer reach the caller.
            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                Console.WriteLine(" - SOURCE: " + mixedMediaItem.source);
                Console.WriteLine(" - LOCAL SOURCE: " + mixedMediaItem.localSource);
                Console.WriteLine(" - SLIDESHOW DURATION: " + mixedMediaItem.image_slide_time);
                bi.UriSource = new Uri(mixedMediaItem.localSource, UriKind.Absolute);
                bi.EndInit();
                myImage.Source = bi;

                // Create timer untuk image slideshow next
                imageSlideshowTimer = new System.Timers.Timer(mixedMediaItem.image_slide_time * 1000);
                imageSlideshowTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnSlideshowEnd);
                // AutoReset is off, so the timer fires once and OnSlideshowEnd moves playback on.
                imageSlideshowTimer.AutoReset = false;
                imageSlideshowTimer.Enabled = true;
                myImage.Visibility = Visibility.Visible;

                // Hide Video
                myVideo.Visibility = Visibility.Hidden;
                myVideo.Stop();
                myVideo.Close();
                // Stop, Close and a null Source release the video that was playing before this
                // image.
                myVideo.Source = null;

                // Hide Web
                myWebBrowser.Navigate("about:blank");
                myWebBrowser.Visibility = Visibility.Hidden;

                Console.WriteLine(" - REACH HERE");
            }
            catch (NotSupportedException e)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // kalo file rusak, dia akan di hjapus, jadi kosong adanya
                myImage.Source = null;
                // tandai file ini sebagai file yang akan di hapus
                try
                {
                    fileWillBeDeleted = mixedMediaItem.localSource;
                }
                catch (System.IO.IOException e2)
                {
                    e2.StackTrace.ToString();
                }
                e.StackTrace.ToString();
                // Removing the item and stepping the index back makes the increment in nextMedia
                // land on the item that moved into this slot. With five items and index 2, the
                // index becomes 1 and then 2 again, which is now the former fourth item. If the
                // list becomes empty, nextMedia returns at once.
                mixedMediaItems.RemoveAt(currentMediaIndex);
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                // next media pls
                nextMedia();
            }

            
        }

        /// <summary>
        /// Shows a URL for website_time seconds. The source is used as it is, with no cache lookup;
        /// one that is not an absolute URI is left out of the playlist.
        /// </summary>
        void playWebsite(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT WEBSITE");
            try
            {
                Console.WriteLine("SOURCE: " + mixedMediaItem.source);
                // An address that is not absolute throws UriFormatException, which is handled
                // below.
                Uri currentUrl = new Uri(mixedMediaItem.source, UriKind.Absolute);
                myWebBrowser.Navigate(currentUrl);

                // Create timer untuk website slideshow next
                websiteTimer = new System.Timers.Timer(mixedMediaItem.website_time * 1000);
                websiteTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnWebsiteEnd);
                websiteTimer.AutoReset = false;
                websiteTimer.Enabled = true;

                // Show Web
                myWebBrowser.Visibility = Visibility.Visible;

                // Hide Image
                myImage.Visibility = Visibility.Hidden;
                myImage.Source = null;

                // Hide Video
                myVideo.Visibility = Visibility.Hidden;
                myVideo.Stop();
                myVideo.Close();
                myVideo.Source = null;

                Console.WriteLine(" - REACH HERE");
            }
            catch (NotSupportedException e)
            {
                // Unlike the UriFormatException branch, this one keeps the item in the playlist
                // and leaves tsStartShowing set, so the next call writes a report for it.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // kalo file rusak, dia akan di hjapus, jadi kosong adanya
                myImage.Source = null;
                // tandai file ini sebagai file yang akan di hapus
                try
                {
                    fileWillBeDeleted = mixedMediaItem.localSource;
                }
                catch (System.IO.IOException e2)
                {
                    e2.StackTrace.ToString();
                }
                e.StackTrace.ToString();
                // next media pls
                nextMedia();
            }
            catch (UriFormatException e)
            {
                // An address that is not an absolute URI is left out of the playlist.
                e.StackTrace.ToString();
                // Uses the same remove-and-step-back approach as playImage, so the next item takes
                // this slot.
                mixedMediaItems.RemoveAt(currentMediaIndex);
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                nextMedia();
            }

            
        }

        public void SetIsMuted(bool isMuted)
        {
            // Muting applies to the video element only.
            myVideo.IsMuted = isMuted;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the image timer fires.
        /// </summary>
        void OnSlideshowEnd(Object source, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("ON SLIDESHOW END");
            // Invoke blocks the timer thread until the next item has started on the UI thread.
            // Unload clears the field, so a callback queued before it does nothing.
            this.Dispatcher.Invoke(() =>
            {
                if (imageSlideshowTimer == null) return;
                // Stopping the timer and clearing the field mark this expiry as handled before
                // playback moves on.
                imageSlideshowTimer.Stop();
                imageSlideshowTimer = null;
                nextMedia();
            });
        }

        void OnWebsiteEnd(Object source, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine("ON WEBSITE END");
            // The website timer field is not cleared here, so this guard only skips callbacks that
            // run after Unloaded has cleared it.
            this.Dispatcher.Invoke(() =>
            {
                if (websiteTimer == null) return;
                // The page is blanked and hidden before the next item, which may not be a website.
                myWebBrowser.Navigate("about:blank");
                myWebBrowser.Visibility = Visibility.Hidden;
                nextMedia();
            });
        }

        /// <summary>
        /// Exposes ClickEvent as a CLR event through the routed event system.
        /// </summary>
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

        /// <summary>
        /// Stops all playback, writes a report for the item still on screen, disposes the browser,
        /// and stops and clears both timers so that queued timer callbacks do nothing.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            myVideo.Stop();
            myVideo.Close();
            myVideo.Source = null;
            myImage.Source = null;

            // These are the same report rules as in nextMedia, but they apply to the current
            // index, because no later item will close this one.
            if (currentMediaIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > currentMediaIndex && tsStartShowing > -1)
            {
                // Create the report
                long tsEndShow = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
                long duration = tsEndShow - tsStartShowing;
                if (duration > 0)
                {
                    MixedMedia mm = (MixedMedia)mixedMediaItems[currentMediaIndex];
                    AdsDisplayReport reportAds = new AdsDisplayReport(mm.content_uuid, mm.content_name, tsStartShowing, tsEndShow, (int)Math.Round(duration / 1000f));

                    // insert the report
                    AdsDisplayReport.insert(reportAds);
                }
            }
            

            myWebBrowser.Navigate("about:blank");
            // Disposing releases the browser's native resources.
            myWebBrowser.Dispose();

            if(imageSlideshowTimer != null)
            {
                imageSlideshowTimer.Stop();
                imageSlideshowTimer = null;
            }

            if(websiteTimer != null)
            {
                websiteTimer.Stop();
                websiteTimer = null;
            }
        }

        #region "web browser extensions archieve"

        /// <summary>
        /// Suppress scriptErrors in WebBrowser.
        /// </summary>
        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
            {
                // A null browser is rejected before its document is read.
                throw new ArgumentNullException("browser");
            }

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                // Asks the document's host for its IWebBrowser2 automation object. The returned
                // HRESULT is ignored, and only the out object is checked.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // Sets the Silent property through late-bound IDispatch, which suppresses
                    // script error dialogs.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        /// <summary>
        /// The COM service provider interface, based on IUnknown. PreserveSig makes QueryService
        /// return its HRESULT instead of throwing.
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// color is hex without the '#', such as "FF0000" for red. A second argument of
        /// "transparent" overrides it. A string that BrushConverter cannot parse makes ConvertFrom
        /// throw.
        /// </summary>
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

        /// <summary>
        /// "center" fills and crops both elements and centres the video, "stretch" distorts to
        /// fill, and any other value fits the whole frame inside.
        /// </summary>
        public void Crop(string crop)
        {
            if (crop.Equals("center"))
            {
                myVideo.Stretch = Stretch.UniformToFill;
                myImage.Stretch = Stretch.UniformToFill;
                myVideo.VerticalAlignment = VerticalAlignment.Center;
                myVideo.HorizontalAlignment = HorizontalAlignment.Center;
            }
            else if (crop.Equals("stretch"))
            {
                myVideo.Stretch = Stretch.Fill;
                myImage.Stretch = Stretch.Fill;
            }
            else // "fit"
            {
                myVideo.Stretch = Stretch.Uniform;
                myImage.Stretch = Stretch.Uniform;
            }
        }
        #endregion

    }
}
