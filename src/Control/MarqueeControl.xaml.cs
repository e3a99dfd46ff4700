/*
 * Scrolls one line of text from right to left forever inside a fixed-size control, with
 * configurable font, colours, shadow and speed, and raises a bubbling Click event on left-button
 * release. Text must be set before SetSpeed is called. SetSpeed measures the text, may widen it,
 * and stores in secondTime the loop duration that BeginMarquee reads. BeginMarquee then animates a
 * TranslateTransform on the label, and unloading removes that transform.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Json;
using System.Data.SQLite;
using NorvaLix.Models;
using NorvaLix.Helpers;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for MarqueeControl.xaml
    /// </summary>
    public partial class MarqueeControl : UserControl
    {
        /// <summary>
        /// Length of one full scroll in seconds, set by SetSpeed; it stays 0 until SetSpeed reaches
        /// its else branch.
        /// </summary>
        int secondTime = 0;

        public MarqueeControl()
        {
            this.InitializeComponent();

            this.PreviewMouseLeftButtonUp += (object sender, MouseButtonEventArgs args) =>
            {
                this.OnClick();
            };
        }

        /// <summary>
        /// When the control is at least four times wider than the text, the text is repeated and
        /// measured again until the ratio drops below four, so the strip stays filled. Example: a
        /// width of 800 and a text width of 100 give a ratio of 8; the text becomes four copies
        /// with gaps, and the next pass finds a ratio below 4.
        /// </summary>
        public void SetSpeed(string speed)
        {
            this.myLabel.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Size size = this.myLabel.DesiredSize;

            Console.WriteLine("WIDTH DIFF: " + (this.Width / size.Width).ToString());
            if (size.Width > 0 && this.Width / size.Width >= 4) {
                String tempMsg = this.myLabel.Text;

                // Appends three more copies, each after a run of spaces, giving four copies in
                // all.
                for(int k=0; k < 3; k++) {
                    tempMsg = tempMsg + "              " + this.myLabel.Text;
                }

                this.myLabel.Text = tempMsg;

                // The recursive call re-measures the widened text; empty text measures 0 wide and
                // goes straight to the else branch.
                this.SetSpeed(speed);
            }
            else {
                if (speed == "default")
                {
                    speed = "5";
                }

                // Control height over label height is the label's scale factor, so this.Width /
                // scaleRatio is the control width expressed in the label's unscaled units.
                double scaleRatio = (this.Height) / size.Height;

                Console.WriteLine("LABEL SIZE WIDTH: " + size.Width.ToString() + ", HEIGHT: " + size.Height.ToString() + ", WIDTH: " + this.Width.ToString() +", SCALE RATIO: " + scaleRatio.ToString());

                // Counts how many control widths the text spans, then multiplies by the seconds
                // per width. Example: height 100 and label height 50 give a ratio of 2, so a width
                // of 1000 becomes 500 units. Text 1200 wide spans ceil(2.4) = 3 widths, and speed
                // 5 gives (21 - 5) * 3 = 48 seconds.
                int numOfLine = Convert.ToInt32(Math.Ceiling(size.Width / (this.Width / scaleRatio)));
                // Speed must parse as an integer; higher speeds mean fewer seconds per width, so
                // speed 1 gives 20 seconds and speed 20 gives 1.
                int secondPerLine = 21 - int.Parse(speed);

                Console.WriteLine("NUM OF LINE: " + numOfLine.ToString() + ", SECOND PER LINE: " + secondPerLine.ToString());

                secondTime = secondPerLine * numOfLine;
            }
        }

        /// <summary>
        /// Caps the canvas at the control's own size, so the canvas is never laid out larger than
        /// the control.
        /// </summary>
        public void ValidateSize() {
            this.myCanvas.MaxWidth = this.Width;
            this.myCanvas.MaxHeight = this.Height;

            Console.WriteLine("CANVAS WIDTH: " + this.myCanvas.Width.ToString() + ", CANVAS HEIGHT: " + this.myCanvas.Height.ToString() + ", COMPONENT WIDTH: " + this.Width.ToString() + ", COMPONENT HEIGHT: " + this.Height.ToString());
        }

        /// <summary>
        /// Moves the label from the control's right edge, in unscaled units, to its own negative
        /// width, so each pass starts just off the right side and ends fully off the left. The
        /// duration comes from secondTime, so SetSpeed must run first.
        /// </summary>
        public void BeginMarquee(double blockDetailWidth)
        {
            this.myLabel.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Size size = this.myLabel.DesiredSize;

            double scaleRatio = (this.Height) / size.Height;

            DoubleAnimation moveAnimation = new DoubleAnimation();
            moveAnimation.From = (this.Width) / scaleRatio;
            moveAnimation.To = 0 - size.Width;
            moveAnimation.Duration = new Duration(TimeSpan.FromSeconds(secondTime));
            moveAnimation.RepeatBehavior = RepeatBehavior.Forever;

            TranslateTransform translate = new TranslateTransform();
            translate.BeginAnimation(TranslateTransform.XProperty, moveAnimation);

            this.myLabel.RenderTransform = translate;

            Console.WriteLine("LABEL HEIGHT: " + this.myLabel.ActualHeight.ToString());
        }

        public void SetTextMessage(string textMessage)
        {
            // Text arrives URL-encoded; "Hello%20World" and "Hello+World" both display as "Hello
            // World".
            this.myLabel.Text = WebUtility.UrlDecode(textMessage);
        }

        /// <summary>
        /// Only "regular" and "bold" are recognized; other values keep the current weight.
        /// </summary>
        public void SetFontWeight(string fontWeight) {
            if (fontWeight == "regular")
            {
                this.myLabel.FontWeight = FontWeights.Normal;
            }
            else if (fontWeight == "bold")
            {
                this.myLabel.FontWeight = FontWeights.Bold;
            }
        }

        public void SetFontFamily(string fontFamilyName) {
            this.SetFontFamily(fontFamilyName, null);
        }

        /// <summary>
        /// A GUID name plus a font object loads a cached file: the object's "file" value is looked
        /// up in the cached-resource map and joined to the local directory, and the object's "name"
        /// selects the family. A missing key throws. Any other name except "default", including a
        /// GUID without an object, loads the packaged font at Fonts/&lt;name&gt;/#&lt;name&gt;.
        /// </summary>
        public void SetFontFamily(string fontFamilyName, JsonObject fontObject) {
            Dictionary<string, string> tempCachedResourceFiles = NorvaLixConfig.GetAllCachedResourceFiles();

            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
            {
                this.myLabel.FontFamily = new FontFamily(
                    new Uri(NorvaLixConfig.LOCAL_DIRECTORY + "/" + tempCachedResourceFiles[(string)fontObject["file"]]),
                    (string)fontObject["name"]
                );
            }
            else if (fontFamilyName != "default")
            {
                this.myLabel.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }
        }

        public void setShadowColor(string shadowColor)
        {
            Console.WriteLine("SHADOW COLOR: " + shadowColor);

            // Parses the hex with System.Drawing's HTML colour parser, then copies its ARGB
            // channels into a WPF colour.
            System.Drawing.Color objColor = System.Drawing.ColorTranslator.FromHtml("#" + shadowColor);
            
            Setter setter = new Setter();
            setter.Property = UIElement.EffectProperty;
            setter.Value = new DropShadowEffect { ShadowDepth = 1, Color = System.Windows.Media.Color.FromArgb(objColor.A, objColor.R, objColor.G, objColor.B), BlurRadius = 2 };
            // The new style replaces any style the label had and carries only the drop-shadow
            // setter.
            Style style = new Style(typeof(TextBlock));
            style.Setters.Add(setter);

            this.myLabel.Style = style;
        }

        /// <summary>
        /// Hex without the '#', e.g. "00FF00".
        /// </summary>
        public void SetFontColor(string color)
        {
            var bc = new BrushConverter();
            this.myLabel.Foreground = (Brush)bc.ConvertFrom("#" + color);
        }

        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                var bc = new BrushConverter();
                this.Background = (Brush)bc.ConvertFrom("#" + color);
            }
        }

        /// <summary>
        /// Click RoutedEvent
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", 
            RoutingStrategy.Bubble, 
            typeof(RoutedEventHandler), 
            typeof(MarqueeControl));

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
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MarqueeControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Invokes the <see cref="Click"/> event. 
        /// </summary>
        private void OnClick()
        {
            this.RaiseClickEvent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("UNLOADED MARQUEE");
            // Removing the transform detaches the label from the endlessly running translate
            // animation.
            this.myLabel.RenderTransform = null;
        }
    }
}
