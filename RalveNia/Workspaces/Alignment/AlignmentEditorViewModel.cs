/*
 * Drives the alignment editor. It fetches a diagnostic profile for the active camera or laser from
 * a temporary scan system, runs it through the AutoAlign transform and draws it over the chosen
 * fixture in the plot. While editing, the shift X, shift Y and roll live in the alignator. Plot
 * drag events, nudges and automatic alignment change them, and each change ends in
 * ConvertAndDisplay, which redraws and refreshes the unsaved-changes guards. Accept copies the
 * alignator values into the item, and a per-item cache keeps unaccepted edits across item
 * switches. The temporary system is created on workspace activation and torn down on deactivation,
 * and remote alignment messages arrive through HandleAsync.
 */
using System.Diagnostics;
using System.Windows.Threading;
using AdonisUI.Controls;
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.AutoAlign;
using RalveNia.Helpers;
using RalveNia.Interfaces;
using RalveNia.Models;
using RalveNia.Services;
using NLog;
using OxyPlot;
using ScanSystemBuilder;
using Point = System.Windows.Point;
using Task = System.Threading.Tasks.Task;
using Timer = System.Timers.Timer;

namespace RalveNia.Workspaces.Alignment;

/// <summary>
/// Implements IHandle&lt;string&gt; so string messages published on the event aggregator reach
/// HandleAsync, which reads them as alignment exchange JSON.
/// </summary>
public class AlignmentEditorViewModel : WorkspaceBase, Caliburn.Micro.IHandle<string>
{
    public AlignmentPlotModel LiveView { get; set; }
    public FixtureManager FixtureManager { get; }
    public IEnvironmentService EnvironmentService { get; }
    public ResultsOverlayViewModel ResultsOverlay { get; }
    public HelpOverlayViewModel HelpOverlay { get; }
    public NotifierService Notifier { get; }
    /// <summary>
    /// Holds the pose being edited (X, Y, Roll, error, fixture, orientation flag) and applies the
    /// transform; every edit path reads and writes it.
    /// </summary>
    private readonly AutoAlign.AutoAlign alignator;
    private readonly IEventAggregator eventAggregator;

    /// <summary>
    /// Unaccepted pose per item. It is written when an item is deactivated and read when the item
    /// is activated again, cleared when a model loads, and cleared for one item by Revert.
    /// </summary>
    private Dictionary<AlignableItem, (double X, double Y, double Roll)> cache = new();

    /// <summary>
    /// Each entry pairs a display name with a fixture; the last entry has a null fixture and acts
    /// as the Edit Fixtures command.
    /// </summary>
    public IObservableCollection<Tuple<string, AlignmentFixture>> Fixtures { get; } =
        new BindableCollection<Tuple<string, AlignmentFixture>>();

    /// <summary>
    /// Buffers the combo-box choice so a pick can be confirmed or cancelled before it becomes the
    /// value.
    /// </summary>
    public BindingDoubleBuffer<AlignmentFixture> SelectedFixtureBuffer { get; } = new();

    private bool showInterfaceHelp = true;

    private IEnumerable<Point2D> currentProfile;
    public IEnumerable<Point2D> CurrentProfile
    {
        get => currentProfile;
        // HasProfile and CanRunAlignment derive from this value, so they are re-announced here for
        // bindings and Caliburn guards.
        set
        {
            currentProfile = value;
            this.NotifyOfPropertyChange(() => CurrentProfile);
            this.NotifyOfPropertyChange(() => HasProfile);
            this.NotifyOfPropertyChange(() => CanRunAlignment);
        }
    }

    private AlignmentFixture selectedFixture;

    public AlignmentFixture SelectedFixture
    {
        get => selectedFixture;
        set
        {
            // While no item is active the setter returns early, so a fixture chosen then is not
            // kept.
            if (Equals(value, selectedFixture) || ActiveItem is null) return;
            selectedFixture = value;
            // The alignator and the plot each get their own copy, built with the head's parent
            // units.
            alignator.Fixture = new AlignmentFixture(selectedFixture, ActiveItem.Head.Parent.Units);
            LiveView.ShowFixture(new AlignmentFixture(selectedFixture, ActiveItem.Head.Parent.Units));

            // The choice is stored on the head by fixture name.
            if (ActiveItem is not null && selectedFixture is not null)
                ActiveItem.Head.Fixture = selectedFixture.Name;

            ConvertAndDisplay();
        }
    }
    /// <summary>
    /// Used only to fetch diagnostic profiles; null when the workspace is inactive or creating it
    /// failed.
    /// </summary>
    private JoeScan.Pinchot.ScanSystem tempSystem;
    private ScanHeadOrientation selectedOrientation;

    public ScanHeadOrientation SelectedOrientation
    {
        get => selectedOrientation;
        set
        {
            if (value == selectedOrientation) return;
            selectedOrientation = value;
            NotifyOfPropertyChange(() => SelectedOrientation);

            // Keeps the alignator's orientation flag in step and then fetches a new profile. The
            // head's own orientation only changes in Accept, which is why HasUnsavedChanges is
            // re-announced.
            alignator.CableIsDownstream = selectedOrientation == ScanHeadOrientation.CABLE_DOWNSTREAM;
            NotifyOfPropertyChange(() => HasUnsavedChanges);
            UpdateProfile();
        }
    }

    public bool HasProfile => CurrentProfile != null;

    /// <summary>
    /// Compares the alignator's pose with the item's stored alignment using a tolerance, plus the
    /// orientation; false when no item is active.
    /// </summary>
    public bool HasUnsavedChanges =>
        ActiveItem is not null &&
        (!ActiveItem.Alignment.ShiftX.ApproximatelyEquals(alignator.X)
         || !ActiveItem.Alignment.ShiftY.ApproximatelyEquals(alignator.Y)
         || !ActiveItem.Alignment.RollDeg.ApproximatelyEquals(alignator.Roll)
         || SelectedOrientation != ActiveItem.Head.Orientation);

    public IAlignmentWorkspaceSettings Settings { get; set; }

    /// <summary>
    /// Caliburn guard for RunAlignment.
    /// </summary>
    public bool CanRunAlignment => HasProfile;

    public bool CanRevert => HasUnsavedChanges;

    /// <summary>
    /// Profiles can only be fetched from an online item.
    /// </summary>
    public bool CanUpdateProfile => ActiveItem is not null && ActiveItem.IsOnline;

    public AlignmentEditorViewModel(
        AlignmentPlotModel liveView,
        FixtureManager fixtureManager,
        IEnvironmentService environmentService,
        ResultsOverlayViewModel resultsOverlay,
        HelpOverlayViewModel helpOverlay,
        AutoAlign.AutoAlign alignator,
        IEventAggregator eventAggregator,
        NotifierService notifier,
        ISettings settings
    )
    {
        this.LiveView = liveView;
        this.FixtureManager = fixtureManager;
        this.EnvironmentService = environmentService;
        this.ResultsOverlay = resultsOverlay;
        this.HelpOverlay = helpOverlay;
        this.Notifier = notifier;
        this.alignator = alignator;
        this.eventAggregator = eventAggregator;
        // Subscribing on the UI thread means HandleAsync runs there and can touch bound state.
        eventAggregator.SubscribeOnUIThread(this);

        // Plot drags feed back into the alignator through these handlers.
        LiveView.OffsetChanged += OffsetChanged;
        LiveView.RollChanged += RollChanged;

        // Cached poses belong to the previous model's items, so they are dropped when a model is
        // loaded.
        manager.ModelLoaded += (_, _) => cache.Clear();

        // Goes through the setter, which also sets the alignator flag if it does any work;
        // tempSystem is still null here, so the setter's UpdateProfile leaves the profile unset.
        SelectedOrientation = ScanHeadOrientation.CABLE_DOWNSTREAM;
        SetupFixtureHandler();
        Settings = settings.AlignmentWorkspaceSettings;
    }

    /// <summary>
    /// Installs a custom PlotController for the view. Shift bindings handle pan and zoom rectangle,
    /// and a plain right-click zooms in. The plot model's own mouse handlers see presses first, so
    /// these bindings act only on presses those handlers leave unhandled.
    /// </summary>
    protected override void OnViewAttached(object view, object context)
    {
        if (view is AlignmentEditorView av)
        {
            var controller = new PlotController();
            controller.Unbind(PlotCommands.ZoomRectangle);

            //Shift + left mouse button drags the figure
            controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.Shift, PlotCommands.PanAt);

            //Shift + right mouse button creates a zoom rectangle
            controller.BindMouseDown(OxyMouseButton.Right, OxyModifierKeys.Shift, PlotCommands.ZoomRectangle);

            //Right clicking the figure zooms in at the clicked point
            controller.BindMouseDown(OxyMouseButton.Right, PlotCommands.ZoomInAt);

            av.View.Controller = controller;
        }
    }

    /// <summary>
    /// Central redraw step after any pose, fixture or profile change. It draws the raw profile
    /// transformed by the current alignator pose, or clears the plot, then refreshes the
    /// unsaved-change guards.
    /// </summary>
    private void ConvertAndDisplay()
    {
        if (currentProfile != null)
            LiveView.ShowProfile(alignator.ApplyAlignment(currentProfile));
        else
            LiveView.Clear();

        NotifyOfPropertyChange(() => HasUnsavedChanges);
        NotifyOfPropertyChange(() => CanRevert);
    }

    /// <summary>
    /// Returns null for a null profile. ToList materialises the points so later enumerations (two
    /// averages in Nudge, each redraw) don't query the profile again.
    /// </summary>
    private IEnumerable<Point2D> ToCamera(IProfile p)
    {
        return p?.GetValidXYPoints()
            .Select(q => new Point2D(q.X, q.Y))
            .ToList();
    }

    //This exists because caliburn seems to have a problem with updating the combo box, but not some other properties.
    private void SetupFixtureHandler()
    {
        Fixtures.Clear();
        Fixtures.AddRange(FixtureManager.Fixtures.Select(q => new Tuple<string, AlignmentFixture>(q.Name, q)));
        Fixtures.Add(new Tuple<string, AlignmentFixture>("Edit Fixtures...", null));
        // With no fixtures defined, Fixtures[0] is the Edit entry and the initial value is null.
        // This Assign runs before the handlers below are attached, so it does not reach them.
        SelectedFixtureBuffer.Assign(Fixtures[0].Item2);
        // Picking the null Edit entry rolls the combo box back and opens the fixtures location
        // through the shell instead of changing the fixture.
        SelectedFixtureBuffer.UIValueChanged += val =>
        {
            if (val is not null)
            {
                SelectedFixtureBuffer.ConfirmUIChange();
            }
            else
            {
                SelectedFixtureBuffer.CancelUIChange();

                var opener = new ProcessStartInfo(EnvironmentService.GetFixturesLocation())
                {
                    UseShellExecute = true
                };
                Process.Start(opener);
            }

            // Refresh re-announces all properties so the combo box shows the value that was kept.
            this.Refresh();
        };

        // Confirmed values flow into SelectedFixture, which updates the alignator and the plot.
        SelectedFixtureBuffer.ValueChanged += newFixture =>
        {
            SelectedFixture = newFixture;
        };
    }

    public void ZoomIn()
    {
        LiveView.ZoomIn();
    }

    public void ZoomOut()
    {
        LiveView.ZoomOut();
    }

    public void ZoomFit()
    {
        LiveView.ZoomFit();
    }

    /// <summary>
    /// Rotates the profile by dir steps about its displayed centre.
    /// </summary>
    public void Nudge(int dir)
    {
        if (currentProfile is null)
            return;

        // The centroid of the raw points is pushed through the current alignment so the pivot is
        // where the profile appears on screen.
        var x = currentProfile.Average(q => q.X);
        var y = currentProfile.Average(q => q.Y);
        var center = alignator.ApplyAlignment(new List<Point2D> { new(x, y) }).First();

        //degrees per increment
        var unit = dir * Math.PI / 180;

        //If shift is down, go 10x more
        if (KeyboardHelpers.IsShiftDown())
            unit *= 10.0;

        // unit is in radians: dir = 1 gives π/180 ≈ 0.01745, or 0.1745 with Shift, matching the
        // radians the plot's drag handler passes to this same call. UpdateError recomputes the fit
        // error for the new pose before the redraw.
        alignator.ChangeRollAboutPoint(unit, center.X, center.Y);
        alignator.UpdateError(currentProfile);
        ConvertAndDisplay();
    }

    public bool ShowInterfaceHelp
    {
        get => showInterfaceHelp;
        set
        {
            if (value == showInterfaceHelp) return;
            showInterfaceHelp = value;
            NotifyOfPropertyChange(() => ShowInterfaceHelp);
        }
    }

    public void HideHelpOverlay()
    {
        ShowInterfaceHelp = false;
    }

    /// <summary>
    /// Hides whole axes, not only the grid lines; InvalidatePlot(true) redraws with the new
    /// visibility.
    /// </summary>
    public void HideGrid(bool hideGrid)
    {
        foreach (var axis in LiveView.Axes)
        {
            axis.IsAxisVisible = !hideGrid;
        }

        LiveView.InvalidatePlot(true);
    }

    /// <summary>
    /// Needs both a profile and a fixture; AlignPosition changes the alignator's pose, which is
    /// then drawn.
    /// </summary>
    public void RunAlignment()
    {
        if (currentProfile is not null && alignator.Fixture is not null)
        {
            alignator.AlignPosition(currentProfile);
            ConvertAndDisplay();
        }
    }

    /// <summary>
    /// Commits the alignator's pose, error and chosen orientation to the active item, after which
    /// HasUnsavedChanges is false. A string argument of "1" also moves to the next alignable item.
    /// </summary>
    public void Accept(object o)
    {
        if (ActiveItem is not null)
        {
            ActiveItem.Alignment.ShiftX = alignator.X;
            ActiveItem.Alignment.ShiftY = alignator.Y;
            ActiveItem.Alignment.RollDeg = alignator.Roll;
            ActiveItem.Alignment.AlignmentError = alignator.Error;
            ActiveItem.Head.Orientation = SelectedOrientation;
        }

        NotifyOfPropertyChange(() => HasUnsavedChanges);

        //ugly. We can't pass multiple strings with caliburn, so use a string to communicate state
        if (o is string { } s && s == "1")
            GoToNextAlignableItem();
    }

    /// <summary>
    /// Dropping the cached entry makes NewItemActivated re-seed it from the item's stored
    /// alignment, which discards unaccepted edits.
    /// </summary>
    public void Revert()
    {
        cache.Remove(ActiveItem);

        NewItemActivated();
    }

    /// <summary>
    /// Reads a diagnostic profile from the temporary system's head with the same id, using the
    /// camera for camera-driven items and the laser otherwise. Without a temporary system, a
    /// matching head or a profile, CurrentProfile keeps its previous value.
    /// </summary>
    public void UpdateProfile()
    {
        IProfile profile = null;

        if (tempSystem is not null)
        {
            var matchingHead = tempSystem.ScanHeads.FirstOrDefault(q => q.ID == ActiveItem.Head.Id);
            profile = ActiveItem.IsCameraDriven ? matchingHead?.GetDiagnosticProfile(ActiveItem.Camera) : matchingHead?.GetDiagnosticProfile(ActiveItem.Laser);
        }

        //GetDiagnosticProfile returns null if profile is empty (ex: if part is far away from align position)
        if (profile is not null)
        {
            CurrentProfile = ToCamera(profile);
            ConvertAndDisplay();
        }
    }

    public void FlipOrientation()
    {
        //confirmation is needed since this will invalidate the other alignments on the same ScanHead
        var msg = new MessageBoxModel
        {
            Text =
                "Changing the Orientation will invalidate all Alignments for this ScanHead.\n\nAre you sure you want to change the Orientation?",
            Caption = "Info",
            Icon = MessageBoxImage.Question,
            Buttons = MessageBoxButtons.YesNo(),
        };

        if (MessageBoxResult.Yes == MessageBox.Show(msg))
        {
            // Goes through the SelectedOrientation setter, which updates the alignator and
            // refetches the profile; the head keeps its orientation until Accept.
            SelectedOrientation = SelectedOrientation == ScanHeadOrientation.SENSOR_DOWNSTREAM
                ? ScanHeadOrientation.CABLE_DOWNSTREAM
                : ScanHeadOrientation.SENSOR_DOWNSTREAM;
            Logger.Debug("Confirmed Change of Orientation");
        }
    }

    /// <summary>
    /// Offsets are deltas in plot data units, so successive drag steps add up to the total shift.
    /// </summary>
    private void OffsetChanged(object sender, AlignmentPlotModel.OffsetChangedEventArgs e)
    {
        alignator.X += e.X;
        alignator.Y += e.Y;
        alignator.UpdateError(currentProfile);
        ConvertAndDisplay();
    }

    /// <summary>
    /// Roll arrives as an angle delta in radians about the point where the right button was
    /// pressed.
    /// </summary>
    private void RollChanged(object sender, AlignmentPlotModel.RollChangedEventArgs e)
    {
        alignator.ChangeRollAboutPoint(e.Roll, e.X, e.Y);
        alignator.UpdateError(currentProfile);
        ConvertAndDisplay();
    }

    /// <summary>
    /// Loads the active item's pose into the alignator and redraws. With no item, the plot is
    /// cleared, mouse editing is disabled and the pose is zeroed.
    /// </summary>
    protected override void NewItemActivated()
    {
        NotifyOfPropertyChange(() => CanUpdateProfile);
        if (ActiveItem is null)
        {
            LiveView.Clear();
            LiveView.MouseActive = false;
            alignator.X = 0;
            alignator.Y = 0;
            alignator.Roll = 0;
            return;
        }

        LiveView.MouseActive = true;
        ResultsOverlay.SelectedItem = ActiveItem;
        SelectedFixtureBuffer.Assign(FixtureManager.GetFixture(ActiveItem.Head.Fixture));
        // Setting the orientation here may already refetch and draw with the previous pose; the
        // UpdateProfile below redraws with the loaded one.
        SelectedOrientation = ActiveItem.Head.Orientation;

        //do not resume where you left off, do so only if we have do not have it in the cache
        if (!cache.ContainsKey(ActiveItem))
            cache[ActiveItem] = (ActiveItem.Alignment.ShiftX, ActiveItem.Alignment.ShiftY, ActiveItem.Alignment.RollDeg);

        // The stored alignment seeds the cache only the first time, so returning to an item
        // resumes its unaccepted edits. Example: an item dragged to X = 5 and then left shows X =
        // 5 again on return, until Revert or a model load.
        alignator.X = cache[ActiveItem].X;
        alignator.Y = cache[ActiveItem].Y;
        alignator.Roll = cache[ActiveItem].Roll;
        // Set again here because the orientation setter does nothing when the orientation is
        // unchanged.
        alignator.CableIsDownstream = SelectedOrientation == ScanHeadOrientation.CABLE_DOWNSTREAM;

        LiveView.SetActiveSeries(ActiveItem);
        UpdateProfile();
    }

    /// <summary>
    /// Saves the pose being edited for the item being left, which NewItemActivated reads back.
    /// </summary>
    protected override void ItemDeactivated(AlignableItem item)
    {
        //store our current position
        if (item is not null)
        {
            Logger.Debug("Unselected item " + item.Title);
            cache[item] = (alignator.X, alignator.Y, alignator.Roll);
        }
    }

    /// <summary>
    /// Builds a Pinchot system for the model's scan heads and connects with a one-second timeout.
    /// On any failure the system is disposed and left null, so UpdateProfile then fetches nothing.
    /// When no item is active, the first alignable item is selected, or none if the list is empty.
    /// </summary>
    protected override void WorkspaceActivated()
    {
        Logger.Info("Alignment Workspace Activated");
        try
        {
            Logger.Info("Creating temporary system for alignment");
            tempSystem = manager.Model.CreatePinchot(Model.ScanHeads.Keys);
            Logger.Info("Connecting temporary system");
            tempSystem.Connect(TimeSpan.FromSeconds(1));

            if (ActiveItem == null)
            {
                ActiveItem = Model.AlignableItems.FirstOrDefault();
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Could not create temporary system for alignment");
            if (tempSystem != null)
            {
                Logger.Info("Disposing temporary system");
                tempSystem.Dispose();
                tempSystem = null;
            }
        }
    }

    /// <summary>
    /// Stops scanning, disconnects and disposes, in that order, then clears the field so the next
    /// activation creates a new system.
    /// </summary>
    protected override void WorkspaceDeactivated()
    {
        Logger.Info("Alignment Workspace Deactivated");
        // Cleanup scanning system connection
        if (tempSystem is not null)
        {
            if (tempSystem.IsConnected)
            {
                if (tempSystem.IsScanning)
                {
                    Logger.Info("Stopping scanning on temporary system");
                    tempSystem.StopScanning();
                }

                Logger.Info("Disconnecting temporary system");
                tempSystem.Disconnect();
            }

            Logger.Info("Disposing temporary system");
            tempSystem.Dispose();
            tempSystem = null;
        }
    }

    public override string Id => "Alignment";
    public override string WorkspaceName => "Alignment";
    public override string WorkspaceIcon => char.ConvertFromUtf32(0xF0D49);
    public override int RequestedToolbarIndex => 1;

    /// <summary>
    /// Copy a different alignment to the current one if it exists. Can be triggered remotely through ZeroMQ
    /// </summary>
    public Task HandleAsync(string message, CancellationToken cancellationToken)
    {
        //Note: do not throw an exception since this can be called by a ZeroMQ message
        try
        {
            // A JSON "null" yields null and is ignored; malformed JSON throws and lands in the
            // catch below, which reports it instead of rethrowing.
            var msg = AlignmentExchangeFormat.FromJson(message);

            if (msg is not null)
            {
                // An item matches only when head id, camera and laser all agree; messages with no
                // match are dropped silently.
                var matchingAlign = Model.AlignableItems.FirstOrDefault(q =>
                    q.Head.Id == msg.Head && q.Camera == msg.Camera && q.Laser == msg.Laser);

                if (matchingAlign is not null)
                {
                    //Since the item is not selected, do not set the ActiveItem here. Instead, cache it and take note of it's position
                    cache[matchingAlign] = (msg.X, msg.Y, msg.Roll);
                    // Both the cache and the stored alignment get the copied pose, so on
                    // activation the two hold matching values.
                    matchingAlign.Alignment.ShiftX = msg.X;
                    matchingAlign.Alignment.ShiftY = msg.Y;
                    matchingAlign.Alignment.RollDeg = msg.Roll;
                    Notifier.ShowSuccess("Copied Alignment to " + matchingAlign.Title);
                }
            }
        }
        catch (Exception)
        {
            Notifier.ShowError("Failed to copy alignment");
        }

        // Always completes synchronously.
        return Task.CompletedTask;
    }
}
