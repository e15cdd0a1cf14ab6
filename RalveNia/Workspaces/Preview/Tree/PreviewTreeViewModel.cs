/*
 * Builds the preview tree from the scan system model, one head item per scan head, and decides
 * which profiles the preview should draw. UpdateTree must run before the filter and statistics
 * calls, since it rebuilds the head lookup they use; PreviewViewModel calls it on activation.
 * Selection commands act on every head or item, and check states roll up through the head items.
 */
namespace RalveNia.Workspaces.Preview.Tree
{
  using Caliburn.Micro;
  using JoeScan.Pinchot;
  using Models;
  using ScanSystemBuilder;
  using System;
  using System.Collections.Generic;

  public class PreviewTreeViewModel : Screen
  {
    public ScanSystemManager Manager { get; }

    public IObservableCollection<HeadItemViewModel> HeadItems { get; } = new BindableCollection<HeadItemViewModel>();

    public PreviewTreeViewModel( ScanSystemManager manager )
    {
      Manager = manager;
    }

    public void UpdateTree()
    {
      // Both collections are rebuilt from scratch, so check states and statistics start over. A
      // rebuilt tree ends up fully checked through SelectAll, and with no model it stays empty.
      HeadItems.Clear();
      lookup.Clear();

      if( Manager.Model != null )
      {
        foreach( var head in Manager.Model.ScanHeads.Values )
        {
          var headVm = new HeadItemViewModel( head );
          HeadItems.Add( headVm );
          lookup[head.Id] = headVm;
        }

        SelectAll();
      }
    }

    /// <summary>
    /// An unknown head id means the profile is not shown.
    /// </summary>
    public bool ShowInPreview( uint head, Camera cam, Laser laser )
      => lookup.TryGetValue( head, out var headVm ) && headVm.ShowInPreview( cam, laser );

    public bool ShowInPreview( Tuple<uint, Camera, Laser> id )
      => ShowInPreview( id.Item1, id.Item2, id.Item3 );

    public void SelectAll()
      => SetCheckStatus( true );

    public void SelectNone()
      => SetCheckStatus( false );

    public void InvertSelection()
    {
      // Flipping each item lets every head recompute its own tri-state through the item setter.
      foreach( var headItem in HeadItems )
        foreach( var cameraOrLaserItem in headItem.CameraOrLaserItems )
          cameraOrLaserItem.IsChecked = !cameraOrLaserItem.IsChecked;
    }

    private void SetCheckStatus( bool check )
    {
      foreach( var head in HeadItems )
        head.IsChecked = check;
    }

    public void ShowStats( List<IProfile> profiles )
    {
      // Indexes directly by head id, relying on the caller having filtered the profiles with
      // ShowInPreview.
      foreach( var profile in profiles )
        lookup[profile.ScanHeadID].ShowStats( profile );
    }

    private Dictionary<uint, HeadItemViewModel> lookup = new();
  }
}
