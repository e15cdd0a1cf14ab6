/*
 * Holds the text shown in the preview overlay for the latest plotted profile, plus a warning flag.
 * UpdateWithProfile copies profile fields into plain properties that do not notify, then raises
 * one notification covering all of them.
 */
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using JoeScan.Pinchot;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;

namespace RalveNia.Workspaces.Exposure;

public class ProfileDetailOverlayViewModel : PropertyChangedBase
{
    public Visibility WarnVisible { get; set; } = Visibility.Hidden;
    public ProfileDetailOverlayViewModel()
    {
    }
    
    public uint Id { get; set; }
    public string Camera { get; set; }
    public string Laser { get; set; }
    public string LaserOnTime { get; set; }
    public string Encoder { get; set; }
    public string SequenceNumber { get; set; }
    public string TimeStamp { get; set; }
    public string NumberOfPoints { get; set; }

    public void UpdateWithProfile(IProfile profile, ScanHeadConfigurationDto currentExposure)
    {
        Id = profile.ScanHeadID;
        Camera = UiStrings.UiString(profile.Camera);
        Laser = UiStrings.UiString(profile.Laser);
        LaserOnTime = profile.LaserOnTimeUs.ToString();
        // Without a main encoder value, the previous Encoder text is kept.
        if (profile.EncoderValues.TryGetValue(JoeScan.Pinchot.Encoder.Main, out long encoder))
        {
            Encoder = encoder.ToString();
        }

        SequenceNumber = profile.SequenceNumber.ToString();
        TimeStamp = profile.TimestampNs.ToString();
        if (profile is Profile p)
        {
            // Counted only for the concrete Profile type, using the plot's invalid-point filter;
            // otherwise the old count stays.
            NumberOfPoints = p.CameraCoordinates.Count(q => q.X != Point2D.InvalidCoordinate.X).ToString();
        }

        WarnVisible = Visibility.Hidden;
        if (currentExposure != null)
        {
            // Warns when the laser-on time exactly equals the configured min, default or max. With
            // 100, 500 and 1000, a profile at 500 warns and one at 499 does not.
            if (profile.LaserOnTimeUs == currentExposure.MinLaserOnTimeUs ||
                profile.LaserOnTimeUs == currentExposure.DefLaserOnTimeUs ||
                profile.LaserOnTimeUs == currentExposure.MaxLaserOnTimeUs)
            {
                WarnVisible = Visibility.Visible;
            }
        }
        Refresh();
    }
}
