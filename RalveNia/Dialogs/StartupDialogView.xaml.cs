/*
 * Code-behind for the startup dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalveNia.Dialogs
{
    public partial class StartupDialogView : UserControl
    {
        public StartupDialogView()
        {
            InitializeComponent();
        }
    }
}
