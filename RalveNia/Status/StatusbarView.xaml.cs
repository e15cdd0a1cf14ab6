using System.Windows.Controls;

namespace RalveNia.Status
{
    /// <summary>
    /// Interaction logic for StatusbarView.xaml
    /// </summary>
    public partial class StatusbarView : UserControl
    {
        public StatusbarView()
        {
            InitializeComponent();
        }
    }
}
