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
        /// Setting Source starts the WebView2 when it has not started yet; the playlist plays at
        /// once.
        /// </summary>
        public void SetYoutubePlayListID(string playlistid)
        {
            webView.Source = new Uri("https://www.youtube.com/embed/videoseries?list=" + Uri.EscapeDataString(playlistid) + "&autoplay=1");
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            webView.Dispose();
        }
    }
}
