using System;
using System.Windows;
using System.Windows.Controls;

namespace NorvaLix.Control
{
    /// <summary>
    /// Plays a YouTube playlist in the block through YouTube's embed page in a WebView2.
    /// </summary>
    public partial class YoutubePlaylistControl : UserControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(YoutubePlaylistControl));

        public YoutubePlaylistControl()
        {
            InitializeComponent();
            this.PreviewMouseLeftButtonUp += (sender, args) => RaiseEvent(new RoutedEventArgs(ClickEvent));
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Opens the embed page once the WebView2 has started; the playlist plays at once and
        /// loops. YouTube's player refuses a page opened without a Referer (its error 153), so the
        /// signage service's host is sent as the Referer.
        /// </summary>
        public async void SetYoutubePlayListID(string playlistid)
        {
            await webView.EnsureCoreWebView2Async(null);
            if (webView != null && webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.NavigateWithWebResourceRequest(webView.CoreWebView2.Environment.CreateWebResourceRequest(
                    "https://www.youtube.com/embed/videoseries?list=" + Uri.EscapeDataString(playlistid) + "&autoplay=1&loop=1", "GET", null, "Referer: " + NorvaLixConfig.API_HOSTNAME));
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            webView.Dispose();
        }
    }
}
