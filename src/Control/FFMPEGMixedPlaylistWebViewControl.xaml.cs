using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using NorvaLix.Models;
using Unosquare.FFME.Common;

namespace NorvaLix.Control
{
    /// <summary>
    /// The mixed playlist with FFME for its videos and WebView2 for its websites: the items play
    /// in their order and loop, images for image_slide_time seconds and websites for website_time
    /// seconds, and each item shown is written to the ads report.
    /// </summary>
    public partial class FFMPEGMixedPlaylistWebViewControl : System.Windows.Controls.UserControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(FFMPEGMixedPlaylistWebViewControl));

        private ArrayList mixedMediaItems;
        private int currentMediaIndex = 0;
        private Dictionary<string, string> cachedDownloadFile;
        private Timer imageSlideshowTimer;
        private Timer websiteTimer;
        private string fileWillBeDeleted = null;
        private DispatcherTimer checkVideoPlayingState;
        private long tsStartShowing = -1;

        public FFMPEGMixedPlaylistWebViewControl(Dictionary<string, string> cachedDownloadFile)
        {
            this.InitializeComponent();
            this.cachedDownloadFile = cachedDownloadFile;
            this.PreviewMouseLeftButtonUp += (sender, args) => RaiseEvent(new RoutedEventArgs(ClickEvent));
            myVideo.Stretch = Stretch.UniformToFill;
            myImage.Stretch = Stretch.UniformToFill;
            myImage.Visibility = Visibility.Collapsed;
            myVideo.Visibility = Visibility.Collapsed;
            webView.Visibility = Visibility.Collapsed;
            myVideo.MediaReady += MyMediaElement_MediaReady;
            myVideo.MediaFailed += MyMediaElement_MediaFailed;

            // A visible video that is open but not playing is played again, so playback does not
            // stall without reaching MediaEnded.
            checkVideoPlayingState = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            checkVideoPlayingState.Tick += (sender, args) =>
            {
                if (myVideo.Visibility == Visibility.Visible && !myVideo.IsPlaying && myVideo.IsOpen)
                {
                    myVideo.Play();
                }
            };
            checkVideoPlayingState.Start();

            InitializeAsync();
        }

        private async void InitializeAsync()
        {
            await webView.EnsureCoreWebView2Async();
        }

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        private void MyMediaElement_MediaReady(object sender, EventArgs e)
        {
            if (!myVideo.IsPlaying)
            {
                myVideo.Play();
            }
        }

        /// <summary>
        /// The failing file is deleted at the next advance, once it is no longer in use.
        /// </summary>
        private void MyMediaElement_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            fileWillBeDeleted = ((MixedMedia)mixedMediaItems[currentMediaIndex]).localSource;
            nextMedia();
        }

        private void myMediaElement_MediaEnded(object sender, EventArgs e)
        {
            nextMedia();
        }

        public void SetMixedMediaItems(ArrayList mixedMediaItems)
        {
            // The playlist is rebuilt from scratch. Websites are always kept. Images and videos
            // are kept only if their source is a key in cachedDownloadFile.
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
                mixedMediaItem.localSource = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[source];
                this.mixedMediaItems.Add(mixedMediaItem);
            }
        }

        public void StartPlay()
        {
            // Starting at -1 makes the first nextMedia call show index 0.
            currentMediaIndex = -1;
            nextMedia();
        }

        private void nextMedia()
        {
            currentMediaIndex++;
            if (mixedMediaItems.Count <= 0) return;

            // close the state: the item that just finished sits one slot back
            int shownMediaIndex = currentMediaIndex - 1;
            if (shownMediaIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > shownMediaIndex && tsStartShowing > -1)
            {
                long tsEndShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
                long difftime = tsEndShowing - tsStartShowing;
                if (difftime > 0)
                {
                    MixedMedia shownMediaItem = (MixedMedia)mixedMediaItems[shownMediaIndex];
                    AdsDisplayReport adsDisplayReport = new AdsDisplayReport(shownMediaItem.content_uuid, shownMediaItem.content_name, tsStartShowing, tsEndShowing, (int)Math.Round(difftime / 1000f));
                    AdsDisplayReport.insert(adsDisplayReport);
                }
            }

            // start the new state
            tsStartShowing = (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);

            if (currentMediaIndex >= mixedMediaItems.Count)
            {
                currentMediaIndex = 0;
            }
            if (fileWillBeDeleted != null && File.Exists(fileWillBeDeleted))
            {
                try
                {
                    File.Delete(fileWillBeDeleted);
                    fileWillBeDeleted = null;
                }
                catch (IOException e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            MixedMedia mixedMediaItem = (MixedMedia)mixedMediaItems[currentMediaIndex];
            if (mixedMediaItem.type == "video")
            {
                playVideo(mixedMediaItem);
            }
            else if (mixedMediaItem.type == "image")
            {
                playImage(mixedMediaItem);
            }
            else if (mixedMediaItem.type == "website")
            {
                playWebsite(mixedMediaItem);
            }
        }

        /// <summary>
        /// Shows one of the three surfaces and clears the other two.
        /// </summary>
        private void show(UIElement surface)
        {
            if (surface != myVideo)
            {
                myVideo.Stop();
                myVideo.Close();
            }
            if (surface != myImage)
            {
                myImage.Source = null;
            }
            if (surface != webView && webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.Navigate("about:blank");
            }
            myVideo.Visibility = surface == myVideo ? Visibility.Visible : Visibility.Collapsed;
            myImage.Visibility = surface == myImage ? Visibility.Visible : Visibility.Collapsed;
            webView.Visibility = surface == webView ? Visibility.Visible : Visibility.Collapsed;
        }

        private void playVideo(MixedMedia mixedMediaItem)
        {
            myVideo.Open(new Uri(mixedMediaItem.localSource, UriKind.Absolute));
            myVideo.Play();
            show(myVideo);
        }

        private void playImage(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT IMAGE: " + mixedMediaItem.localSource);
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(mixedMediaItem.localSource, UriKind.Absolute);
                bitmap.EndInit();
                myImage.Source = bitmap;
                show(myImage);

                imageSlideshowTimer = new Timer(mixedMediaItem.image_slide_time * 1000);
                imageSlideshowTimer.Elapsed += OnSlideshowEnd;
                imageSlideshowTimer.AutoReset = false;
                imageSlideshowTimer.Enabled = true;
            }
            catch (NotSupportedException)
            {
                // An image that cannot be decoded is deleted at the next advance, left out of the
                // playlist and skipped at once; the collection releases any handle still held on
                // its file.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                myImage.Source = null;
                fileWillBeDeleted = mixedMediaItem.localSource;
                mixedMediaItems.RemoveAt(currentMediaIndex);
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                nextMedia();
            }
        }

        private void playWebsite(MixedMedia mixedMediaItem)
        {
            Console.WriteLine("PLAYING NEXT WEBSITE: " + mixedMediaItem.source);
            Uri source;
            if (!Uri.TryCreate(mixedMediaItem.source, UriKind.Absolute, out source))
            {
                // An address that is not an absolute URI is left out of the playlist.
                mixedMediaItems.RemoveAt(currentMediaIndex);
                currentMediaIndex--;
                tsStartShowing = -1; // nothing was shown, so nothing is reported
                nextMedia();
                return;
            }
            show(webView);
            // WebView2 opens its Source once it has started, however far it has got.
            webView.Source = source;

            websiteTimer = new Timer(mixedMediaItem.website_time * 1000);
            websiteTimer.Elapsed += OnWebsiteEnd;
            websiteTimer.AutoReset = false;
            websiteTimer.Enabled = true;
        }

        private void OnSlideshowEnd(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (imageSlideshowTimer == null) return;
                imageSlideshowTimer = null;
                nextMedia();
            });
        }

        /// <summary>
        /// The page is blanked first; the next item starts once that navigation completes, or at
        /// once when the WebView2 has not started.
        /// </summary>
        private void OnWebsiteEnd(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (websiteTimer == null) return;
                websiteTimer = null;
                if (webView.CoreWebView2 == null)
                {
                    nextMedia();
                    return;
                }
                webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                webView.CoreWebView2.Navigate("about:blank");
            });
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            webView.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            webView.Visibility = Visibility.Collapsed;
            nextMedia();
        }

        public void SetIsMuted(bool isMuted)
        {
            myVideo.IsMuted = isMuted;
        }

        public void SetBackgroundColor(string color, string transparent)
        {
            // The literal string "transparent" overrides any colour, given without a leading '#'.
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
                return;
            }
            this.Background = (Brush)new BrushConverter().ConvertFrom("#" + color);
        }

        /// <summary>
        /// "center" crops to fill, "stretch" distorts to fill, and any other value letterboxes.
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
            else
            {
                myVideo.Stretch = Stretch.Uniform;
                myImage.Stretch = Stretch.Uniform;
            }
        }

        /// <summary>
        /// Reports the item still on screen, then releases the player, the page and the timers,
        /// whose callbacks find their field null and do nothing.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            checkVideoPlayingState.Stop();
            myVideo.Stop();
            myVideo.Close();
            myImage.Source = null;
            if (currentMediaIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > currentMediaIndex && tsStartShowing > -1)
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

            webView.Dispose();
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
    }
}
