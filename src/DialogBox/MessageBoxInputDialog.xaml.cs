/*
 * Code-behind for a modal text-input window. ResponseText reads and writes the text box directly.
 * The button sets DialogResult to true, which closes a window opened with ShowDialog and makes
 * that call return true.
 */
using System.Windows;

namespace NorvaLix.DialogBox
{
    /// <summary>
    /// Interaction logic for MessageBoxInputDialog.xaml
    /// </summary>
    public partial class MessageBoxInputDialog : Window
    {
        public MessageBoxInputDialog()
        {
            InitializeComponent();
        }

        public string ResponseText
        {
            get { return ResponseTextBox.Text; }
            set { ResponseTextBox.Text = value; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
