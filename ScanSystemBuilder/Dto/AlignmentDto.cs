/*
 * Observable model of one camera and laser pair's alignment: roll in degrees, X and Y shift, and
 * the error from the last alignment. Each setter ignores an exactly equal value and raises
 * PropertyChanged for itself; the three geometry setters also raise IsDefault, and AlignableItem
 * listens to these events to track unsaved edits. Only Camera, Laser and the three geometry values
 * are serialized, in order 0 to 4; AlignmentError is kept at runtime only.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JoeScan.Pinchot;
using Newtonsoft.Json;

namespace ScanSystemBuilder.Dto
{
    [JsonObject(MemberSerialization.OptIn, Title = "Alignment")]
    public class AlignmentDto : INotifyPropertyChanged
    {
        private double rollDeg;
        private double shiftX;
        private double shiftY;
        private double alignmentError;

        /// <summary>
        /// Compares only roll and shifts, within tolerance; Camera, Laser and AlignmentError are
        /// ignored, so two pairs with the same offsets are equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null) return false;
            
            if (obj is not AlignmentDto alignment) return false;

            return RollDeg.ApproximatelyEquals(alignment.RollDeg) &&
                   ShiftX.ApproximatelyEquals(alignment.ShiftX) &&
                   ShiftY.ApproximatelyEquals(alignment.ShiftY);
        }

        [JsonProperty(Order = 0)]
        public Camera Camera { get; }
        
        [JsonProperty(Order = 1)]
        public Laser Laser { get; }
        
        [JsonProperty(Order = 2)]
        public double ShiftX
        {
            get => shiftX;
            set {
                // Uses exact comparison, unlike Equals, so even a tiny change raises events.
                if (value.Equals(shiftX)) return;
                shiftX = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDefault));
            }
        }

        [JsonProperty(Order = 3)]
        public double ShiftY
        {
            get => shiftY;
            set {
                if (value.Equals(shiftY)) return;
                shiftY = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDefault));
            }
        }

        [JsonProperty(Order = 4)]
        public double RollDeg
        {
            get => rollDeg;
            set {
                if (value.Equals(rollDeg)) return;
                rollDeg = value; 
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsDefault));
            }
        }

        [JsonIgnore]
        public double AlignmentError
        {
            get => alignmentError;
            set {
                if (value.Equals(alignmentError)) return;
                alignmentError = value; 
                OnPropertyChanged();
            }
        }

        [JsonIgnore]
        public bool IsDefault => RollDeg.ApproximatelyEquals(0) && ShiftX.ApproximatelyEquals(0) && ShiftY.ApproximatelyEquals(0);

        /// <summary>
        /// Json.NET passes camera and laser here, then fills the shifts and roll through their
        /// public setters.
        /// </summary>
        [JsonConstructor]
        public AlignmentDto(Camera camera, Laser laser)
        {
            Camera = camera;
            Laser = laser;
        }

        /// <summary>
        /// The new object has no subscribers yet, so these assignments raise nothing outside.
        /// </summary>
        public AlignmentDto(AlignmentDto other)
        {
            Camera = other.Camera;
            Laser = other.Laser;
            ShiftX = other.ShiftX;
            ShiftY = other.ShiftY;
            RollDeg = other.RollDeg;
            AlignmentError = other.AlignmentError;
        }
        
        /// <summary>
        /// Camera and Laser keep their default enum values.
        /// </summary>
        internal AlignmentDto(double rollDeg, double shiftX, double shiftY)
        {
            RollDeg = rollDeg;
            ShiftX = shiftX;
            ShiftY = shiftY;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) 
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void Reset()
        {
            // each assignment triggers property changed events
            ShiftX = 0;
            ShiftY = 0;
            RollDeg = 0;
            // Zero error makes AlignableItem.HasAlignmentError false, so its error string reads
            // "n/a".
            AlignmentError = 0;
        }
    }
}
