/*
 * Exercises RalveNia's view models and services without a UI: grading alignment quality from
 * settings, loading default fixtures from a temporary data folder, exposure editing and validation
 * on a head's row, wrapping navigation over alignable items, parsing server log lines, convex
 * hulls, and the model-loaded event. Checker writes an optional JSON settings file into a fresh
 * temporary folder and sets the manager's model only after the checker exists, so grading has to
 * see units that arrive later. Row builds a one-head system with its change flag cleared.
 */
using Config.Net;
using JoeScan.Pinchot;
using NLog;
using OxyPlot;
using RalveNia.Controls;
using RalveNia.Geometry;
using RalveNia.Interfaces;
using RalveNia.Models;
using RalveNia.Services;
using RalveNia.Workspaces.Alignment;
using RalveNia.Workspaces.Diagnostics;
using RalveNia.Workspaces.Exposure;
using ScanSystemBuilder.Dto;
using Xunit;
using Quality = RalveNia.Workspaces.Alignment.ErrorLimitChecker.AlignmentQuality;

namespace RalveNia.Tests;

public class RalveNiaJobTests
{
    private static readonly ILogger Log = LogManager.GetLogger("tests");

    // Settings as AppBootstrapper builds them, from a JSON file (null: no file, so the defaults).
    private static ErrorLimitChecker Checker(ScanSystemUnits units, string? json)
    {
        // Each call gets its own temporary folder, so no two cases share a settings file.
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "config.json");
        if (json != null) File.WriteAllText(file, json);
        var settings = new ConfigurationBuilder<IRalveNiaConfiguration>().UseJsonFile(file).Build();
        var manager = new ScanSystemManager();
        var checker = new ErrorLimitChecker(manager, settings, Log);
        // The model is set after the checker is built, so the checker has to pick up units at
        // grading time or through the manager's model change.
        manager.Model = new ScanSystemDto(units, "S");
        return checker;
    }

    /// <summary>
    /// With the default thresholds, 0.01 in is Ok, 0.03 in Warn and 0.05 in Error; 0.3 mm is Ok and
    /// 0.6 mm Warn. Unknown units, zero, NaN and null all grade Unknown.
    /// </summary>
    [Theory]
    [InlineData(ScanSystemUnits.INCHES, 0.01, Quality.Ok)]
    [InlineData(ScanSystemUnits.INCHES, 0.03, Quality.Warn)]
    [InlineData(ScanSystemUnits.INCHES, 0.05, Quality.Error)]
    [InlineData(ScanSystemUnits.MILLIMETERS, 0.3, Quality.Ok)]
    [InlineData(ScanSystemUnits.MILLIMETERS, 0.6, Quality.Warn)]
    [InlineData(ScanSystemUnits.Unknown, 0.01, Quality.Unknown)]
    [InlineData(ScanSystemUnits.INCHES, 0.0, Quality.Unknown)]
    [InlineData(ScanSystemUnits.INCHES, double.NaN, Quality.Unknown)]
    [InlineData(ScanSystemUnits.INCHES, null, Quality.Unknown)]
    public void ErrorLimitChecker_grades_against_default_thresholds(ScanSystemUnits units, double? error, Quality expected)
    {
        Assert.Equal(expected, Checker(units, null).CheckErrorLimit(error));
    }

    [Fact]
    public void ErrorLimitChecker_reads_thresholds_from_settings_and_falls_back_on_bad_ones()
    {
        // The warning threshold "0.1 mm" is read, while "far" cannot be read, so the default error
        // threshold applies: 0.05 is Ok, 0.2 is over 0.1 and gives Warn, and 1.1 reaches the
        // fallback error threshold.
        var checker = Checker(ScanSystemUnits.MILLIMETERS, """{"AlignmentWarnThreshold": "0.1 mm", "AlignmentErrorThreshold": "far"}""");

        Assert.Equal(new[] { Quality.Ok, Quality.Warn, Quality.Error },
            new[] { 0.05, 0.2, 1.1 }.Select(v => checker.CheckErrorLimit(v)));
        // The same settings with a manager that has no model give no units, so grading is Unknown.
        Assert.Equal(Quality.Unknown, new ErrorLimitChecker(new ScanSystemManager(), checker.Settings, Log).CheckErrorLimit(0.05));
    }

    [Fact]
    public void FixtureManager_loads_the_default_fixtures_it_copies()
    {
        // XDG_DATA_HOME is pointed at a temporary folder so the fixtures location is a fresh one,
        // and the finally block puts the old value back even when an assertion fails.
        var old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        try
        {
            var env = new EnvironmentService();
            var dir = env.GetFixturesLocation();
            // A fixture the user changed is kept, and a broken file is skipped.
            File.WriteAllText(Path.Combine(dir, "chevron_20in.json"), """{"Name": "Mine", "Units": "Inches", "Features": []}""");
            File.WriteAllText(Path.Combine(dir, "broken.json"), "{");

            var manager = new FixtureManager(env);

            // Only two fixtures load: the user's chevron under its own name and the copied
            // cylinder default, while broken.json is skipped.
            Assert.Equal(new[] { "Mine", "Two Cylinders 4 in" }, manager.Fixtures.Select(f => f.Name).Order());
            Assert.True(File.Exists(Path.Combine(dir, "two_cylinders_4in.json")));
            Assert.Equal(2, manager.GetFixture("Two Cylinders 4 in").Features.OfType<RalveNia.AutoAlign.CircleFeature>().Count());
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
        }
    }

    /// <summary>
    /// HasChanges is cleared after AddHead, so the test below can see that Apply sets it.
    /// </summary>
    private static RowDetailsViewModel Row(out ScanSystemDto system)
    {
        system = new ScanSystemDto(ScanSystemUnits.Inches, "S");
        var head = system.AddHead(100, ProductType.JS50WX);
        system.HasChanges = false;
        return new RowDetailsViewModel(Log) { ScanHead = head };
    }

    [Fact]
    public void RowDetails_Apply_stores_exposure_on_the_head()
    {
        var vm = Row(out var system);
        vm.MinLaserOnTimeUs = 50;
        vm.DefLaserOnTimeUs = 400;
        vm.MaxLaserOnTimeUs = 1500;
        vm.LaserDetectionThreshold = 200;
        vm.SaturationThreshold = 900;
        vm.SaturationPercentage = 40;

        vm.Apply();

        var e = system.ScanHeads[0].Exposure;
        Assert.Equal((50u, 400u, 1500u, 200u, 900u, 40u),
            (e.MinLaserOnTimeUs, e.DefLaserOnTimeUs, e.MaxLaserOnTimeUs, e.LaserDetectionThreshold, e.SaturationThreshold, e.SaturationPercentage));
        Assert.True(system.HasChanges);
        Assert.Equal("", vm.Error);

        // 3000 is above the 2000 limit, so Apply keeps the stored 1500.
        vm.MaxLaserOnTimeUs = 3000;
        vm.Apply();
        Assert.Equal(1500u, system.ScanHeads[0].Exposure.MaxLaserOnTimeUs);
    }

    [Fact]
    public void Workspace_navigation_wraps_and_stays_put_when_the_model_is_emptied()
    {
        var manager = new ScanSystemManager();
        // IoC.GetInstance is a static delegate, so this resolver stays in place after the test: it
        // hands out the shared manager and a new PlotToolsViewModel for every other type.
        Caliburn.Micro.IoC.GetInstance = (t, _) => t == typeof(ScanSystemManager) ? manager : new PlotToolsViewModel();
        var ws = new DiagnosticsEditorViewModel(new ServerLogCollectionViewModel(null!, null!), null!);
        var system = new ScanSystemDto(ScanSystemUnits.Inches, "S");
        system.AddHead(100, ProductType.JS50WX);
        manager.Model = system;
        var items = system.AlignableItems;
        // Starting at the last item makes the next step wrap to the first one and the step back
        // wrap to the last.
        ws.ActiveItem = items[^1];

        ws.GoToNextAlignableItem();
        Assert.Same(items[0], ws.ActiveItem);
        ws.GoToPreviousAlignableItem();
        Assert.Same(items[^1], ws.ActiveItem);

        // The new system has no heads, so both steps must leave the active item as it was.
        manager.Model = new ScanSystemDto(ScanSystemUnits.Inches, "E");
        ws.GoToNextAlignableItem();
        ws.GoToPreviousAlignableItem();
        Assert.Same(items[^1], ws.ActiveItem);
    }

    /// <summary>
    /// The last two rows depend on the row's starting values: a minimum of 600 exceeds the starting
    /// default time, and a default of 1200 exceeds the starting maximum.
    /// </summary>
    [Theory]
    [InlineData("MinLaserOnTimeUs", 10u, "MinLaserOnTime must be between 15 and 2000")]
    [InlineData("MaxLaserOnTimeUs", 2001u, "MaxLaserOnTime must be between 15 and 2000")]
    [InlineData("LaserDetectionThreshold", 0u, "Laser Detection Threshold must be between 1 and 1023")]
    [InlineData("SaturationThreshold", 1024u, "Saturation Threshold must be between 1 and 1023")]
    [InlineData("SaturationPercentage", 101u, "Saturation Percentage must be between 0 and 100")]
    [InlineData("MinLaserOnTimeUs", 600u, "MinLaserOnTime must be less than or equal to DefaultLaserOnTime")]
    [InlineData("DefLaserOnTimeUs", 1200u, "DefaultLaserOnTime must be less than or equal to MaxLaserOnTime")]
    public void RowDetailsValidator_rejects_bad_exposure(string property, uint value, string message)
    {
        var vm = Row(out _);
        // Properties are set by name through reflection, so one theory covers each field.
        typeof(RowDetailsViewModel).GetProperty(property)!.SetValue(vm, value);

        Assert.Equal(message, vm[property]);
        Assert.Contains(message, vm.Error);
    }

    /// <summary>
    /// The level is trimmed of its padding, and "01-Feb 12:34:56:789" becomes 31 days 12:34:56.789
    /// (February 1 is 31 days after January 1), with the milliseconds after a colon. "[when
    /// now:005]" gives 5 ms.
    /// </summary>
    [Theory]
    [InlineData("[INFO ][01-Feb 12:34:56:789][main.cpp:42] Server started", "INFO", "31.12:34:56.789", "main.cpp:42", "Server started")]
    [InlineData("[ERROR][when now:005][net] link lost", "ERROR", "00:00:00.005", "net", "link lost")]
    public void ServerLogParser_reads_well_formed_lines(string line, string level, string time, string location, string text)
    {
        var e = ServerLogParser.MakeEntry(7, line)!;

        Assert.Equal((7, level, TimeSpan.Parse(time), location, text), (e.LineNumber, e.Level, e.ServerTime!.Value, e.Location, e.Text));
    }

    /// <summary>
    /// A DEBUG level, a line with no text after the location, and a line with no bracketed fields
    /// all give null.
    /// </summary>
    [Theory]
    [InlineData("[DEBUG][01-Feb 12:34:56:789][main.cpp:42] Server started")]
    [InlineData("[WARN ][01-Feb 12:34:56:789][main.cpp:42]")]
    [InlineData("plain text")]
    public void ServerLogParser_skips_malformed_lines(string line)
    {
        Assert.Null(ServerLogParser.MakeEntry(7, line));
    }

    /// <summary>
    /// The interior point (1, 1) and the edge point (1, 0) are dropped, and the hull starts at (0,
    /// 0). A duplicate point leaves a two-point hull.
    /// </summary>
    [Theory]
    [InlineData("0,0 2,0 2,2 0,2 1,1 1,0 2,2", "0,0 2,0 2,2 0,2")]
    [InlineData("1,1 0,0 1,1", "0,0 1,1")]
    public void ConvexHull_keeps_the_corners_counter_clockwise(string points, string hull)
    {
        static IEnumerable<DataPoint> P(string s) => s.Split(' ').Select(p => p.Split(',')).Select(p => new DataPoint(double.Parse(p[0]), double.Parse(p[1])));

        Assert.Equal(P(hull), ConvexHull.GetConvexHull(P(points)));
    }

    [Fact]
    public void ScanSystemManager_ModelLoaded_tells_old_and_new_system()
    {
        var manager = new ScanSystemManager();
        var seen = new List<(ScanSystemDto?, ScanSystemDto?, ScanSystemDto?)>();
        // The handler also records Model, which shows the new value is already in place when the
        // event runs.
        manager.ModelLoaded += (_, e) => seen.Add((e.OldSystem, e.NewSystem, manager.Model));
        var a = new ScanSystemDto(ScanSystemUnits.Inches, "A");
        var b = new ScanSystemDto(ScanSystemUnits.MILLIMETERS, "B");

        manager.Model = a;
        manager.Model = b;
        manager.Model = b;
        manager.Model = null;

        // Setting b twice raises the event once, and setting null still raises it, with a null new
        // system.
        Assert.Equal(new[] { (null, a, a), (a, b, b), ((ScanSystemDto?)b, (ScanSystemDto?)null, (ScanSystemDto?)null) }, seen);
    }
}
