/*
 * Plays a looping playlist of images, videos and web pages in one WPF control that holds an Image,
 * a MediaElement and a WebView2, with only one of them visible at a time. SetMixedMediaItems
 * filters the caller's items against a shared map of downloaded files, and StartPlay begins at the
 * first item. nextMedia then moves on whenever DoMediaEnded or MediaFailed fires, an image timer
 * elapses, or a website timer's blank-page navigation completes. Each step logs how long the
 * previous item was on screen as an AdsDisplayReport, and Unloaded reports the current item and
 * releases the players, the web view and the timers. Timer callbacks reach the shared index,
 * timestamp and pending-delete fields only through Dispatcher.Invoke.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorvaLix.Models;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xaml;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for MixedPlaylistWebViewControl.xaml
    /// </summary>
    public partial class MixedPlaylistWebViewControl : UserControl
    {
        #region Click Event Handler

        /// <summary>
        /// Bubbling routed event, so handlers on parent elements also receive Click raised from
        /// this control.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(
              name: "Click",
              routingStrategy: RoutingStrategy.Bubble,
              handlerType: typeof(RoutedEventHandler),
              ownerType: typeof(MixedPlaylistWebViewControl));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        #endregion

        /// <summary>
        /// Playable items kept by SetMixedMediaItems. It holds MixedMedia objects, and nextMedia
        /// casts every entry back to MixedMedia.
        /// </summary>
        private ArrayList mixedMediaItems;

        /// <summary>
        /// Maps a remote source to a cached file name, which SetMixedMediaItems appends to
        /// NorvaLixConfig.LOCAL_DIRECTORY. The reference is shared with the caller, so later
        /// changes to that dictionary are seen here.
        /// </summary>
        private Dictionary<string, string> cachedDownloadFile;

        private System.Timers.Timer imageSlideshowTimer;

        private System.Timers.Timer websiteTimer;

        private int currentMediaIndex = 0;

        /// <summary>
        /// Path to delete at the start of the next nextMedia call. It is cleared only after a
        /// successful delete, so a delete that throws IOException is retried on the next advance.
        /// </summary>
        private string fileWillBeDeleted = null;

        /// <summary>
        /// Start of the current item in epoch milliseconds. -1 means there is nothing to report, so
        /// the next advance skips the report.
        /// </summary>
        private long tsStartShowing = -1;

        public MixedPlaylistWebViewControl(Dictionary<string, string> cachedDownloadFile)
        {
            InitializeComponent();
            this.cachedDownloadFile = cachedDownloadFile;
            // The preview (tunnelling) mouse-up reaches this control before its children, so
            // clicks on the image, video or web view all raise Click.
            this.PreviewMouseLeftButtonUp += (object sender, MouseButtonEventArgs args) => OnClick();

            // UniformToFill here matches what Crop("center") sets for both elements.
            myVideo.Stretch = Stretch.UniformToFill;
            myImage.Stretch = Stretch.UniformToFill;

            myImage.Visibility = Visibility.Hidden;
            myVideo.Visibility = Visibility.Hidden;
            webView.Visibility = Visibility.Hidden;

            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;

            // Not awaited, so CoreWebView2 stays null until initialisation finishes. This is why
            // every Navigate call below checks it first.
            InitializeAsync();
        }
        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // CoreWebView2 has been initialized, you can now interact with it
        }
        private async void InitializeAsync()
        {
            await webView.EnsureCoreWebView2Async();
        }
        void DoMediaEnded(object sender, RoutedEventArgs e)
        {
            // Advances to the next item. An item that did not fail is left in the list.
            nextMedia();
        }

        public void StartPlay()
        {
            // Set to -1 so the increment in nextMedia lands on item 0. Because tsStartShowing is
            // not reset here, an item still on screen from earlier play is reported as the shown
            // item at index -1+1-1, which fails the shownIndex > -1 check, so nothing is reported.
            this.currentMediaIndex = -1;
            nextMedia();
        }

        public void SetMixedMediaItems(ArrayList mixedMediaItems)
        {
            // Builds a fresh list rather than changing the caller's list. The MixedMedia objects
            // themselves are shared, and their localSource is written in place.
            this.mixedMediaItems = new ArrayList();

            for (int i = 0; i < mixedMediaItems.Count; i++)
            {
                MixedMedia item = (MixedMedia)mixedMediaItems[i];

                string source = null;

                // Types other than image, video and website leave source null and are dropped.
                if (item.type == "image")
                {
                    source = item.source;
                }
                else if (item.type == "video")
                {
                    source = item.source;
                }
                else if (item.type == "website")
                {
                    // localSource is not needed
                    this.mixedMediaItems.Add(item);
                    continue;
                }

                if (source == null)
                {
                    continue;
                }

                // An image or video whose source has not been downloaded yet is left out. For
                // example, a source missing from cachedDownloadFile never reaches the playlist.
                if (!this.cachedDownloadFile.ContainsKey(source))
                {
                    continue;
                }

                item.localSource = NorvaLixConfig.LOCAL_DIRECTORY + this.cachedDownloadFile[source];

                this.mixedMediaItems.Add(item);
            }
        }

        private void MyMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            MixedMedia item = (MixedMedia)(this.mixedMediaItems[currentMediaIndex]);
            // The failed file is marked for deletion but stays in the list, so it is tried again
            // on the next loop unless it has been re-downloaded.
            this.fileWillBeDeleted = item.localSource;
            nextMedia();
        }

        private void nextMedia()
        {
            currentMediaIndex++;
            // This test is true only when the list is empty, so an empty playlist does nothing. A
            // non-null list is required here.
            if (currentMediaIndex >= mixedMediaItems.Count && !(mixedMediaItems.Count > 0))
            {
            }
            else
            {
                // The item that was on screen until now. When the index has just passed the end,
                // this is the last item, so it is still reported before wrapping.
                int shownIndex = currentMediaIndex - 1;

                if (shownIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > shownIndex && tsStartShowing > -1)
                {
                    // Local wall-clock time minus the local UTC offset gives UTC epoch
                    // milliseconds. For example, 12:00 local at UTC+2 is counted as 12:00 since
                    // the epoch, minus 7,200,000 ms, which gives 10:00 UTC.
                    long tsEndShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);

                    // It is divided by 1000 below to get the reported seconds.
                    long differenceMilliseconds = tsEndShowing - tsStartShowing;

                    if (differenceMilliseconds > 0)
                    {
                        MixedMedia playlistItem = (MixedMedia)mixedMediaItems[shownIndex];

                        AdsDisplayReport report = new AdsDisplayReport(playlistItem.content_uuid, playlistItem.content_name, tsStartShowing, tsEndShowing,
                        (int)Math.Round(differenceMilliseconds / 1000F));
                        AdsDisplayReport.insert(report);
                    }
                }

                tsStartShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);

                // PLAYING NEXT MEDIA
                if (!(currentMediaIndex < mixedMediaItems.Count))
                {
                    // Wraps so the playlist loops forever.
                    currentMediaIndex = 0;
                }

                // Deletion happens here, after the previous media has been replaced on the next
                // play call path. A path that no longer exists stays set, and nothing is attempted
                // for it.
                if (this.fileWillBeDeleted != null)
                {
                    if (File.Exists(this.fileWillBeDeleted))
                    {
                        try
                        {
                            File.Delete(this.fileWillBeDeleted);
                            this.fileWillBeDeleted = null;
                        }
                        catch (IOException ie)
                        {
                            ie.StackTrace.ToString();
                        }
                    }
                }

                MixedMedia item = (MixedMedia)mixedMediaItems[currentMediaIndex];

                if (item.type == "video")
                {
                    Console.WriteLine("ON SLIDESHOW END NEXT IS SHOW VIDEO");
                    playVideo(item);
                }
                else if (item.type == "image")
                {
                    playImage(item);
                }
                else if (item.type == "website")
                {
                    playWebsite(item);
                }
            }
        }

        private void playVideo(MixedMedia mixedMediaItem)
        {

            myVideo.Source = new Uri(mixedMediaItem.localSource, UriKind.Absolute);
            // Removing before adding keeps exactly one subscription however many times videos are
            // played.
            myVideo.MediaFailed -= MyMediaElement_MediaFailed;
            myVideo.MediaFailed += MyMediaElement_MediaFailed;
            myVideo.Play();

            myVideo.Visibility = System.Windows.Visibility.Visible;
            myImage.Visibility = Visibility.Hidden;
            // Clearing Source drops the bitmap so the image file is no longer referenced by this
            // control.
            myImage.Source = null;

            // Clear HTML
            Uri url = new Uri("about:blank", UriKind.Absolute);

            if ((webView != null) && (webView.CoreWebView2 != null))
            {
                webView.CoreWebView2.Navigate(url.AbsoluteUri);
            }

            webView.Visibility = Visibility.Hidden;

        }

        private void playImage(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT IMAGE");

            try
            {
                // This should be the best to load image from file : https://stackoverflow.com/questions/6406893/wpf-image-a-generic-error-occurred-in-gdi
                var myImageSource = new BitmapImage();
                myImageSource.BeginInit();
                Console.WriteLine(" - SOURCE: " + mixedMediaItem.source);
                Console.WriteLine(" - LOCAL SOURCE: " + mixedMediaItem.localSource);
                Console.WriteLine(" - SLIDESHOW DURATION: " + mixedMediaItem.image_slide_time.ToString());
                myImageSource.UriSource = new Uri(mixedMediaItem.localSource, UriKind.Absolute);
                myImageSource.EndInit();
                myImage.Source = myImageSource;
                // The slide time is in seconds and converted to milliseconds. The Timer
                // constructor rejects an interval of zero or less with ArgumentException, which
                // the catch below does not handle. A new timer replaces the field on every image.
                imageSlideshowTimer = new System.Timers.Timer(mixedMediaItem.image_slide_time * 1000);
                imageSlideshowTimer.Elapsed += OnSlideshowEnd;
                // One-shot timer: OnSlideshowEnd fires once and then moves on.
                imageSlideshowTimer.AutoReset = false;
                imageSlideshowTimer.Enabled = true;


                myImage.Visibility = System.Windows.Visibility.Visible;
                myVideo.Visibility = System.Windows.Visibility.Hidden;

                myVideo.Stop();
                myVideo.Close();

                myVideo.Source = null;

                // Clear HTML
                Uri url = new Uri("about:blank", UriKind.Absolute);

                if ((webView != null) && (webView.CoreWebView2 != null))
                {
                    webView.CoreWebView2.Navigate(url.AbsoluteUri);
                }

                webView.Visibility = Visibility.Hidden;

                Console.WriteLine(" - REACH HERE");

            }
            catch (NotSupportedException ex)
            {
                // Forcing a collection lets any stale bitmap release its file handle before the
                // file is marked for deletion. The item is left out of the playlist and the
                // handler moves straight on to the next item.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                myImage.Source = null;

                try
                {
                    this.fileWillBeDeleted = mixedMediaItem.localSource;
                }
                catch (IOException ie)
                {
                    ie.StackTrace.ToString();
                }
                ex.StackTrace.ToString();
                // Removing the item shifts the next one into its slot, so decrementing the index
                // makes the following increment land on it. For example, with [A,B,C] and B
                // failing at index 1, the list becomes [A,C], the index becomes 0, then 1, and C
                // plays. If the list empties, nextMedia stops.
                this.mixedMediaItems.RemoveAt(currentMediaIndex);
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                nextMedia();
            }
        }

        private void playWebsite(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT WEBSITE");

            try
            {
                Console.WriteLine("SOURCE: " + mixedMediaItem.source);
                // A website uses its remote source directly; it has no localSource.
                Uri urlSource = new Uri(mixedMediaItem.source, UriKind.Absolute);


                if ((webView != null) && (webView.CoreWebView2 != null))
                {
                    Console.WriteLine("WEBVIEW NOT NULL");
                    webView.CoreWebView2.Navigate(urlSource.AbsoluteUri);
                }
                else
                {
                    // Without a ready CoreWebView2 nothing is loaded, but the timer and visibility
                    // below still run, so the slot is shown empty for website_time seconds.
                    Console.WriteLine("WEBVIEW IS NULL");
                }

                // The interval is in milliseconds from website_time seconds, with the same
                // positive-interval rule as the image timer.
                websiteTimer = new System.Timers.Timer(mixedMediaItem.website_time * 1000);
                websiteTimer.Elapsed += OnWebsiteEnd;
                websiteTimer.AutoReset = false;
                websiteTimer.Enabled = true;

                webView.Visibility = Visibility.Visible;

                myImage.Visibility = Visibility.Hidden;
                myImage.Source = null;

                myVideo.Visibility = Visibility.Hidden;
                myVideo.Stop();
                myVideo.Close();

                myVideo.Source = null;

                Console.WriteLine(" - REACH HERE");
            }
            catch (NotSupportedException ex)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                myImage.Source = null;

                try
                {
                    this.fileWillBeDeleted = mixedMediaItem.localSource;
                }
                catch (IOException ie)
                {
                    ie.StackTrace.ToString();
                }
                ex.StackTrace.ToString();
                // Unlike the URI branch, this branch keeps the item and leaves tsStartShowing as
                // set, so the brief attempt is reported against this item if any milliseconds
                // passed.
                nextMedia();
            }
            catch (UriFormatException ex)
            {
                // An address that is not an absolute URI is left out of the playlist.
                ex.StackTrace.ToString();
                this.mixedMediaItems.RemoveAt(currentMediaIndex);
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                nextMedia();
            }
        }

        /// <summary>
        /// Applies to the video element only. Web pages and images are unaffected.
        /// </summary>
        public void SetIsMuted(bool isMuted)
        {
            myVideo.IsMuted = isMuted;
        }

        private void OnSlideshowEnd(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("ON SLIDESHOW END");
            // Timers.Timer raises Elapsed on a thread-pool thread. Invoke marshals the call to the
            // UI thread because nextMedia touches WPF elements. Unload clears the field, so a
            // callback queued before it does nothing.
            this.Dispatcher.Invoke(() =>
            {
                if (imageSlideshowTimer == null) return;
                // Nulling the field also marks the callback as consumed, so a second queued
                // callback returns early.
                imageSlideshowTimer.Stop();
                imageSlideshowTimer = null;
                nextMedia();
            });
        }

        private void OnWebsiteEnd(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("ON WEBSITE END");
            this.Dispatcher.Invoke(() =>
            {
                // Unloaded nulls this field, so a callback queued before unload does nothing.
                if (websiteTimer == null) return;
                Uri url = new Uri("about:blank", UriKind.Absolute);
                // If CoreWebView2 is null, no completion handler is attached and nothing calls
                // nextMedia, so playback stays on this item.
                if ((webView != null) && (webView.CoreWebView2 != null))
                {
                    webView.CoreWebView2.Navigate(url.AbsoluteUri);
                    // Advancing waits for the blank page to finish loading. The handler is
                    // attached once per website end.
                    webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                }
            });
        }


        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Detaching first makes each website end advance exactly once. Without this, later
            // navigations, including the next website's, would call nextMedia again.
            webView.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            webView.Visibility = Visibility.Hidden;
            nextMedia();
        }

        public void SetBackgroundColor(string color, string transparent)
        {
            // Only the exact string "transparent" selects a transparent background. Otherwise
            // color is read as hex without '#'. For example, "FF0000" gives red and "80FF0000"
            // gives half-transparent red. BrushConverter throws on text it cannot parse.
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

        public void Crop(string crop)
        {
            // A null crop throws NullReferenceException here. Any unknown value falls through to
            // Uniform.
            if (crop.Equals("center"))
            {
                myVideo.Stretch = Stretch.UniformToFill;
                myImage.Stretch = Stretch.UniformToFill;
                // Only the video is centred, and the later branches do not reset this alignment.
                myVideo.VerticalAlignment = VerticalAlignment.Center;
                myVideo.HorizontalAlignment = HorizontalAlignment.Center;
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
        /// Raise the Click event from this object.  If the event has been
        /// registered to by client the client event handler will be called.
        /// </summary>
        /// 
        private void RaiseClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(MixedPlaylistWebViewControl.ClickEvent);
            RaiseEvent(args);
        }

        private void OnClick()
        {
            // Invoked from the PreviewMouseLeftButtonUp handler attached in the constructor.
            RaiseClickEvent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            myVideo.Stop();
            myVideo.Close();
            myVideo.Source = null;
            myImage.Source = null;

            // Unlike nextMedia, the current index is the item being interrupted, so its on-screen
            // time up to unload is reported.
            if (currentMediaIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > currentMediaIndex && tsStartShowing > -1)
            {
                long tsEndShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);

                long differenceMilliseconds = tsEndShowing - tsStartShowing;

                if (differenceMilliseconds > 0)
                {
                    MixedMedia playlistItem = (MixedMedia)mixedMediaItems[currentMediaIndex];

                    AdsDisplayReport report = new AdsDisplayReport(playlistItem.content_uuid, playlistItem.content_name, tsStartShowing, tsEndShowing,
                    (int)Math.Round(differenceMilliseconds / 1000F));
                    AdsDisplayReport.insert(report);
                }
            }

            // You might also want to navigate to an empty page to fully clear the current content.
            Uri aboutBlankUri = new Uri("about:blank");
            webView.Source = aboutBlankUri;

            // You might also consider using the web dispose method.
            webView.Dispose();

            if (imageSlideshowTimer != null)
            {
                imageSlideshowTimer.Stop();
                // Nulling the timers makes any Elapsed callbacks already queued return without
                // advancing.
                imageSlideshowTimer = null;
            }
            if (websiteTimer != null)
            {
                websiteTimer.Stop();
                websiteTimer = null;
            }
        }

        // To enable/disable scripts for navigate to 'about:blank' url or load some html text in the loaded event
        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
            {
                throw new ArgumentNullException("browser");
            }

            // Document is null until a page has loaded, in which case nothing is set.
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                // The HRESULT is ignored. The out object is null-checked instead.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // Sets IWebBrowser2's Silent property through late-bound IDispatch. When it is
                    // true, the browser does not show dialog boxes such as script error prompts.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            /// <summary>
            /// PreserveSig returns the HRESULT as an int instead of turning failures into
            /// exceptions.
            /// </summary>
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }
    }
}
