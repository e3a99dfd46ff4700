/*
 * Code-behind for a placeholder control that only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorvaLix.Control
{
    /// <summary>
    /// Interaction logic for NotFoundControl.xaml
    /// </summary>
    public partial class NotFoundControl : System.Windows.Controls.UserControl
    {
        public NotFoundControl()
        {
            InitializeComponent();
        }
    }
}
