namespace RalveNia.Workspaces.Preview.Tree
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for HeadItemView.xaml
  /// </summary>
  public partial class HeadItemView : UserControl
  {
    public HeadItemView()
    {
      InitializeComponent();
    }
  }
}
