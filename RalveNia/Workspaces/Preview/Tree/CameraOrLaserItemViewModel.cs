/*
 * View model for one camera and laser pair of a scan head in the preview tree. It holds the pair's
 * check state, display colour and the statistics of its latest profile. Its check state drives the
 * parent HeadItemViewModel's tri-state check box, and its colour is stored through the shared item
 * colour service.
 */
namespace RalveNia.Workspaces.Preview.Tree
{
  using Caliburn.Micro;
  using Interfaces;
  using JoeScan.Pinchot;
  using ScanSystemBuilder;
  using System;
  using System.Linq;
  using System.Windows.Media;

  public class CameraOrLaserItemViewModel : PropertyChangedBase
  {
    public CameraOrLaserItemViewModel( HeadItemViewModel parent, AlignableItem item )
    {
      colorService = IoC.Get<IItemColorService>();
      Parent       = parent;
      Item         = item;
      Name         = item.ShortTitle;
      SelectedColor = colorService.GetItemColor( item );
      // Items with a negative phase are marked as absent from the phase table.
      IsPresentInPhaseTable = item.Phase >= 0;
    }

    public bool IsPresentInPhaseTable { get; set; }
    public HeadItemViewModel Parent { get; }
    public AlignableItem Item { get; }

    public Color SelectedColor
    {
      get => selectedColor;
      set
      {
        if( value.Equals( selectedColor ) )
          return;

        selectedColor = value;
        NotifyOfPropertyChange( () => SelectedColor );

        // The constructor assigns through this setter, so the colour read from the service is
        // written straight back to it unless it equals the default colour.
        colorService.SetItemColor( Item, value );
      }
    }

    public string Name       { get; init; }

    public uint ExposureTime
    {
      get => exposureTime;
      set
      {
        if( value == exposureTime ) return;
        exposureTime = value;
        NotifyOfPropertyChange( () => ExposureTime );
      }
    }

    public uint NumPoints
    {
      get => numPoints;
      set
      {
        if( value == numPoints ) return;
        numPoints = value;
        NotifyOfPropertyChange( () => NumPoints );
      }
    }

    public long EncoderValue
    {
      get => encoderValue;
      set
      {
        if( value == encoderValue ) return;
        encoderValue = value;
        NotifyOfPropertyChange( () => EncoderValue );
      }
    }

    public bool IsChecked
    {
      get => isChecked;
      set
      {
        if( value == isChecked ) return;
        isChecked = value;
        NotifyOfPropertyChange( () => IsChecked );

        // Recomputes the parent's tri-state from all siblings. With 3 items and 2 checked the
        // parent becomes null; all checked gives true and none gives false. SetChecked and a null
        // assignment change only the parent's own state, so the value is not pushed back down to
        // the children.
        var numChecked = Parent.CameraOrLaserItems.Count( q => q.IsChecked );
        var numUnchecked = Parent.CameraOrLaserItems.Count( q => q.IsChecked == false );

        if( numUnchecked > 0 && numChecked > 0 )
          Parent.IsChecked = null;
        else
          if( numChecked > 0 )
            Parent.SetChecked( true );
            else
              Parent.SetChecked( false );
      }
    }

    public void ShowStats( IProfile profile )
    {
      // EncoderValue falls back to 0 when the profile has no main encoder entry.
      NumPoints = profile.ValidPointCount;
      ExposureTime = profile.LaserOnTimeUs;
      EncoderValue = profile.EncoderValues.ContainsKey( Encoder.Main ) ? profile.EncoderValues[Encoder.Main] : 0;
    }

    private bool isChecked;
    private Color selectedColor;
    private uint exposureTime;
    private uint numPoints;
    private IItemColorService colorService;
    private long encoderValue;
  }
}
