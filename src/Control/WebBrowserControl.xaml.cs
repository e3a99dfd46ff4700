/*
 * Hosts the IE-based WPF WebBrowser, navigates it to an absolute URL given through SetWebURL, and
 * reports the page address to subscribers of DynamicQRContentEventHandler. Navigation waits for
 * whichever of Loaded and SetWebURL comes second: the first one either stores webUri or sets
 * isAlreadyLoadedBeforeSetWebURL, and the second one calls Navigate. After each page load the zoom
 * level is applied by script, link target attributes are rewritten to _self, and
 * ExternalComponentInteractiveEventHandler is raised with a timestamp in seconds. A one-second
 * timer also polls Source on the UI thread and reports each change. Unloaded stops the timer and
 * disposes the browser.
 */
using mshtml;
using NorvaLix.EventHandler;
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace NorvaLix.Control
{
    public partial class WebBrowserControl : UserControl
    {
        /// <summary>
        /// System.Timers timer, so Elapsed runs on a pool thread and CheckURLChanged must marshal
        /// onto the dispatcher before touching the browser; set to null once disposed in
        /// UserControl_Unloaded.
        /// </summary>
        private Timer myTimer;
        /// <summary>
        /// Last address sent by the polling check; null until the first report.
        /// </summary>
        private string lastURL;

        /// <summary>
        /// Set by Loaded when no URL has been given yet, so that a later SetWebURL navigates at
        /// once instead of only storing the address.
        /// </summary>
        private bool isAlreadyLoadedBeforeSetWebURL = false;
        private Uri webUri;
        /// <summary>
        /// Percentage applied to the page body after each load; 100 means unscaled.
        /// </summary>
        private int zoomLevel;

        public event EventHandler<DynamicQRContentEventArgs> DynamicQRContentEventHandler;
        public event EventHandler<ExternalComponentInteractiveEventArgs> ExternalComponentInteractiveEventHandler;

        public WebBrowserControl()
        {
            InitializeComponent();
            this.Loaded += WebBrowserControl_Loaded;
#pragma warning disable CS0618 // I know that it's obsolete, but it's the only way, to get the URL of the webbrowser (whyever Microsoft made the HTML DOM unavailable by default...)
            myWebBrowser.LoadCompleted += MyWebBrowser_LoadCompleted;
#pragma warning restore CS0618 // I still know that it's obsolete, but it's the only way, to get the URL of the webbrowser (whyever Microsoft made the HTML DOM unavailable by default...)
            myWebBrowser.Navigated += MyWebBrowser_Navigated;
            myWebBrowser.Navigating += MyWebBrowser_Navigating;
            myTimer = new Timer();
            myTimer.Elapsed += new ElapsedEventHandler(CheckURLChanged);
            myTimer.Interval = 1000; //each 1 second
            myTimer.Enabled = true;
        }

        private void notifyInteractiveOccur()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list even if one unsubscribes in between.
            var handler = ExternalComponentInteractiveEventHandler;
            if(handler != null)
            {
                // Seconds since the Unix epoch measured from the local clock and truncated to
                // whole seconds by the int cast, e.g. 90.7 seconds past the epoch gives 90.
                long interactiveTimestamp = (int)(DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                ExternalComponentInteractiveEventArgs args = new ExternalComponentInteractiveEventArgs();
                args.interactiveTimestamp = interactiveTimestamp;
                handler(this, args);
            }
        }

        private void CheckURLChanged(Object source, ElapsedEventArgs e)
        {
            // Invoke blocks the timer thread until the UI thread has run the check, because the
            // browser may only be used from the thread that owns it.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if(myWebBrowser == null)
                    return;

                // Example: the page moves from A to B; on the next tick lastURL is A, so B is
                // reported and stored, and later ticks compare equal and stay quiet.
                if (lastURL == null || lastURL != myWebBrowser.Source.ToString())
                {
                    var handler = DynamicQRContentEventHandler;
                    if (handler != null && myWebBrowser.Source != null)
                    {
                        // lastURL is stored only here, so while nobody subscribes a change stays
                        // pending and is reported on the first tick after someone does.
                        lastURL = myWebBrowser.Source.ToString();
                        DynamicQRContentEventArgs args = new DynamicQRContentEventArgs();
                        args.content = myWebBrowser.Source.ToString();
                        args.type = "weburl";
                        handler(this, args);
                        Console.WriteLine("URL IS: " + myWebBrowser.Source.ToString());
                    }
                }
            }));
        }

        private void WebBrowserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // If SetWebURL already ran, its stored address is opened now; otherwise the flag lets
            // SetWebURL navigate on its own later.
            if (webUri != null)
            {
                myWebBrowser.Navigate(webUri);
            }
            else
            {
                isAlreadyLoadedBeforeSetWebURL = true;
            }
        }

       private void MyWebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
        
        }


        private void MyWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
        }

        private void MyWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Raised on every completed load, including the first one started by Loaded or
            // SetWebURL.
            notifyInteractiveOccur();
#pragma warning disable CS0618 // I know that it's obsolete, but it's the only way, to get the URL of the webbrowser (whyever Microsoft made the HTML DOM unavailable by default...)
            // With zoomLevel 150 the script reads document.body.style.zoom = 150/100; which the
            // page evaluates to 1.5.
            string injectCSSCode = "document.body.style.zoom = " + zoomLevel + "/100;";
            string[] jsParameters = { injectCSSCode };

            try
            {
                // The zoom script and the link loop share one try block, so a failure in the
                // script also skips the link rewrite.
                myWebBrowser.InvokeScript("eval", jsParameters);
                HTMLDocument doc = myWebBrowser.Document as HTMLDocument;
                foreach (IHTMLElement link in doc.links)
                {
                    // for prevent nothing happen, the target="_blank"-links need to be changed to target="_self" so that they will still load again in the same window
                    object val = link.getAttribute("target", 0); // 0= Case-sensitive search, 1= Case-insensitive search
                    // Any link that carries a target attribute is set to _self, whatever value it
                    // had before.
                    if (val != null){ link.setAttribute("target", "_self", 1);} // Case-insensitive search
                }

            }
            catch (Exception) { /* nevermind, no harm here, only to disable target="_blank"-links */ }
#pragma warning restore CS0618 // I still know that it's obsolete, but it's the only way, to get the URL of the webbrowser (whyever Microsoft made the HTML DOM unavailable by default...)
        }

        /// <summary>
        /// Opens the page at its natural size.
        /// </summary>
        public void SetWebURL(string url)
        {
            SetWebURL(url, 100);
        }

        /// <summary>
        /// zoomLevel is stored before the Uri is built, so it changes even if the constructor
        /// throws on a relative or malformed url.
        /// </summary>
        public void SetWebURL(string url, int zoom)
        {
            zoomLevel = zoom;
            webUri = new Uri(url, UriKind.Absolute);
            // Before Loaded the address is only stored, and WebBrowserControl_Loaded opens it.
            if (isAlreadyLoadedBeforeSetWebURL)
            {
                myWebBrowser.Navigate(webUri);
            }
        }
        #region Disable Scripts Error
        /// <summary>
        /// Reports Source without updating lastURL, so the polling timer may report the same
        /// address again on its next tick.
        /// </summary>
        public void OnNavigated(object sender, NavigationEventArgs e)
        {
            Console.WriteLine("CURRENT URL: " + myWebBrowser.Source?.ToString());

            // Runs after navigation because SetSilent reaches the native browser through the
            // current Document, which does not exist before a page is loaded.
            SetSilent(myWebBrowser, true); // make it silent

            var handler = DynamicQRContentEventHandler;
            if(handler != null)
            {
                DynamicQRContentEventArgs args = new DynamicQRContentEventArgs();
                args.content = myWebBrowser.Source.ToString();
                args.type = "weburl";
                handler(this, args);
            }
        }
        #endregion//Disable Scripts Error
        #region Script error

        //good is to use this code in any case
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            /// <summary>
            /// PreserveSig hands back the HRESULT instead of throwing, so a failed query does not
            /// raise an exception and SetSilent only checks the returned object.
            /// </summary>
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// Reaches the native IWebBrowser2 behind the WPF wrapper: the document, cast to
        /// IServiceProvider, is asked for the IWebBrowserApp service, and its Silent property,
        /// which suppresses dialog boxes such as script errors, is set by late binding.
        /// </summary>
        public static void SetSilent(System.Windows.Controls.WebBrowser browser, bool silent)
        {
            if (browser == null)
            {
                throw new ArgumentNullException("browser");
            }

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            // With no document loaded the cast yields null and nothing is set.
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // PutDispProperty makes InvokeMember write Silent through IDispatch, since the
                    // COM object has no managed Silent property.
                    webBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }
        #endregion//Script error

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The timer is disposed first so no further tick queues a check against a browser that
            // is being disposed.
            if (myTimer != null)
            {
                myTimer.Dispose();
                myTimer = null;
            }
            // Leaves the current page before Dispose releases the browser.
            myWebBrowser.Navigate("about:blank");
            myWebBrowser.Dispose();
        }

        private void myWebBrowser_Scroll(object sender, ScrollEventArgs e)
        {
            
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Shows the current address; when Source is null the message ends right after the
            // label.
            MessageBox.Show("WEB URL: " + myWebBrowser.Source?.ToString());
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
