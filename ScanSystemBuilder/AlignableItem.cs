/*
 * Wraps one scan head's camera and laser pair with editable alignment, scan window, exclusion mask
 * and exposure objects, and tracks whether each has unsaved edits for bound views. The Alignment,
 * ScanWindow and Mask setters subscribe to the new object's PropertyChanged, so later edits set
 * the matching Has...Changes flag and re-raise the derived properties, while assigning a different
 * object resets that flag. Exposure is not observed, so assigning a different one sets its flag at
 * once. HasChanges ORs the four flags and ClearChanges resets them all. GetProfile and GetImage
 * each replace the device connection with a fresh single-head system, optionally push exposure,
 * alignment, mask and window, then read one diagnostic profile or camera image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using ScanSystemBuilder.Dto;
using JoeScan.Pinchot;

namespace ScanSystemBuilder
{
    /// <summary>
    /// Represents one scan head's capture window, alignment, and exclusion mask
    /// </summary>
    public class AlignableItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Bit flags combined with |: Raw (0) applies nothing, and ApplyAlignment | ApplyMask (3)
        /// applies both but leaves the head's exposure as it is.
        /// </summary>
        [Flags]
        public enum SetupProfileFlags
        {
            Raw = 0,
            ApplyAlignment = 1,
            ApplyMask = 2,
            ApplyExposure = 4
        }

        private AlignmentDto alignment;
        private ScanWindowDto scanWindow;
        private ExclusionMaskDto mask;
        private ScanHeadConfigurationDto exposure;
        private bool hasAlignmentChanges;
        private bool hasWindowChanges;
        private bool hasMaskChanges;
        private int phase;
        private bool hasExposureChanges;
        /// <summary>
        /// Device connection owned by this item; it is null until the first GetProfile or GetImage,
        /// and each of those calls disposes and replaces it.
        /// </summary>
        private ScanSystem pinchot;

        public ScanHeadDto Head { get; set; }
        public Camera Camera { get; }
        public Laser Laser { get; }

        public GridGroupHelper Group { get; }

        /// <summary>
        /// The driving component names the item: laser-driven heads show the laser's description,
        /// all others the camera's.
        /// </summary>
        public string Title => $"Head {Head.Id} - " + (IsLaserDriven ? Laser.UiString() : Camera.UiString());
        public string ShortTitle => IsLaserDriven ? Laser.UiString() : Camera.UiString();

        /// <summary>
        /// For example, head Id 3 with Camera.CameraA and a laser whose numeric value is 1 gives
        /// "3.A.1".
        /// </summary>
        public string PhaseableItemTitle => $"{Head.Id}.{Camera.UiAbbrev()}.{Laser.UiAbbrev()}";

        public bool IsLaserDriven => Head.IsLaserDriven;
        public bool IsCameraDriven => !Head.IsLaserDriven;

        public bool HasChanges => HasAlignmentChanges || HasMaskChanges || HasWindowChanges || HasExposureChanges;
        public bool IsOnline => Head.IsOnline;
        internal void OnlineChanged() => OnPropertyChanged(nameof(IsOnline));

        public void ClearChanges()
        {
            HasAlignmentChanges = false;
            HasMaskChanges = false;
            HasWindowChanges = false;
            HasExposureChanges = false;
        }

        public AlignmentDto Alignment
        {
            get => alignment;
            // Equality goes through AlignmentDto.Equals, which compares roll and shifts
            // approximately, so assigning another object with the same numbers is ignored and the
            // current object keeps its subscription.
            private set
            {
                if (Equals(value, alignment)) return;
                alignment = value;
                alignment.PropertyChanged += (sender, args) =>
                {
                    OnPropertyChanged(nameof(Alignment));
                    OnPropertyChanged(nameof(HasAlignmentChanges));
                    OnPropertyChanged(nameof(AlignmentErrorString));
                    OnPropertyChanged(nameof(AlignmentError));
                    OnPropertyChanged(nameof(HasAlignment));
                    OnPropertyChanged(nameof(HasAlignmentError));
                    OnPropertyChanged(nameof(HasChanges));
                    // The flag is set after the notifications; its own setter raises
                    // HasAlignmentChanges and HasChanges again only if it flips from false.
                    HasAlignmentChanges = true;
                };
                // A newly assigned alignment counts as saved state until it is edited.
                HasAlignmentChanges = false;
            }
        }

        /// <summary>
        /// Value from last successful alignment.
        /// </summary>
        public double AlignmentError => Alignment.AlignmentError;

        /// <summary>
        /// Alignment error is NaN if the last alignment attempt was unsuccessful.
        /// </summary>
        public bool AlignmentErrorValid => !double.IsNaN(AlignmentError);

        /// <summary>
        /// Alignment error string.
        /// </summary>
        public string AlignmentErrorString
        {
            get
            {
                // Zero error is checked first, so a reset alignment reads "n/a"; NaN is not
                // approximately zero and reaches "invalid"; 0.12345 formats as "0.123".
                if (!HasAlignmentError) return "n/a";
                if (!AlignmentErrorValid) return "invalid";
                return $"{AlignmentError:F3}";
            }
        }

        /// <summary>
        /// Turns false is we haven't aligned or one reset alignment back to zeros.
        /// </summary>
        public bool HasAlignmentError => !AlignmentError.ApproximatelyEquals(0);
        /// <summary>
        /// Reflects nonzero roll or shift only, independent of the error value.
        /// </summary>
        public bool HasAlignment => !Alignment.IsDefault;

        public bool HasAlignmentChanges
        {
            get => hasAlignmentChanges;
            set
            {
                if (value == hasAlignmentChanges) return;
                hasAlignmentChanges = value;
                OnPropertyChanged(nameof(HasAlignmentChanges));
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public ScanWindowDto ScanWindow
        {
            get => scanWindow;
            set
            {
                if (Equals(value, scanWindow)) return;
                scanWindow = value;
                // Cleared before subscribing, so the new window starts unchanged.
                HasWindowChanges = false;
                scanWindow.PropertyChanged += (s, o) =>
                {
                    HasWindowChanges = true;
                    OnPropertyChanged(nameof(ScanWindow));
                    OnPropertyChanged(nameof(HasWindow));
                    OnPropertyChanged(nameof(HasWindowChanges));
                    OnPropertyChanged(nameof(HasChanges));
                };
            }
        }

        public bool HasWindow => !ScanWindow.IsEmpty;
       
        public bool HasWindowChanges
        {
            get => hasWindowChanges;
            set
            {
                if (value == hasWindowChanges) return;
                hasWindowChanges = value;
                OnPropertyChanged(nameof(HasWindowChanges));
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public ExclusionMaskDto Mask
        {
            get => mask;
            set
            {
                if (Equals(value, mask)) return;
                mask = value;
                HasMaskChanges = false;
                mask.PropertyChanged += (s, o) =>
                {
                    HasMaskChanges = true;
                    OnPropertyChanged(nameof(Mask));
                    OnPropertyChanged(nameof(HasMaskChanges));
                    OnPropertyChanged(nameof(HasMask));
                    OnPropertyChanged(nameof(HasChanges));
                };
            }
        }

        public bool HasMask => !Mask.IsEmpty;
        
        public bool HasMaskChanges
        {
            get => hasMaskChanges;
            set
            {
                if (value == hasMaskChanges) return;
                hasMaskChanges = value;
                OnPropertyChanged(nameof(HasMaskChanges));
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public ScanHeadConfigurationDto Exposure
        {
            get => exposure;
            set
            {
                if (Equals(value, exposure)) return;
                exposure = value;
                // Marks a change on any different assignment, because edits inside the
                // configuration object raise nothing here.
                HasExposureChanges = true;
                OnPropertyChanged(nameof(Exposure));
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public bool HasExposureChanges
        {
            get => hasExposureChanges;
            set
            {
                if (value == hasExposureChanges) return;
                hasExposureChanges = value;
                OnPropertyChanged(nameof(HasExposureChanges));
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        /// <summary>
        /// All <see cref="AlignableItem"/>s on a head that share the same phase setting can run concurrently
        /// </summary>
        public int Phase
        {
            get => phase;
            set
            {
                if (value == phase) return;
                phase = value;
                OnPropertyChanged(nameof(Phase));
                OnPropertyChanged(nameof(HasChanges));
            }
        }
        
        /// <summary>
        /// Create an <see cref="AlignableItem"/> from host of stuff
        /// </summary>
        public AlignableItem(ScanHeadDto head, Camera camera, Laser laser, 
            AlignmentDto alignment, ScanWindowDto scanWindow, ExclusionMaskDto mask)
        {
            // These run before Head is set, while nothing listens yet; a null argument leaves the
            // field null because Equals(null, null) exits the setter early, and members that read
            // it then throw.
            Alignment = alignment;
            ScanWindow = scanWindow;
            Mask = mask;
            Head = head;
            Group = new GridGroupHelper(head);

            Camera = camera;
            Laser = laser;

            // Starts at -1 instead of the default 0.
            Phase = -1;
        }

        public IProfile GetProfile(SetupProfileFlags flags = SetupProfileFlags.Raw, ICollection<Point2D> window = default)
        {
            // Reconnects first so the head below comes from a newly connected system.
            ClearAndConnect();
            var head = pinchot.GetScanHeadByID(Head.Id);
            // Exposure comes from the head's own DTO (Head.Exposure), not from this item's
            // Exposure property.
            if (flags.HasFlag(SetupProfileFlags.ApplyExposure)) head.Configure(Head.Exposure.ToConfiguration());
            Setup(head, flags.HasFlag(SetupProfileFlags.ApplyAlignment), flags.HasFlag(SetupProfileFlags.ApplyMask), window);
            // Camera-driven heads are addressed by camera, laser-driven ones by laser.
            return IsCameraDriven ? head.GetDiagnosticProfile(Camera) : head.GetDiagnosticProfile(Laser);
        }

        /// <summary>
        /// Sets this item's alignment, mask and the given window (when it is a polygon) on its device head
        /// </summary>
        internal void Setup(ScanHead head, bool applyAlignment, bool applyMask, ICollection<Point2D> window)
        {
            if (applyAlignment)
            {
                if (IsCameraDriven) head.SetAlignment(Camera, Alignment.RollDeg, Alignment.ShiftX, Alignment.ShiftY, Head.Orientation);
                else head.SetAlignment(Laser, Alignment.RollDeg, Alignment.ShiftX, Alignment.ShiftY, Head.Orientation);
            }

            if (applyMask)
            {
                // The head creates an empty mask, Mask rasterizes itself into it, and the filled
                // mask is then assigned to the driving component.
                var m = head.CreateExclusionMask();
                Mask.RasterizeTo(m);
                if (IsCameraDriven) head.SetExclusionMask(Camera, m);
                else head.SetExclusionMask(Laser, m);
            }

            // A polygon needs at least three vertices; a null or shorter window leaves the head's
            // window unchanged.
            if (window is { Count: >= 3 })
            {
                var w = JoeScan.Pinchot.ScanWindow.CreateScanWindowPolygonal(window);
                if (IsCameraDriven) head.SetWindow(Camera, w);
                else head.SetWindow(Laser, w);
            }
        }

        /// <summary>
        /// Drops the previous device connection and connects a fresh, raw system of this item's head
        /// </summary>
        private void ClearAndConnect()
        {
            // Disposes the previous connection before replacing it; on the first call the field is
            // null and nothing is disposed.
            pinchot?.Dispose();
            // Builds a system holding only this item's head, created without a phase table, and
            // allows one second for the connection.
            pinchot = Head.Parent.CreatePinchot(Head.Id, ScanSystemCreationFlags.NoPhaseTable);
            pinchot.Connect(TimeSpan.FromSeconds(1));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CameraImage GetImage(uint cameraExposureTimeUs, uint laserOnTimeUs, CancellationToken ct)
        {
            ClearAndConnect();
            // Cancellation is checked only after reconnecting, so a cancelled token still
            // reconnects but skips the image capture.
            ct.ThrowIfCancellationRequested();
            return pinchot.GetScanHeadByID(Head.Id).GetDiagnosticCameraImage(Camera, cameraExposureTimeUs, Laser, laserOnTimeUs);
        }
    }
}
