/*
 * Hosts a WebBrowser that shows an analog clock drawn in HTML by a jQuery plugin. On Loaded the
 * control builds a page sized to its current ActualWidth and ActualHeight, with bgColor as the
 * page background, and loads it through NavigateToString. The page pulls its script files from a
 * JS folder. When the page arrives, OnNavigated silences the browser and injects a handler that
 * swallows script errors, and OnLoadCompleted hides body scrolling. A left-button release anywhere
 * on the control is re-raised as the bubbling Click routed event.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for AnalogClockControl.xaml
    /// </summary>
    public partial class AnalogClockControl : UserControl
    {
        /// <summary>
        /// Hex color without the leading '#', which is added in the page CSS. It is read only when
        /// UserControl_Loaded builds the page, so setting it later does not recolor a page already
        /// shown.
        /// </summary>
        private string bgColor = "000000";

        public AnalogClockControl()
        {
            InitializeComponent();


            // Hooks the preview phase, which tunnels before the bubbling phase, so Click is raised
            // even when a child marks the normal mouse-up as handled.
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
        }

        /// <summary>
        /// The value is not checked here; it goes straight into the CSS of the next page that is
        /// built.
        /// </summary>
        public void SetBackgroundColor(string color)
        {
            bgColor = color;
        }


        /// <summary>
        /// The sender is cast directly, so attaching this handler to anything other than a
        /// WebBrowser throws InvalidCastException.
        /// </summary>
        public void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            string script = "document.body.style.overflow ='hidden';";
            WebBrowser wb = (WebBrowser)sender;
            wb.InvokeScript("execScript", new Object[] { script, "JavaScript" });
        }

        public void OnNavigated(object sender, NavigationEventArgs e)
        {
            // Runs on every navigation, so each new document gets a silent browser before its
            // scripts run.
            SetSilent(myWebBrowser, true); // make it silent


            WebBrowser wb = sender as WebBrowser;
            dynamic doc = wb.Document;
            dynamic script = doc.createElement("script");
            script.type = "text/javascript";

            // Returning true from window.onerror stops the browser's default error reporting for
            // script errors on this page.
            script.text = "window.onerror = function(msg,url,line) {return true;}";


            // Calls are late-bound through dynamic, so the document must have a head element when
            // this runs.
            doc.head.appendChild(script);

        }

        /// <summary>
        /// Asks the document's COM service provider for the underlying browser object, then sets
        /// its Silent property through a late-bound IDispatch property put. It does nothing when
        /// the document is not yet available or does not expose the provider, or when the query
        /// yields null.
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
                // Because of PreserveSig, the returned HRESULT is ignored here; success is judged
                // only by whether the out object is non-null.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        /// <summary>
        /// Managed declaration of the COM service-provider interface. PreserveSig makes
        /// QueryService return its HRESULT instead of throwing.
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        //This is a routed event, which can travel up and down the object model tree
        //Declare a custom event ClickEvent
        //It is a static read-only object, has event handler, result type is RoutedEvent
        //Define the name, which is used to refer to the event in markup
        public static readonly RoutedEvent ClickEvent = EventManager
        .RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(AnalogClockControl));

        //Define an event handler
        public event RoutedEventHandler Click
        {
            add
            {
                this.AddHandler(ClickEvent, value);
            }
            remove
            {
                this.RemoveHandler(ClickEvent, value);
            }
        }

        private void RaiseClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ClickEvent);
            this.RaiseEvent(args);
        }

        private void OnClick()
        {
            RaiseClickEvent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //Fix WebBrowser crash with messages like:
            //Critical Error:  Attempt to use MSHTML API that was not registered.[TI_INVOKE_FAILED]
            // Causing the application to terminate with code -1073741819
            myWebBrowser.NavigateToString("about:blank");
            myWebBrowser.Dispose();
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Resolved from the process's current directory, so the scripts load only if a JS
            // folder exists there.
            string jsPath = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "JS");
            string str = string.Empty;

            str += "<html>";
            str += "<head>";
            // Requests IE 11 document mode from the hosted engine so the jQuery scripts run in a
            // standards mode.
            str += "<meta http-equiv='X-UA-Compatible' content='IE=11' />";
            str += "<script src='" + jsPath + "\\jquery-latest.min.js' type='text/javascript'></script>";
            str += "<script src='" + jsPath + "\\jquery.thooClock.js' type='text/javascript'></script>";
            str += "<style type='text/css'>";
            // Sizes are the control's size at load time; for example, 300 by 200 gives width 300px
            // and height 200px. Later resizes leave the page unchanged.
            str += "body, table { width: " + this.ActualWidth.ToString() + "px; height: " + this.ActualHeight.ToString() + "px; background: #"+ bgColor + "; }";
            str += "td { vertical-align: middle; text-align: center; }";
            str += "</style>";
            Console.WriteLine(str);

            str += "</head>";
            str += "<body style='margin: 0px; overflow: hidden; text-align: center;'>";
            str += "<table >";
            str += "<tr>";
            str += "<td>";
            str += "<div id='myclock'>";
            str += "</div>";
            str += "</td>";
            str += "</tr>";
            str += "</table>";
            str += "</body>";
            str += "<script type='text/javascript'>";
            str += "$(document).ready(function() { ";
            // Clock diameter is the smaller body side minus 28; for example, a 300 by 200 body
            // gives size 172.
            str += "$('#myclock').thooClock({size: $('body').width() < $('body').height()? $('body').width() - 28: $('body').height() - 28, dialBackgroundColor: '#ffffff'});";
            str += "});";
            str += "</script>";
            str += "</html>";

            // Loading the string raises Navigated and then LoadCompleted, which run the two
            // handlers above.
            myWebBrowser.NavigateToString(str);
        }
    }
}
