using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using JoeScan.Pinchot;
using Newtonsoft.Json;

namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// Scan window polygon of one camera/laser element, in aligned system coordinates
    /// </summary>
    [JsonObject(MemberSerialization.OptIn, Title = "Window")]
    public class ScanWindowDto : INotifyPropertyChanged
    {
        private bool enabled = true;

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<Point2D> Vertices { get; private set; } = new();

        [JsonProperty]
        public bool Enabled
        {
            get => enabled;
            set
            {
                if (value == enabled) return;
                enabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsEmpty => Vertices.Count == 0;

        public ScanWindowDto()
        {
        }

        public ScanWindowDto(ScanWindowDto other)
        {
            Vertices = other.Vertices.ToList();
            enabled = other.Enabled;
        }

        public void SetVertices(IEnumerable<Point2D> vertices)
        {
            Vertices = vertices.ToList();
            OnPropertyChanged(nameof(Vertices));
        }

        public bool IsEqualTo(ScanWindowDto other) =>
            other != null && Enabled == other.Enabled && Vertices.SequenceEqual(other.Vertices);

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
