/*
 * Shows one image in myImageControl, sets how that image fills the control, and turns a
 * left-button release anywhere over the control into a bubbling Click routed event.
 */
using System.Windows;
using System.Windows.Media;

namespace NorvaLix.Control
{
    /// <summary>
    /// Shows the QR code of the content that a web block last showed; MainWindow fills
    /// myImageControl when that content changes.
    /// </summary>
    public partial class DynamicQRCodeControl : System.Windows.Controls.UserControl
    {
        public DynamicQRCodeControl()
        {
            this.InitializeComponent();

            // The tunnelling Preview event reaches this control before its children, so a child
            // that handles the button release cannot stop Click.
            this.PreviewMouseLeftButtonUp += (object sender, System.Windows.Input.MouseButtonEventArgs args) =>
            {
                this.RaiseClickEvent();
            };
        }

        /// <summary>
        /// Any other value, null included, leaves Stretch as it was; "centercrop" crops to fill,
        /// "inside" letterboxes and "stretch" distorts to fill.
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
            else if (scaleType == "stretch")
            {
                myImageControl.Stretch = Stretch.Fill;
            }
        }

        /// <summary>
        /// With Bubble routing, handlers on containers such as the window also receive the click.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(DynamicQRCodeControl));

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

        private void RaiseClickEvent()
        {
            RaiseEvent(new RoutedEventArgs(ClickEvent));
        }
    }
}
