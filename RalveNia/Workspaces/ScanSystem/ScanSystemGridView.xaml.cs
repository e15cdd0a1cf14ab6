using System.Windows.Controls;

namespace RalveNia.Workspaces.ScanSystem
{
    /// <summary>
    /// Interaction logic for ScanSystemGridView.xaml
    /// </summary>
    public partial class ScanSystemGridView : UserControl
    {
        public ScanSystemGridView()
        {
            InitializeComponent();
        }
    }
}
