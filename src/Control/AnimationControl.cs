using NorvaLix;
using NorvaLix.Control;
using NorvaLix.Helpers;
using System;
using System.IO;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfAnimatedGif;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for AnimationControl.xaml
    /// </summary>
    public partial class AnimationControl : UserControl
    {
        public AnimationControl()
        {
            InitializeComponent();

            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
        }

        //This is a routed event, which can travel up and down the object model tree
        //Declare a custom event ClickEvent
        //It is a static read-only object, has event handler, result type is RoutedEvent
        //Define the name, which is used to refer to the event in markup
        public static readonly RoutedEvent ClickEvent = EventManager
        .RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(AnimationControl));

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

        /// <summary>
        /// url must be absolute. A relative value throws UriFormatException, which is not caught
        /// here.
        /// </summary>
        public void SetImageURL(string url)
        {
            try
            {
                //If you set a valid animation to ImageBehavior.AnimatedSource on an Image instance
                //ImageBehavior binds the AnimatedSource to the Source property of the Image.
                //Therefore, it doesn't need to bind the source property of Image with the same data source.
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(url, UriKind.Absolute);
                bi.EndInit();

                ImageBehavior.SetAnimatedSource(myImageControl, bi);
            } 
            catch(NotSupportedException e)
            {
                // Forces finalizers to run so any handle still held on the file is released before
                // File.Delete.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                myImageControl.Source = null;
                // Only a plain local path matches here, so remote URLs are never deleted. An
                // IOException during the delete is swallowed.
                if (File.Exists(url))
                {
                    try
                    {
                        File.Delete(url);
                    }
                    catch (IOException ex)
                    {
                        ex.StackTrace.ToString();
                    }
                }
                e.StackTrace.ToString();
            }
        }

        /// <summary>
        /// Any other value leaves Stretch as it was.
        /// </summary>
        public void SetScaleType(string scaleType)
        {
            if (scaleType == "centercrop")
            {
                myImageControl.Stretch = Stretch.UniformToFill;
            }
            else if (scaleType == "inside")
            {
                myImageControl.Stretch = Stretch.Uniform;
            }
            
        }
        /// <summary>
        /// color is hex without '#'. An unparsable value makes BrushConverter throw. Only the exact
        /// string "transparent" selects a transparent background.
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

        private void DoMediaEnded(object sender, RoutedEventArgs e)
        {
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
            // Clears the image so the control no longer holds the decoded bitmap after unloading.
            myImageControl.Source = null;
        }

    }
}
