/*
 * Code-behind for the new scan system dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalveNia.Dialogs
{
    public partial class NewScanSystemDialogView : UserControl
    {
        public NewScanSystemDialogView()
        {
            InitializeComponent();
        }
    }
}
