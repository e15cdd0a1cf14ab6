/*
 * Code-behind for the discovery dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalveNia.Dialogs
{
    public partial class DiscoveryDialogView : UserControl
    {
        public DiscoveryDialogView()
        {
            InitializeComponent();
        }
    }
}
