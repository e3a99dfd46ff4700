/*
 * Shows a web page in a WebView2 control, reports its current address to
 * DynamicQRContentEventHandler, and raises ExternalComponentInteractiveEventHandler with a
 * timestamp in seconds whenever a navigation starts. The address passed to SetWebURL is kept in
 * webUri and opened by whichever step is ready: SetWebURL itself once CoreWebView2 exists,
 * otherwise the initialization-completed event, the rest of InitializeAsync, or Loaded. A
 * one-second timer polls Source on the UI thread and reports each new address once. Unloaded stops
 * the timer and disposes the WebView2.
 */
using NorvaLix.EventHandler;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for WebURLControl.xaml
    /// </summary>
    public partial class WebURLControl : UserControl
    {
        System.Timers.Timer myTimer;
        string lastURL;

        public event EventHandler<DynamicQRContentEventArgs> DynamicQRContentEventHandler;
        public event EventHandler<ExternalComponentInteractiveEventArgs> ExternalComponentInteractiveEventHandler;

        public WebURLControl()
        {
            InitializeComponent();
            this.Loaded += WebURLControl_Loaded;
            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            webView.NavigationStarting += WebView_NavigationStarting;
            // Not awaited: the constructor continues, and the core may finish initializing after
            // Loaded or SetWebURL.
            InitializeAsync();
            myTimer = new System.Timers.Timer();
            myTimer.Elapsed += new ElapsedEventHandler(CheckURLChanged);
            myTimer.Interval = 1000; //each 1 second
            myTimer.Enabled = true;
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            // Both this event and the code after the await in InitializeAsync navigate to webUri,
            // so a stored address can be opened twice.
            if(webView != null && webView.CoreWebView2 != null)
            {
                if(webUri != null)
                {
                    webView.CoreWebView2.Navigate(webUri.AbsoluteUri);
                }
            }
        }

        private async void InitializeAsync()
        {
            // Passing null uses the default WebView2 environment.
            await webView.EnsureCoreWebView2Async(null);
            if (webView != null && webView.CoreWebView2 != null)
            {
                if (webUri != null)
                {
                    webView.CoreWebView2.Navigate(webUri.AbsoluteUri);
                }
            }
        }

        private void notifyInteractiveOccur()
        {
            var handler = ExternalComponentInteractiveEventHandler;
            if (handler != null)
            {
                // Unix seconds from the local clock, truncated to whole seconds by the int cast.
                long interactiveTimestamp = (int)(DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                ExternalComponentInteractiveEventArgs args = new ExternalComponentInteractiveEventArgs();
                args.interactiveTimestamp = interactiveTimestamp;
                handler(this, args);
            }
        }

        private void WebView_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            // Every navigation start counts as interaction, including navigations the control
            // starts itself.
            notifyInteractiveOccur();
        }

        private void CheckURLChanged(Object source, ElapsedEventArgs e)
        {
            // Elapsed runs on a pool thread; Invoke moves the check onto the UI thread that owns
            // webView and waits for it to finish.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if(webView == null || webView.Source == null) return;

                // lastURL starts as null, so the first non-null Source counts as a change; it is
                // stored only when a subscriber exists.
                if (lastURL != webView.Source.ToString())
                {
                    var handler = DynamicQRContentEventHandler;
                    if (handler != null)
                    {
                        lastURL = webView.Source.ToString();
                        DynamicQRContentEventArgs args = new DynamicQRContentEventArgs();
                        args.content = webView.Source.ToString();
                        args.type = "weburl";
                        handler(this, args);
                    }
                    Console.WriteLine("URL IS: " + webView.Source.ToString());
                }
            }));
        }

        private void WebURLControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (webUri != null)
            {
                // Setting Source also makes WebView2 create its core if that has not happened yet.
                webView.Source = webUri;
            }
            else
            {
                isAlreadyLoadedWithoutContent = true;
            }
        }

        private bool isAlreadyLoadedWithoutContent = false;
        Uri webUri;
        int zoomLevel;
        public void SetWebURL(string url, int zoom)
        {
            webUri = new Uri(url, UriKind.Absolute);
            zoomLevel = zoom;
            // zoom is a percentage; 125 gives a ZoomFactor of 1.25, and dividing by 100.0 keeps
            // the fraction.
            webView.ZoomFactor = zoomLevel / 100.0;
            // Before the core exists only webUri is kept, and the initialization paths or Loaded
            // open it later.
            if (webView != null && webView.CoreWebView2 != null)
            {
                webView.CoreWebView2.Navigate(url);
            }
        }

        public void SetWebURL(string url)
        {
            SetWebURL(url, 100);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The timer goes first so no new tick reads webView while it is being disposed.
            if (myTimer != null)
            {
                myTimer.Dispose();
                myTimer = null;
            }
            webView.Source = new Uri("about:blank");
            webView.Dispose();
        }
    }
}
