/*
 * Shows a text message in a label whose font is fitted by ScaleFontInsideBorderBehavior, with
 * setters for alignment, weight, font, colors, shadow, underline and a blink animation. Text set
 * before the control has loaded is only stored and is copied into the label by OnLoad; text set
 * afterwards goes straight to the label. Incoming text is URL-decoded first. A left click anywhere
 * in the control raises a bubbling Click event.
 */
using NorvaLix.Models;
using System;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Json;
using NorvaLix.Helpers;
using System.Deployment.Application;

namespace NorvaLix.Control {
    /// <summary>
    /// Interaction logic for TextMessageControl.xaml
    /// </summary>
    /// 
    public partial class TextMessageControl : UserControl {

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextMessageControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        // This method raises the Click event
        void RaiseClickEvent() {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TextMessageControl.ClickEvent);

            RaiseEvent(newEventArgs);
        }

        void OnClick() {
            RaiseClickEvent();
        }

        /// <summary>
        /// Turned on by the first OnLoad; until then the text setters only store the text.
        /// </summary>
        private bool isViewLoaded = false;

        private String textMessage = "";

        public TextMessageControl() {
            InitializeComponent();
            // Preview mouse-up runs before child elements, so every left click inside the control
            // raises Click.
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
        }

        private void OnLoad(object sender, RoutedEventArgs e) {
            // The 10 px margin is subtracted from the border's size when the behavior measures the
            // text.
            myLabel.Margin = new Thickness(10);

            //make sure its bound to the textblock
            var behaviors = Interaction.GetBehaviors(myLabel);
            // The range 320 to 4 replaces the behavior's own defaults of 120 and 4.
            var scaleBehavior = new ScaleFontInsideBorderBehavior();
            scaleBehavior.MaxFontSize = 320;
            scaleBehavior.MinFontSize = 4;
            behaviors.Add(scaleBehavior);

            // Only the first load copies the stored text; after that the setters write to the
            // label directly.
            if (!isViewLoaded) {
                myLabel.Text = textMessage;
                isViewLoaded = true;
            } 
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Only "blink" starts an animation; "none" and any other value leave the label still.
        /// </summary>
        public void BeginTextMessageAnimation(String animationType) {
            if (animationType == "none") {
                // DO NOTHING
            }
            else if (animationType == "blink") {
                RunAnimationBlink();
            }
        }

        /// <summary>
        /// Fades the label from opacity 1 to 0 over one second, then starts a new storyboard on
        /// completion, so the blink repeats with no end.
        /// </summary>
        private void RunAnimationBlink() {
            var animation = new DoubleAnimation();
            animation.From = 1;
            animation.To = 0;
            animation.Duration = new Duration(TimeSpan.FromSeconds(1));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(storyboard, myLabel);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(TextBlock.OpacityProperty));

            storyboard.Completed += (object e, EventArgs s) => {
                myLabel.Opacity = 1;
                RunAnimationBlink();
            };

            storyboard.Begin();
        }

        public void ValidateSize()
        {

        }

        public void SetAlignment(String alignment) {
            if (alignment == "left") {
                this.myLabel.TextAlignment = TextAlignment.Left;
            } else if (alignment == "center") {
                this.myLabel.TextAlignment = TextAlignment.Center;
            } else if (alignment == "right") {
                this.myLabel.TextAlignment = TextAlignment.Right;
            }
        }

        public void SetUnderline(String underline) {
            if (underline == "underline") {
                myLabel.TextDecorations = TextDecorations.Underline;
            }
        }

        /// <summary>
        /// Changes the opacity of the current background brush, so a background must already be
        /// set, e.g. by SetBackgroundColor; alpha is a 0 to 1 factor.
        /// </summary>
        public void SetAlpha(double alpha) {
            this.Background.Opacity = alpha;
        }

        public void SetTextMessage(String textMessage) {
            System.Console.WriteLine("SET TEXT MESSAGE FIRED");
            // URL decoding turns "Hello+World%21" into "Hello World!".
            this.textMessage = WebUtility.UrlDecode(textMessage);

            if (isViewLoaded) {
                System.Console.WriteLine("SET TEXT MESSAGE - CHECK VIEW HAS BEEN LOADED");
                this.myLabel.Text = this.textMessage;
            } 
        }

        /// <summary>
        /// Replaces the label's whole Style with one holding only a drop shadow of depth 6 and blur
        /// 8; shadowColor is hex without '#'.
        /// </summary>
        public void setShadowColor(String shadowColor) {
            var effectSetter = new Setter();
            effectSetter.Property = TextBlock.EffectProperty;
            effectSetter.Value = new DropShadowEffect { ShadowDepth = 6, BlurRadius = 8, Color = (Color)ColorConverter.ConvertFromString("#"+shadowColor) };
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(effectSetter);
            myLabel.Style = style;
        }

        /// <summary>
        /// Decodes and applies text just as SetTextMessage does.
        /// </summary>
        public void SetTextHTML(String textMessage) {
            this.textMessage = WebUtility.UrlDecode(textMessage);

            if (isViewLoaded) {
                this.myLabel.Text = this.textMessage;
            }
        }

        public void SetFontWeight(String fontWeight) {
            if (fontWeight == "regular") {
                this.myLabel.FontWeight = FontWeights.Normal;
            }
            else if (fontWeight == "bold") {
                this.myLabel.FontWeight = FontWeights.Bold;
            }
        }

        public void SetFontFamily(String fontFamilyName) {
            this.SetFontFamily(fontFamilyName, null);
        }

        /// <summary>
        /// A GUID name with a font object loads a font file from the local directory, using the
        /// family name in fontObject["name"]. A GUID without an object, or any other name except
        /// "default", loads an embedded font, e.g. "Roboto" becomes "./Fonts/Roboto/#Roboto".
        /// "default" keeps the current font.
        /// </summary>
        public void SetFontFamily(String fontFamilyName, JsonObject fontObject) {
            Dictionary<String, String> files = NorvaLixConfig.GetAllCachedResourceFiles();

            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null) {
                this.myLabel.FontFamily = new FontFamily(new Uri("file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/"), "./#" + (String)fontObject["name"]);
            } 
            else if (fontFamilyName != "default") {
                this.myLabel.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }
        }

        /// <summary>
        /// color is hex without '#', e.g. "FFFFFF" for white; an unparsable string makes the
        /// converter throw.
        /// </summary>
        public void SetFontColor(String color) {
            var bc = new BrushConverter();
            myLabel.Foreground = (Brush)bc.ConvertFrom("#" + color);
        }

        public void SetBackgroundColor(String color) {
            var bc = new BrushConverter();
            this.Background = (Brush)bc.ConvertFrom("#" + color);
        }
    }
}
