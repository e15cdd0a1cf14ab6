/*
 * Keeps a scan system's name, units, default fixture and heads keyed by id, plus a flat collection
 * of every head's items. Attach links each head to the system and marks HasChanges when an item's
 * alignment, window, mask, exposure or phase changes. Deserialization runs Attach for loaded
 * heads, and AddHead runs it for new ones. CreatePinchot turns the chosen heads into a device
 * ScanSystem configured by the creation flags, adding a phase table from the items' phases. A
 * ScanSync receiver exists only while the update event has subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using JoeScan.Pinchot;
using Newtonsoft.Json;
using ScanSystemBuilder.Events;

namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// A scan system as saved in its file: name, units, default fixture and heads
    /// </summary>
    [JsonObject(MemberSerialization.OptIn, Title = "ScanSystem")]
    public class ScanSystemDto : INotifyPropertyChanged
    {
        private string name;
        private bool hasChanges;
        private ScanSyncReceiver receiver;
        /// <summary>
        /// Handlers of the ScanSync event; the receiver forwards each update to them with this
        /// system as the sender.
        /// </summary>
        private EventHandler<JoeScan.Pinchot.ScanSyncUpdateEvent> scanSyncUpdate;

        [JsonProperty(Order = 0)]
        public string Name
        {
            get => name;
            set
            {
                // Only a real rename marks the system changed; the constructor sets the field
                // directly, so a loaded name does not.
                if (value == name) return;
                name = value;
                OnPropertyChanged();
                HasChanges = true;
            }
        }

        [JsonProperty(Order = 1)] public ScanSystemUnits Units { get; }

        /// <summary>
        /// Copied into each head that AddHead creates; heads already present keep their own
        /// fixture.
        /// </summary>
        [JsonProperty(Order = 2)] public string DefaultFixture { get; set; }

        /// <summary>
        /// Attach stores each head under its Id, so each key matches its head's Id.
        /// </summary>
        [JsonProperty(Order = 3)] public Dictionary<uint, ScanHeadDto> ScanHeads { get; } = new();

        /// <summary>
        /// Every camera/laser element of every head, in head order
        /// </summary>
        public ObservableCollection<AlignableItem> AlignableItems { get; } = new();

        public FileInfo FileInfo { get; set; }
        /// <summary>
        /// Null while FileInfo is unset.
        /// </summary>
        public string Location => FileInfo?.FullName;

        public bool HasChanges
        {
            get => hasChanges;
            set
            {
                // Setting the same value again raises nothing.
                if (value == hasChanges) return;
                hasChanges = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ScanSystemModifiedEventArgs> ScanSystemModified;

        /// <summary>
        /// Updates of the ScanSync unit; a receiver runs while there are subscribers
        /// </summary>
        public event EventHandler<JoeScan.Pinchot.ScanSyncUpdateEvent> ScanSyncUpdateEvent
        {
            add
            {
                scanSyncUpdate += value;
                // The first subscriber creates the receiver; later subscribers only join the
                // delegate.
                if (receiver != null) return;
                receiver = new ScanSyncReceiver();
                receiver.ScanSyncUpdate += (_, e) => scanSyncUpdate?.Invoke(this, e);
            }
            remove
            {
                scanSyncUpdate -= value;
                // When the last handler leaves, the receiver is disposed and cleared, so the next
                // subscriber starts a new one.
                if (scanSyncUpdate != null) return;
                receiver?.Dispose();
                receiver = null;
            }
        }

        [JsonConstructor]
        public ScanSystemDto(ScanSystemUnits units, string name)
        {
            Units = units;
            this.name = name;
        }

        /// <summary>
        /// Adds a head with the next free id, default fixture and default exposure
        /// </summary>
        public ScanHeadDto AddHead(uint serial, ProductType productType)
        {
            // A serial may appear only once in the system.
            if (ScanHeads.Values.Any(h => h.Serial == serial))
                throw new InvalidOperationException($"A scan head with serial number {serial} is already in the scan system.");
            // Takes the lowest unused id: with heads 0, 1 and 3, the new head gets 2.
            uint id = 0;
            while (ScanHeads.ContainsKey(id)) id++;
            var head = new ScanHeadDto(id, serial, productType) { Fixture = DefaultFixture };
            Attach(head);
            HasChanges = true;
            // Listeners learn of one added head and none removed.
            ScanSystemModified?.Invoke(this, new ScanSystemModifiedEventArgs(new[] { head }, Array.Empty<ScanHeadDto>()));
            return head;
        }

        /// <summary>
        /// Builds a device scan system of the given heads, configured as the flags say
        /// </summary>
        public ScanSystem CreatePinchot(IEnumerable<uint> headIds, ScanSystemCreationFlags flags = 0)
        {
            // All implies alignment and full item setup; EnableAllHeads adds alignment alone. With
            // no flags, heads get neither exposure nor alignment but still get the phase table.
            var all = flags.HasFlag(ScanSystemCreationFlags.All);
            var alignment = all || flags.HasFlag(ScanSystemCreationFlags.EnableAllHeads);
            var system = new ScanSystem(Units);
            // The list is materialized because the heads are walked again for the phase table; an
            // unknown id throws KeyNotFoundException.
            var heads = headIds.Select(id => ScanHeads[id]).ToList();
            foreach (var dto in heads)
            {
                var head = system.CreateScanHead(dto.Serial, dto.Id, dto.ProductType);
                // Exposure is applied under All or ExcludeCalibrationFile.
                if (all || flags.HasFlag(ScanSystemCreationFlags.ExcludeCalibrationFile)) head.Configure(dto.Exposure.ToConfiguration());
                foreach (var item in dto.AlignableItems)
                {
                    // Window vertices are passed only under All and for enabled windows; otherwise
                    // null is passed.
                    item.Setup(head, alignment, all, all && item.ScanWindow.Enabled ? item.ScanWindow.Vertices : null);
                }
            }

            // Either flag ends setup here, so ExcludeCalibrationFile also means no phase table.
            if (flags.HasFlag(ScanSystemCreationFlags.NoPhaseTable) || flags.HasFlag(ScanSystemCreationFlags.ExcludeCalibrationFile))
                return system;
            // Items with a negative phase are left out. Each distinct phase value becomes one
            // phase, in ascending order, so gaps close up: values 0, 2 and 5 become the first,
            // second and third phases.
            foreach (var phase in heads.SelectMany(h => h.AlignableItems).Where(i => i.Phase >= 0).GroupBy(i => i.Phase).OrderBy(g => g.Key))
            {
                system.AddPhase();
                foreach (var item in phase)
                {
                    // Camera-driven items join their phase by camera, and laser-driven items by
                    // laser.
                    if (item.IsCameraDriven) system.AddPhaseElement(item.Head.Id, item.Camera);
                    else system.AddPhaseElement(item.Head.Id, item.Laser);
                }
            }
            return system;
        }

        /// <summary>
        /// Uses every head in the system.
        /// </summary>
        public ScanSystem CreatePinchot(ScanSystemCreationFlags flags) => CreatePinchot(ScanHeads.Keys, flags);

        public ScanSystem CreatePinchot(uint headId, ScanSystemCreationFlags flags) => CreatePinchot(new[] { headId }, flags);

        private void Attach(ScanHeadDto head)
        {
            head.Parent = this;
            // Replaces any head already stored under the same id.
            ScanHeads[head.Id] = head;
            foreach (var item in head.AlignableItems)
            {
                // Only these five item properties count as changes that need saving.
                item.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName is nameof(AlignableItem.Alignment) or nameof(AlignableItem.ScanWindow) or
                        nameof(AlignableItem.Mask) or nameof(AlignableItem.Exposure) or nameof(AlignableItem.Phase))
                        HasChanges = true;
                };
                AlignableItems.Add(item);
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Iterates a copy because Attach writes into ScanHeads. Loaded heads arrive without a
            // parent or listed items, so this is where each is linked.
            foreach (var head in ScanHeads.Values.ToList()) Attach(head);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
