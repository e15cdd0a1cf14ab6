/*
 * Groups the camera and laser items of one scan head in the preview tree under a tri-state check
 * box. A check set on the head is pushed down to every item, while items report back through
 * SetChecked or a null value, neither of which cascades. A lookup by camera and laser answers the
 * preview filter and statistics calls made by PreviewTreeViewModel.
 */
namespace RalveNia.Workspaces.Preview.Tree
{
  using Caliburn.Micro;
  using JoeScan.Pinchot;
  using ScanSystemBuilder.Dto;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;

  public class HeadItemViewModel : Screen
  {
    private readonly ScanHeadDto head;

    public IReadOnlyCollection<CameraOrLaserItemViewModel> CameraOrLaserItems => cameraOrLaserItems;

    private readonly ObservableCollection<CameraOrLaserItemViewModel> cameraOrLaserItems = new();
    private Dictionary<Tuple<Camera, Laser>, CameraOrLaserItemViewModel> lookup = new();

    public HeadItemViewModel( ScanHeadDto head )
    {
      this.head = head;

      foreach( var item in head.AlignableItems )
      {
        var vm = new CameraOrLaserItemViewModel( this, item );
        cameraOrLaserItems.Add( vm );
        // If two items share a camera and laser pair, both appear in the list but the lookup keeps
        // the later one.
        lookup[new Tuple<Camera, Laser>( item.Camera, item.Laser )] = vm;

      }
    }

    public uint Id => head.Id;

    public bool? IsChecked
    {
      get => isChecked;
      set
      {
        if( value == isChecked ) return;
        isChecked = value;

        // A null (mixed) value is not pushed to the children. While cascading, each child
        // recomputes this head's state, so it can briefly become null before the last child sets
        // it back to the value being applied.
        if( value.HasValue )
          foreach( var item in cameraOrLaserItems )
            item.IsChecked = value.Value;

        NotifyOfPropertyChange( () => IsChecked );
      }
    }

    public CameraOrLaserItemViewModel SelectedCameraOrLaserItem
    {
      get => selectedCameraOrLaserItemViewModel;
      set
      {
        if( Equals( value, selectedCameraOrLaserItemViewModel ) ) return;
        selectedCameraOrLaserItemViewModel = value;
        NotifyOfPropertyChange( () => SelectedCameraOrLaserItem );
      }
    }

    /// <summary>
    /// Sets the state without cascading; children call this to report the combined state back
    /// without looping.
    /// </summary>
    public void SetChecked( bool check )
    {
      isChecked = check;
      NotifyOfPropertyChange( () => IsChecked );
    }

    /// <summary>
    /// Pairs not in the lookup are never shown.
    /// </summary>
    public bool ShowInPreview( Camera cam, Laser laser )
      => lookup.TryGetValue( new Tuple<Camera, Laser>( cam, laser ), out var item ) && item.IsChecked;

    public void ShowStats( IProfile profile )
    {
      // The pair must exist in the lookup. UpdatePlot only passes profiles that ShowInPreview
      // accepted, which requires that.
      lookup[new Tuple<Camera, Laser>( profile.Camera, profile.Laser )].ShowStats( profile );
    }

    private CameraOrLaserItemViewModel selectedCameraOrLaserItemViewModel;
    private bool?                      isChecked;
  }
}
