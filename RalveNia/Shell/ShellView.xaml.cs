using System.Windows;
using System.Windows.Controls;

namespace RalveNia.Shell
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
