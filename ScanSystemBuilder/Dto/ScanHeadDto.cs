/*
 * Holds one head's identity, orientation, fixture name, exposure and camera/laser items, and
 * serializes them in a fixed property order. The JSON constructor builds default items from the
 * product's specification; the private Elements setter then replaces them with each item's stored
 * alignment, window, mask and phase. Setters mark the parent system changed once Parent is set.
 * The network address is derived lazily from the serial, and an optional status checker tells the
 * items when it changes state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JoeScan.Pinchot;
using Newtonsoft.Json;
using ScanSystemBuilder.Networking;

namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// One scan head of a <see cref="ScanSystemDto"/> with its <see cref="AlignableItem"/>s
    /// </summary>
    [JsonObject(MemberSerialization.OptIn, Title = "ScanHead")]
    public class ScanHeadDto
    {
        private ScanHeadOrientation orientation;
        private string fixture;
        private ScanHeadConfigurationDto exposure = new();
        private INetworkStatusChecker statusChecker;
        private string ipAddress;

        [JsonProperty(Order = 0)] public uint Id { get; }
        [JsonProperty(Order = 1)] public uint Serial { get; }
        [JsonProperty(Order = 2)] public ProductType ProductType { get; }

        [JsonProperty(Order = 3)]
        public ScanHeadOrientation Orientation
        {
            get => orientation;
            // Only a real change marks the parent; setting the same orientation does nothing.
            set { if (value == orientation) return; orientation = value; Changed(); }
        }

        [JsonProperty(Order = 4)]
        public string Fixture
        {
            get => fixture;
            set { if (value == fixture) return; fixture = value; Changed(); }
        }

        [JsonProperty(Order = 5)]
        public ScanHeadConfigurationDto Exposure
        {
            get => exposure;
            // Unlike Orientation and Fixture, every assignment marks a change, even of the same
            // instance.
            set { exposure = value; Changed(); }
        }

        /// <summary>
        /// Replace makes Json.NET pass the read list to the setter instead of filling the getter's
        /// projection, so the stored items supersede those the constructor built.
        /// </summary>
        [JsonProperty(Order = 6, ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<Element> Elements
        {
            // Each read builds a fresh snapshot list, so editing the returned list changes no
            // item.
            get => AlignableItems.Select(i => new Element(i.Alignment, i.ScanWindow, i.Mask, i.Phase)).ToList();
            set => AlignableItems = value.Select(e =>
                new AlignableItem(this, e.Alignment.Camera, e.Alignment.Laser, e.Alignment, e.Window, e.Mask) { Phase = e.Phase }).ToList();
        }

        private record Element(AlignmentDto Alignment, ScanWindowDto Window, ExclusionMaskDto Mask, int Phase);

        public List<AlignableItem> AlignableItems { get; private set; }

        public ScanSystemDto Parent { get; internal set; }

        public ScanHeadSpecification Specification => ScanHeadSpecification.Get(ProductType);
        public bool IsLaserDriven => Specification.IsLaserDriven;
        public bool IsCameraDriven => !IsLaserDriven;

        /// <summary>
        /// Resolved on first read and cached: the first IPv4 address of the host name built from
        /// the serial, or the host name itself when there is no IPv4 address or the lookup fails.
        /// </summary>
        public string IpAddress => ipAddress ??= Resolve($"js-50-{Serial}.local");

        public INetworkStatusChecker StatusChecker
        {
            get => statusChecker;
            set
            {
                statusChecker = value;
                statusChecker?.Watch(IpAddress);
                // Only changes for this head's address reach its items.
                if (statusChecker != null) statusChecker.IPStatusChanged += (_, e) => { if (e.IPAddress == IpAddress) AlignableItems.ForEach(i => i.OnlineChanged()); };
            }
        }

        /// <summary>
        /// The head counts as offline when no checker is set.
        /// </summary>
        public bool IsOnline => StatusChecker?.IsOnline(IpAddress) ?? false;

        /// <summary>
        /// Laser-driven heads get one item per laser, numbered from 1, each with the camera the
        /// specification pairs with it. Camera-driven heads get one item per camera, all with
        /// Laser.L1. For example, a camera-driven model with two cameras yields items for (Camera)1
        /// and (Camera)2, both with L1.
        /// </summary>
        [JsonConstructor]
        public ScanHeadDto(uint id, uint serial, ProductType productType)
        {
            Id = id;
            Serial = serial;
            ProductType = productType;
            var spec = Specification;
            var elements = spec.IsLaserDriven
                ? Enumerable.Range(1, (int)spec.NumberOfLasers).Select(l => (spec.CameraOf((Laser)l), (Laser)l))
                : Enumerable.Range(1, (int)spec.NumberOfCameras).Select(c => ((Camera)c, Laser.L1));
            AlignableItems = elements.Select(e => new AlignableItem(this, e.Item1, e.Item2,
                new AlignmentDto(e.Item1, e.Item2), new ScanWindowDto(), new ExclusionMaskDto())).ToList();
        }

        /// <summary>
        /// Does nothing until Attach sets Parent, so setters run while a file loads do not flag it
        /// as changed.
        /// </summary>
        private void Changed()
        {
            if (Parent != null) Parent.HasChanges = true;
        }

        private static string Resolve(string hostName)
        {
            try
            {
                return Dns.GetHostAddresses(hostName).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? hostName;
            }
            catch (SocketException)
            {
                return hostName;
            }
        }
    }
}
