using NorvaLix.Helpers;
using System;
using System.Collections.Generic;
using System.Json;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for DateTimeControl.xaml
    /// </summary>
    public partial class DateTimeControl : UserControl
    {
        /// <summary>
        /// Only the eight exact format strings below are recognised. Any other value, including
        /// null, leaves the label text unchanged.
        /// </summary>
        private string format = null;
        BehaviorCollection behavior;
        ScaleFontInsideBorderBehavior scaleFontBehavior;

        private bool isViewLoaded = false;
        private System.Timers.Timer myTimer = null;

        public DateTimeControl()
        {
            InitializeComponent();

            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
        }

        public void SetFormat(string format)
        {
            this.format = format;
        }

        /// <summary>
        /// Shows the time at once, then refreshes once a second while the control is loaded.
        /// </summary>
        public void BeginDateTime()
        {
            DisplayDateTimeOnLabel();
            myTimer = new System.Timers.Timer();
            //Assign to have a Elapsed event execute DisplayDateTime method
            myTimer.Elapsed += DisplayDateTime;

            //fire the timer every second to call this function
            myTimer.Interval = 1000;
            myTimer.Enabled = true;
        }

        //An event handler for the timer's elapsed event, result type is void
        public void DisplayDateTime(object source, ElapsedEventArgs e)
        {

            // Elapsed runs on a thread-pool thread. Invoke blocks until the label has been updated
            // on the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Each tick detaches the font-scaling behaviour before changing the text. It is
                // attached again only in UserControl_Loaded.
                if(behavior != null)
                    behavior.Remove(scaleFontBehavior);
                DisplayDateTimeOnLabel();
            });
        }

        public void DisplayDateTimeOnLabel()
        {
            // Updates are skipped until Loaded has run. A timer started earlier therefore does
            // nothing until then.
            if (!isViewLoaded)
                return;

            if (format == "d M Y")
            {
                // Month names come from the current culture, and HH is the 24-hour clock in every
                // format below.
                myLabel.Text = DateTime.Now.ToString("d MMM yyyy");

            } else if(format == "M d, Y")
            {
                myLabel.Text = DateTime.Now.ToString("MMM d, yyyy");
            } else if (format == "d M Y H:i:s")
            {
                myLabel.Text = DateTime.Now.ToString("d MMM yyyy HH:mm:ss");

            } else if (format == "d M Y H:i")
            {
                myLabel.Text = DateTime.Now.ToString("d MMM yyyy HH:mm");

            }
            else if (format == "M d, Y H:i:s")
            {
                myLabel.Text = DateTime.Now.ToString("MMM d, yyyy HH:mm:ss");
            } else if (format == "M d, Y H:i"){

                myLabel.Text = DateTime.Now.ToString("MMM d, yyyy HH:mm");
            } else if (format == "H:i:s")
            {
                myLabel.Text = DateTime.Now.ToString("HH:mm:ss");

            } else if (format == "H:i")
            {
                myLabel.Text = DateTime.Now.ToString("HH:mm");
            }
        }
        public void SetFontFamily(string fontFamilyName)
        {
            SetFontFamily(fontFamilyName, null);
        }

        public void SetFontFamily(string fontFamilyName, JsonObject fontObject)
        {
            Dictionary<string, string> names = NorvaLixConfig.GetAllCachedResourceFiles();

            // Same font lookup rules as BuildingDirectoyControl.SetFontFamily. "default" keeps the
            // label's inherited font.
            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
                myLabel.FontFamily = new FontFamily(new Uri("file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/"), "./#" + (string)fontObject["name"]);
            else if (fontFamilyName != "default")
                myLabel.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
        }

        public void SetFontColor(string color)
        {
            BrushConverter bc = new BrushConverter();
            // color is hex without '#'. An unparsable value makes BrushConverter throw.
            myLabel.Foreground = (Brush)bc.ConvertFrom("#" + color);
        }
        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                BrushConverter bc = new BrushConverter();
                this.Background = (Brush)bc.ConvertFrom("#" + color);
            }
        }

        //This is a routed event, which can travel up and down the object model tree
        //Declare a custom event ClickEvent
        //It is a static read-only object, has event handler, result type is RoutedEvent
        //Define the name, which is used to refer to the event in markup
        public static readonly RoutedEvent ClickEvent = EventManager
        .RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(DateTimeControl));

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

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            behavior = Interaction.GetBehaviors(myLabel);
            scaleFontBehavior = new ScaleFontInsideBorderBehavior();
            // The text is scaled between 4 and 320 points to fit inside the Border.
            scaleFontBehavior.MaxFontSize = 320;
            scaleFontBehavior.MinFontSize = 4;

            // Loaded can fire more than once. Each time, a new behaviour instance is attached and
            // replaces the stored one.
            behavior.Add(scaleFontBehavior);

            // Only the first Loaded triggers an immediate display. After that the timer keeps the
            // text current.
            if(!isViewLoaded)
            {
                isViewLoaded = true;
                DisplayDateTimeOnLabel();
            }
            if (myTimer != null)
                myTimer.Start();

        }

        /// <summary>
        /// The timer stops while the control is out of the tree; Loaded starts it again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (myTimer != null)
                myTimer.Stop();
        }
    }
}
