/*
 * Code-behind for the about dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalveNia.Dialogs
{
    public partial class AboutDialogView : UserControl
    {
        public AboutDialogView()
        {
            InitializeComponent();
        }
    }
}
