namespace RalveNia.Workspaces.Preview.Tree
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for CameraOrLaserItemView.xaml
  /// </summary>
  public partial class CameraOrLaserItemView : UserControl
  {
    public CameraOrLaserItemView()
    {
      InitializeComponent();
    }

  }
}
