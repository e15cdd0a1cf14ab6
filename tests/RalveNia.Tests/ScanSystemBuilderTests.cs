/*
 * Tests ScanSystemDto, its heads and alignable items, and how it builds a live JoeScan.Pinchot
 * scan system. SimulateHead100 writes a JSON description of head 100 into a temporary folder and
 * points PINCHOT_SIMULATED_HEADS at it, so CreatePinchot, Connect and profile reads run without
 * hardware. That variable is process-wide and is not restored, which is why the class sits in one
 * collection. Other tests cover items made per camera and laser, JSON round trips, change
 * tracking, duplicate checks, mask rasterizing, network status, and the status bar's ScanSync
 * reading.
 */
using JoeScan.Pinchot;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using ScanSystemBuilder.Extensions;
using ScanSystemBuilder.Networking;
using Xunit;

namespace RalveNia.Tests;

// One class: the tests that set PINCHOT_SIMULATED_HEADS never run in parallel.
[Collection("PINCHOT_SIMULATED_HEADS")]
public class ScanSystemBuilderTests
{
    /// <summary>
    /// Head 100 gets id 0 and 2 items, head 200 id 1 and 6 items, so the system lists 8 items.
    /// </summary>
    private static ScanSystemDto MakeSystem()
    {
        var dto = new ScanSystemDto(ScanSystemUnits.Inches, "Line 1") { DefaultFixture = "Fix" };
        dto.AddHead(100, ProductType.JS50WX);
        dto.AddHead(200, ProductType.JS50X6B20);
        return dto;
    }

    private static void SimulateHead100()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "100.json"),
            """{"ProductType": "JS50WX", "Profiles": {"C1": [[0, 10, 100], [1, 10, 100], [5, 10, 100]]}}""");
        // Head 100's camera C1 sees three points at x 0, 1 and 5, all at y 10.
        Environment.SetEnvironmentVariable("PINCHOT_SIMULATED_HEADS", dir);
    }

    [Fact]
    public void AddHead_makes_one_item_per_camera_or_laser()
    {
        var dto = new ScanSystemDto(ScanSystemUnits.Inches, "S");
        var modified = 0;
        dto.ScanSystemModified += (_, _) => modified++;
        var wx = dto.AddHead(100, ProductType.JS50WX);
        var x6 = dto.AddHead(200, ProductType.JS50X6B20);

        // Ids follow the order heads are added, and ScanSystemModified is raised once per head.
        Assert.Equal((0u, 1u, 2), (wx.Id, x6.Id, modified));
        Assert.True(dto.HasChanges);
        // The JS50WX pairs two cameras with one laser. The X6 pairs camera A with lasers L1–L3 and
        // camera B with L4–L6.
        Assert.Equal(new[] { (Camera.C1, Laser.L1), (Camera.C2, Laser.L1) }, wx.AlignableItems.Select(i => (i.Camera, i.Laser)));
        Assert.Equal(new[] { Camera.A, Camera.A, Camera.A, Camera.B, Camera.B, Camera.B }, x6.AlignableItems.Select(i => i.Camera));
        Assert.Equal(Enumerable.Range(1, 6).Select(l => (Laser)l), x6.AlignableItems.Select(i => i.Laser));
        Assert.Equal(wx.AlignableItems.Concat(x6.AlignableItems), dto.AlignableItems);
    }

    [Fact]
    public void Saved_system_reads_back_equal()
    {
        var dto = MakeSystem();
        var head = dto.ScanHeads[1];
        // Item 4 of head 1 is camera B with laser L5, and after the two items of head 0 it is
        // index 6 of the whole system.
        var item = head.AlignableItems[4];
        item.Alignment.ShiftX = 1.5;
        item.Alignment.RollDeg = -2;
        item.ScanWindow.SetVertices(new[] { new Point2D(0, 0), new Point2D(1, 0), new Point2D(1, 2) });
        item.ScanWindow.Enabled = false;
        item.Mask.SetRects(new[] { new MaskRect(1, 2, 3, 4) });
        item.Phase = 3;
        head.Exposure = new ScanHeadConfigurationDto { MaxLaserOnTimeUs = 900 };
        head.Orientation = ScanHeadOrientation.SENSOR_DOWNSTREAM;
        head.Fixture = "Other";

        var json = dto.SerializeToString();
        var back = DtoExtensions.DeserializeFromString(json);

        // Saving the reloaded system gives the same text, so nothing is lost or reordered in the
        // round trip.
        Assert.Equal(json, back.SerializeToString());
        var i = back.AlignableItems[6];
        Assert.Same(back, i.Head.Parent);
        Assert.Same(back.ScanHeads[1], i.Head);
        Assert.Equal(8, back.AlignableItems.Count);
        Assert.Equal((Laser.L5, 1.5, -2.0, 3, "Other"), (i.Laser, i.Alignment.ShiftX, i.Alignment.RollDeg, i.Phase, i.Head.Fixture));
        Assert.True(item.ScanWindow.IsEqualTo(i.ScanWindow));
        Assert.Equal(item.Mask, i.Mask);
        Assert.Equal((900u, ScanHeadOrientation.SENSOR_DOWNSTREAM), (i.Head.Exposure.MaxLaserOnTimeUs, i.Head.Orientation));
        // Inches and INCHES compare equal here, and a freshly loaded system reports no changes.
        Assert.Equal(("Line 1", ScanSystemUnits.INCHES, "Fix", false), (back.Name, back.Units, back.DefaultFixture, back.HasChanges));
    }

    [Fact]
    public void Edits_set_HasChanges()
    {
        var dto = MakeSystem();
        var changed = new List<string>();
        dto.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        var item = dto.AlignableItems[1];
        Action[] edits =
        {
            () => dto.Name = "New", () => item.Phase = 1, () => item.Alignment.ShiftY = 2,
            () => item.ScanWindow.Enabled = false, () => item.Mask.SetRects(new[] { new MaskRect(0, 0, 1, 1) }),
            () => item.Head.Exposure = new ScanHeadConfigurationDto(), () => item.Head.Fixture = "F"
        };
        foreach (var edit in edits)
        {
            // The flag is cleared before each edit, so every edit has to set it on its own.
            dto.HasChanges = false;
            edit();
            Assert.True(dto.HasChanges);
        }
        // Clearing the flag raises HasChanges, the rename raises Name, and the flag turning true
        // raises HasChanges again.
        Assert.Equal(new[] { "HasChanges", "Name", "HasChanges" }, changed.Take(3));

        item.ClearChanges();
        item.Exposure = new ScanHeadConfigurationDto { MaxLaserOnTimeUs = 900 };
        var raised = new List<string>();
        item.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // The item has a pending exposure change, so clearing it must raise HasChanges.
        item.ClearChanges();
        Assert.Contains("HasChanges", raised);
    }

    [Fact]
    public void Same_fixture_or_orientation_is_no_edit()
    {
        var dto = MakeSystem();
        dto.HasChanges = false;
        // Both values are the ones the head already has, with "Fix" coming from the system's
        // default fixture, so neither counts as an edit.
        dto.ScanHeads[0].Fixture = "Fix";
        dto.ScanHeads[0].Orientation = ScanHeadOrientation.CABLE_DOWNSTREAM;
        Assert.False(dto.HasChanges);
    }

    [Fact]
    public void Refuses_duplicate_serial_and_unknown_head()
    {
        var dto = MakeSystem();
        // Serial 200 is refused even with another product type, and the message names the serial.
        Assert.Contains("200", Assert.Throws<InvalidOperationException>(() => dto.AddHead(200, ProductType.JS50WX)).Message);
        // Only ids 0 and 1 exist, so 7 is not found.
        Assert.Throws<KeyNotFoundException>(() => dto.CreatePinchot(7u, ScanSystemCreationFlags.All));
    }

    [Fact]
    public void CreatePinchot_All_applies_saved_settings()
    {
        SimulateHead100();
        var dto = MakeSystem();
        var item = dto.AlignableItems[0];
        item.Alignment.ShiftX = 1;
        item.Alignment.ShiftY = 2;
        item.ScanWindow.SetVertices(new[] { new Point2D(-5, 0), new Point2D(4, 0), new Point2D(4, 20), new Point2D(-5, 20) });
        item.Mask.SetRects(new[] { new MaskRect(750, 170, 5, 20) });
        item.Phase = 0;
        dto.ScanHeads[0].Exposure = new ScanHeadConfigurationDto { DefLaserOnTimeUs = 600, MaxLaserOnTimeUs = 900 };
        dto.ScanHeads[0].Orientation = ScanHeadOrientation.SENSOR_DOWNSTREAM; // unmirrored
        // The system is built from a reloaded copy, so the settings applied are the ones that were
        // saved.
        var back = DtoExtensions.DeserializeFromString(dto.SerializeToString());

        using var system = back.CreatePinchot(back.ScanHeads.Keys, ScanSystemCreationFlags.All);
        Assert.Single(system.Connect(TimeSpan.FromSeconds(1)));
        var profile = system.GetScanHeadByID(0).GetDiagnosticProfile(Camera.C1);

        // The shift (1, 2) moves the points to x 1, 2 and 6 at y 12. The window drops x 6 and the
        // mask drops the point that came from x 1, leaving (1, 12).
        Assert.Equal(new[] { new Point2D(1, 12, 100) }, profile.GetValidXYPoints());
        Assert.Equal((ushort)600, profile.LaserOnTimeUs);
        // The minimum scan period follows the maximum laser-on time of 900.
        Assert.Equal(900u, system.GetMinScanPeriod());
    }

    [Fact]
    public void CreatePinchot_for_the_exposure_preview_applies_the_heads_exposure()
    {
        SimulateHead100();
        var dto = MakeSystem();
        dto.ScanHeads[0].Exposure = new ScanHeadConfigurationDto { DefLaserOnTimeUs = 700 };
        // The head is chosen by id 0, head 100, and its exposure still applies when the
        // calibration file is left out.
        using var system = dto.CreatePinchot(0u, ScanSystemCreationFlags.ExcludeCalibrationFile);
        system.Connect(TimeSpan.FromSeconds(1));
        Assert.Equal((ushort)700, system.GetScanHeadByID(0).GetDiagnosticProfile(Camera.C1).LaserOnTimeUs);
    }

    [Fact]
    public void ExclusionMask_rasterizes_its_rects()
    {
        var head = new ScanSystem(ScanSystemUnits.Inches).CreateScanHead(1, 0, ProductType.JS50WX);
        var mask = head.CreateExclusionMask();
        var dto = new ExclusionMaskDto();
        dto.SetRects(new[] { new MaskRect(10, 20, 5, 5) });
        dto.RasterizeTo(mask);
        head.SetExclusionMask(Camera.C1, mask);
        var data = head.GetDiagnosticCameraImage(Camera.C1, 1000, Laser.L1, 0).Data;
        Func<int, int, int> free = (col, row) => data[row * 1456 + col] & 1;
        // The rectangle covers columns 10–14 and rows 20–24 of a 1456-wide image. Bit 0 is 0
        // inside it, so (14, 24) gives 0 while (15, 20) and (10, 25), just outside, give 1.
        Assert.Equal((0, 0, 1, 1), (free(10, 20), free(14, 24), free(15, 20), free(10, 25)));
    }

    [Fact]
    public void AlignableItem_reads_profile_and_image_from_its_head()
    {
        SimulateHead100();
        var item = MakeSystem().AlignableItems[0];
        item.Alignment.ShiftY = 1;
        item.Head.Orientation = ScanHeadOrientation.SENSOR_DOWNSTREAM; // unmirrored
        // The mask covers columns 0–739 on every row.
        item.Mask.SetRects(new[] { new MaskRect(0, 0, 740, 1088) });

        var raw = item.GetProfile();
        var aligned = item.GetProfile(AlignableItem.SetupProfileFlags.ApplyAlignment | AlignableItem.SetupProfileFlags.ApplyMask,
            new[] { new Point2D(-5, 0), new Point2D(4, 0), new Point2D(4, 20), new Point2D(-5, 20) });
        var image = item.GetImage(1000, 500, CancellationToken.None);

        Assert.Equal(3, raw.GetValidXYPoints().Count());
        // The shift (0, 1) moves the points to x 0, 1 and 5 at y 11. The window drops x 5 and the
        // mask drops x 0, leaving (1, 11).
        Assert.Equal(new[] { new Point2D(1, 11, 100) }, aligned.GetValidXYPoints());
        Assert.Equal((1456u, 1088u), (image.Width, image.Height));
        // There is one peak column for each of the three simulated points.
        Assert.Equal(3, Enumerable.Range(0, image.PeaksLength).Count(c => image.GetPeak(c).HasValue));
    }

    [Fact]
    public void IPMonitor_reports_a_watched_address_while_monitoring()
    {
        var monitor = new IPMonitor();
        using var changed = new ManualResetEventSlim();
        monitor.IPStatusChanged += (_, e) => { if (e.IPAddress == "127.0.0.1") changed.Set(); };
        monitor.Watch("127.0.0.1");
        Assert.False(monitor.IsOnline("127.0.0.1"));
        monitor.StartMonitoring();
        // Status changes arrive only after monitoring starts, so this waits up to 10 s for the
        // loopback address.
        Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
        monitor.StopMonitoring();
        Assert.True(monitor.IsOnline("127.0.0.1"));
    }

    private class FakeChecker : INetworkStatusChecker
    {
        public event EventHandler<ScanSystemBuilder.Events.IPStatusChangedEventArgs> IPStatusChanged;
        public string Online;
        public void StartMonitoring() { }
        public void StopMonitoring() { }
        public void Watch(string ipAddress) { }
        public bool IsOnline(string ipAddress) => ipAddress == Online;
        /// <summary>
        /// The argument both stores ip in Online and passes it, so IsOnline is true for that
        /// address when the event fires.
        /// </summary>
        public void Answer(string ip) => IPStatusChanged?.Invoke(this, new(Online = ip, System.Net.NetworkInformation.IPStatus.Success));
    }

    [Fact]
    public void Item_tells_when_its_head_comes_online()
    {
        var head = new ScanSystemDto(ScanSystemUnits.Inches, "S").AddHead(100, ProductType.JS50WX);
        var checker = new FakeChecker();
        head.StatusChecker = checker;
        var told = new List<string>();
        head.AlignableItems[0].PropertyChanged += (_, e) => told.Add(e.PropertyName);
        checker.Answer(head.IpAddress);
        Assert.True(head.AlignableItems[0].IsOnline);
        // Only IsOnline is raised on the item when its head's address answers.
        Assert.Equal(new[] { nameof(AlignableItem.IsOnline) }, told);
    }

    [Fact]
    public void Statusbar_shows_the_ScanSync_unit_and_its_sync_input()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(dir, "scansync.json"), """{"SerialNumber": 1234, "SyncInputHigh": true}""");
        Environment.SetEnvironmentVariable("PINCHOT_SIMULATED_HEADS", dir);
        var manager = new RalveNia.Models.ScanSystemManager();
        var status = new RalveNia.Status.StatusbarViewModel(manager);
        var updated = new ManualResetEventSlim();
        status.PropertyChanged += (_, _) => updated.Set();

        manager.Model = new ScanSystemDto(ScanSystemUnits.Inches, "S");
        // The status bar updates in the background, so this waits up to 5 s for any property
        // change.
        Assert.True(updated.Wait(TimeSpan.FromSeconds(5)));
        manager.Model = null;
        // The ScanSync values read from the simulation stay after the model is cleared.
        Assert.Equal(((uint?)1234, true), (status.ScanSyncSerial, status.SyncInputHigh));
    }
}
