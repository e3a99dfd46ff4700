using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for LiveStreamControl.xaml
    /// </summary>
    public partial class LiveStreamControl : UserControl
    {
        private string mediaURL;

        public LiveStreamControl()
        {
            this.InitializeComponent();

            this.PreviewMouseLeftButtonUp += (object sender, MouseButtonEventArgs args) =>
            {
                this.OnClick();
            };
        }

        public void SetVideoURL(string url)
        {
            // Native libvlc is looked up under libvlc in the current working directory.
            // IntPtr.Size of 4 means a 32-bit process, which picks win-x86; otherwise win-x64.
            var libDirectory = new System.IO.DirectoryInfo(System.IO.Path.Combine(
                System.IO.Directory.GetCurrentDirectory(), "libvlc", System.IntPtr.Size == 4 ? "win-x86" : "win-x64"));

            var options = new string[]
            {
               // VLC options can be given here. Please refer to the VLC command line documentation.
            };

            // A player must exist before Play, and this call creates one each time the method
            // runs.
            myMediaElement.SourceProvider.CreatePlayer(libDirectory, options);
            myMediaElement.SourceProvider.MediaPlayer.Play(url);
        }

        /// <summary>
        /// Click RoutedEvent
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(LiveStreamControl));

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
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ClickEvent);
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
            // Disposing the source provider on unload releases the player and its native
            // resources.
            myMediaElement.SourceProvider.Dispose();
        }
    }
}
