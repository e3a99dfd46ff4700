/*
 * Shows scrolling text by generating an HTML page with a marquee element and loading it into a WPF
 * WebBrowser. The setters only store strings, already shaped for CSS, in fields that RunMarquee
 * reads, so they must be called before RunMarquee; any setting left unset contributes an empty
 * string. After navigation, the browser's Silent property is set through COM, and after loading, a
 * script hides the page's scrollbars. Left-button release raises a bubbling Click event.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Net;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for MarqueeHTMLControl.xaml
    /// </summary>
    public partial class MarqueeHTMLControl : UserControl
    {
        /// <summary>
        /// Each of these values is HTML-encoded when RunMarquee inserts it into the page.
        /// </summary>
        private String textMessage = String.Empty;
        private String fontWeight = String.Empty;
        private String fontFamilyName = String.Empty;
        private String fontColor = String.Empty;
        private String bgColor = String.Empty;
        private String marqueeSpeed = String.Empty;

        public MarqueeHTMLControl()
        {
            this.InitializeComponent();

            this.PreviewMouseLeftButtonUp += (object sender, MouseButtonEventArgs args) =>
            {
                this.OnClick();
            };
        }

        public void SetTextMessage(string textMessage)
        {
            this.textMessage = WebUtility.UrlDecode(textMessage);
        }

        public void SetFontWeight(string fontWeight)
        {
            if (fontWeight == "regular")
            {
                this.fontWeight = "normal";
            }
            else if (fontWeight == "bold")
            {
                this.fontWeight = "bold";
            }
        }

        public void SetFontFamily(string fontFamilyName)
        {
            if (fontFamilyName != "default")
            {
                // Upper-cases the first letter, e.g. "roboto" becomes "Roboto", and RunMarquee
                // uses the result as both folder name and file prefix; an empty string makes
                // First() throw.
                this.fontFamilyName = fontFamilyName.First().ToString().ToUpper() + fontFamilyName.Substring(1);
            }
        }

        public void SetFontColor(string color)
        {
            this.fontColor = "#" + color;
        }

        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.bgColor = "transparent";
            }
            else
            {
                this.bgColor = "#" + color;
            }
        }

        /// <summary>
        /// Speed becomes the marquee's scrollamount, the number of pixels moved per step; "default"
        /// uses 6.
        /// </summary>
        public void SetSpeed(string speed) {
            if (speed == "default")
            {
                this.marqueeSpeed = "6";
            }
            else {
                this.marqueeSpeed = speed;
            }
        }

        public void RunMarquee()
        {
            String html = String.Empty;

            html = html + "<html>";
            html = html + "<head>";
            // The meta tag asks the embedded browser for IE11 document mode rather than its
            // default legacy mode.
            html = html + "<meta http-equiv='X-UA-Compatible' content='IE=11' />";

            html = html + "<style type='text/css'>";

            html = html + "@font-face { font-family: 'CustomFont'; src: url('pack://application:,,,/Fonts/" + WebUtility.HtmlEncode(fontFamilyName) + "/" + WebUtility.HtmlEncode(fontFamilyName) + "-Regular.ttf'); }";

            html = html + "body { font-family: CustomFont; }";

            html = html + "</style>";

            html = html + "</head>";

            html = html + "<body style='margin: 0px; padding: 0px; overflow: hidden; background: " + WebUtility.HtmlEncode(this.bgColor) + ";'>";

            // A font size of 55vh is 55% of the page height, and a line-height equal to the
            // control height centres the single line vertically.
            html = html + "<marquee style='height: " + this.Height + "px;  font-size: 55vh; font-weight: " + WebUtility.HtmlEncode(fontWeight) + "; color: " + WebUtility.HtmlEncode(fontColor) + "; line-height: " + this.Height + "px;' behavior='scroll' direction='left' scrollamount='" + WebUtility.HtmlEncode(this.marqueeSpeed) + "'>" + WebUtility.HtmlEncode(this.textMessage) + "</marquee>";

            html = html + "</body>";

            html = html + "</html>";

            this.myWebBrowser.NavigateToString(html);
        }

        /// <summary>
        /// Once the page has loaded, runs a script through execScript that hides the body's
        /// scrollbars.
        /// </summary>
        public void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            const string disableScrollBars = "document.body.style.overflow ='hidden';";
            WebBrowser webBrowser = (WebBrowser)sender;
            webBrowser.InvokeScript("execScript", new object[] { disableScrollBars, "JavaScript" });
        }

        public void OnNavigated(object sender, NavigationEventArgs e)
        {
            SetSilent(myWebBrowser, true);
        }

        /// <summary>
        /// Reaches the underlying IWebBrowser2 by querying the document's IOleServiceProvider, then
        /// sets Silent through late-bound IDispatch, which suppresses the browser's dialog boxes
        /// such as script error prompts. If the document is not a service provider, or no object
        /// comes back, nothing changes.
        /// </summary>
        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");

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
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }
        
        /// <summary>
        /// COM declaration of the service-provider interface; PreserveSig makes QueryService return
        /// its HRESULT as an int instead of raising an exception.
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// Click RoutedEvent
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(MarqueeHTMLControl));

        /// <summary>
        /// Occurs when the control is clicked.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add
            {
                AddHandler(ClickEvent, value);
            }
            remove
            {
                RemoveHandler(ClickEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="Click"/> event. 
        /// </summary>
        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MarqueeHTMLControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Invokes the <see cref="Click"/> event. 
        /// </summary>
        private void OnClick()
        {
            this.RaiseClickEvent();
        }
    }
}
