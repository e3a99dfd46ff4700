using System;
using System.Windows;
using System.Windows.Controls;

namespace NorvaLix.Control
{
    /// <summary>
    /// Plays one YouTube video in the block through YouTube's embed page in a WebView2.
    /// </summary>
    public partial class YoutubeControl : UserControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(YoutubeControl));

        public YoutubeControl()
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
        /// Opens the embed page once the WebView2 has started; the video plays at once and loops.
        /// YouTube's player refuses a page opened without a Referer (its error 153), so the
        /// signage service's host is sent as the Referer.
        /// </summary>
        public async void SetYoutubeID(string videoid)
        {
            string id = Uri.EscapeDataString(videoid);
            await webView.EnsureCoreWebView2Async(null);
            if (webView != null && webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.NavigateWithWebResourceRequest(webView.CoreWebView2.Environment.CreateWebResourceRequest(
                    "https://www.youtube.com/embed/" + id + "?autoplay=1&loop=1&playlist=" + id, "GET", null, "Referer: " + NorvaLixConfig.API_HOSTNAME));
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            webView.Dispose();
        }
    }
}
