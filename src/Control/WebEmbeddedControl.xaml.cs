/*
 * Displays a caller-supplied HTML fragment in a WebBrowser and turns left mouse button releases on
 * the control into a bubbling Click routed event. SetTextHTML URL-decodes the fragment and
 * prepends a head that requests the IE=Edge document mode and a black body with no margin. On each
 * navigation, script error dialogs are silenced and a window.onerror handler is injected; after
 * loading, the body's scrollbars are hidden. Unloaded replaces the content and disposes the
 * browser.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace NorvaLix.Control
{
    public partial class WebEmbeddedControl : UserControl
    {
        /// <summary>
        /// Registered once for the type; the Click accessors attach handlers to it, and
        /// RaiseClickEvent raises it with bubbling so ancestors receive it too.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WebEmbeddedControl));

        

        public WebEmbeddedControl()
        {
            InitializeComponent();
            // The preview event tunnels from the root down, so this handler sees the release
            // before child elements handle it.
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
        }

        public void SetTextHTML(string textHTML)
        {
            String correctHTML = string.Empty;
            correctHTML += "<head>";
            correctHTML += "<meta http-equiv='X-UA-Compatible' content='IE=Edge' />";
            correctHTML += "<style>body { margin: 0px; background: black; }</style>";
            correctHTML += "</head>";
            // UrlDecode turns %XX escapes and + into characters, e.g. %3Cp%3EHi+there%3C%2Fp%3E
            // becomes <p>Hi there</p>.
            correctHTML += WebUtility.UrlDecode(textHTML);

            this.myWebBrowser.NavigateToString(correctHTML);
        }

        public void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            // http://stackoverflow.com/questions/3094907/hiding-scrollbars-on-a-webbrowser-control
            String js = "document.body.style.overflow ='hidden';";
            WebBrowser wb = ((WebBrowser)sender);
            // execScript takes the code and its language name; this runs after loading because the
            // body exists only then.
            wb.InvokeScript("execScript", new object[] { js, "JavaScript" });
        }

        public void OnNavigated(object sender, NavigationEventArgs e)
        {
            SetSilent(myWebBrowser, true); // make it silent

            WebBrowser wb = (sender as WebBrowser);
            // dynamic gives late-bound access to the COM document, so a missing head would fail
            // only at run time; SetTextHTML always supplies one.
            dynamic doc = wb.Document;
            dynamic script = doc.createElement("script");
            script.type = "text/javascript";
            // Returning true from window.onerror marks the error as handled, so the page shows no
            // error prompt.
            script.text = "window.onerror = function(msg,url,line) {return true;}";
            doc.head.appendChild(script);
        }

        #region Disable Scripts Error

        //good is to use this code in any case
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// IWebBrowser2 is obtained through the document's service provider and its Silent property
        /// is set; nothing happens when no document exists yet.
        /// </summary>
        public static void SetSilent(System.Windows.Controls.WebBrowser browser, bool silent)
        {
            if (browser == null)
            {
                throw new ArgumentNullException("browser");
            }

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    webBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }
        #endregion//Disable Scripts Error

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(WebEmbeddedControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        private void OnClick()
        {
            RaiseClickEvent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Replaces the displayed content before Dispose releases the browser.
            myWebBrowser.NavigateToString("about:blank");
            myWebBrowser.Dispose();
        }
    }
}
