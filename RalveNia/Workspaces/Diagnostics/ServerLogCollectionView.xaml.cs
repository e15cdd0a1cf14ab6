/*
 * Code-behind for the server log tab view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace RalveNia.Workspaces.Diagnostics
{
    public partial class ServerLogCollectionView : UserControl
    {
        public ServerLogCollectionView()
        {
            InitializeComponent();
        }
    }
}
