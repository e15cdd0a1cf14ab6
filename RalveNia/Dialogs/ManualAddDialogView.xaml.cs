/*
 * Code-behind for the manual add dialog view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalveNia.Dialogs
{
    public partial class ManualAddDialogView : UserControl
    {
        public ManualAddDialogView()
        {
            InitializeComponent();
        }
    }
}
