/*
 * Renders a building directory as rows of InfoTableData built from a JSON array. Callers store the
 * raw settings first: the array through setDirectories, plus font size, colors, font family and
 * background. Only on Loaded are these copied into one row per array element, with every row
 * sharing the same colors, font sizes and font family. The control then sets DataContext to itself
 * so markup can bind to BuildingDirectories. Settings changed after Loaded do not reach existing
 * rows, and a null array at Loaded throws. A left-button release is re-raised as the bubbling
 * Click routed event.
 */
using NorvaLix;
using NorvaLix.Control;
using NorvaLix.Helpers;
using NorvaLix.Models;
using System;
using System.Collections.Generic;
using System.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for BuildingDirectoyControl.xaml
    /// </summary>
    public partial class BuildingDirectoyControl : UserControl
    {
        //Buildings Information
        private List<InfoTableData> buildingDirectories;
        /// <summary>
        /// Each element is read as an object with title, subtitle, subtitle2, subtitle3 and value
        /// entries, each cast to string.
        /// </summary>
        private JsonArray directories;
        /// <summary>
        /// A relative size that is scaled by the control width in the Loaded handler, not a pixel
        /// size.
        /// </summary>
        private int fontSize;
        /// <summary>
        /// Stored with the '#' already prefixed by SetColor.
        /// </summary>
        private string titleColor, subtitleColor, valueColor, dividerColor;
        /// <summary>
        /// Stays null when the name is "default", or when a GUID name comes without a font object.
        /// </summary>
        private FontFamily fontFamily;


        public BuildingDirectoyControl()
        {
            InitializeComponent();
            buildingDirectories = new List<InfoTableData>();
            Loaded += BuildingDirectoyControl_Loaded;

            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
        }

        private void BuildingDirectoyControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Scales fontSize/7 by each 100 px of width. For example, fontSize 14 at width 500
            // gives 2.0 × 5.0 = 10, so subtitles get 7. A fontSize of 0 yields 0 and a subtitle
            // size of -3.
            int baseFontSize = (int)((fontSize / 7.0) * (ActualWidth / 100.0));
            int baseSmallFontSize = baseFontSize - 3;
            Console.WriteLine("ACTUAL WIDTH: " + ActualWidth + ", BASE FONT SIZE: " + baseFontSize);
            // The list is replaced, not appended to, so a second Loaded rebuilds the rows from the
            // array instead of duplicating them.
            buildingDirectories = new List<InfoTableData>();
            for (int i = 0; i < directories.Count; i++)
            {
                string title = (string)directories[i]["title"];
                string subtitle = (string)directories[i]["subtitle"];
                string subtitle2 = (string)directories[i]["subtitle2"];
                string subtitle3 = (string)directories[i]["subtitle3"];
                string value = (string)directories[i]["value"];

                buildingDirectories.Add(new InfoTableData()
                {
                    title = title,
                    subtitle = subtitle,
                    subtitle2 = subtitle2,
                    subtitle3 = subtitle3,
                    value = value,
                    titleColor = titleColor,
                    subtitleColor = subtitleColor,
                    valueColor = valueColor,
                    dividerColor = dividerColor,
                    titleFontSize = baseFontSize,
                    subtitleFontSize = baseSmallFontSize,
                    valueFontSize = baseFontSize,
                    fontFamily = fontFamily
                });
            }
            // Set only after the list is complete, because BuildingDirectories raises no change
            // notification that would update bindings later.
            DataContext = this;
        }

        /// <summary>
        /// Only keeps the reference; rows are built from it at the next Loaded.
        /// </summary>
        public void setDirectories(JsonArray directories)
        {
            this.directories = directories;
        }

        /// <summary>
        /// Only the exact string "transparent" selects a transparent brush. Otherwise the color is
        /// hex without '#', and ConvertFrom throws on text it cannot parse.
        /// </summary>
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

        public void setFontSize(int fontSize)
        {
            this.fontSize = fontSize;
        }

        /// <summary>
        /// Each argument is hex without '#'; only the stored strings change until the next Loaded
        /// copies them into rows.
        /// </summary>
        public void SetColor(string titleColor, string subtitleColor, string valueColor, string dividerColor)
        {
            this.titleColor = "#" + titleColor;
            this.subtitleColor = "#" + subtitleColor;
            this.valueColor = "#" + valueColor;
            this.dividerColor = "#" + dividerColor;

            Console.WriteLine("TITLE COLOR: " + this.titleColor);
        }

        public void SetFontFamily(string fontFamilyName)
        {
            SetFontFamily(fontFamilyName, null);
        }

        /// <summary>
        /// A GUID name with a font object loads the font named in that object from files in the
        /// local directory. Any other name except "default" loads an application resource from
        /// Fonts/&lt;name&gt;/ with family &lt;name&gt;. Otherwise the family is null.
        /// </summary>
        public void SetFontFamily(string fontFamilyName, JsonObject fontObject)
        {
            Dictionary<string, string> names = NorvaLixConfig.GetAllCachedResourceFiles();

            FontFamily ff = null;
            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
                ff = new FontFamily(new Uri("file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/"), "./#" + (string)fontObject["name"]);
            else if (fontFamilyName != "default")
            {
                Console.WriteLine("DO HERE2");
                ff = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }

            this.fontFamily = ff;
        }

        /// <summary>
        /// Returns the list built at the last Loaded; it is empty before that.
        /// </summary>
        public List<InfoTableData> BuildingDirectories
        {
            get { return buildingDirectories; }
        }

        //This is a routed event, which can travel up and down the object model tree
        //Declare a custom event ClickEvent
        //It is a static read-only object, has event handler, result type is RoutedEvent
        //Define the name, which is used to refer to the event in markup
        public static readonly RoutedEvent ClickEvent = EventManager
        .RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BuildingDirectoyControl));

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
    }
}
