/*
 * View model for the Windows workspace, which edits each alignable item's scan window as a convex
 * polygon in an interactive plot. The plot, the rectangle editor and the WindowPoints collection
 * feed each other through events. Plot polygon changes are copied into WindowPoints and the active
 * working copy, and then the head profile is refreshed. Changes in the rectangle editor replace
 * the plot points. Working copies live in a per-item cache that is emptied when a new model loads.
 */
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Events;
using RalveNia.Helpers;
using RalveNia.Services;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace RalveNia.Workspaces.Window;

public partial class WindowEditorViewModel : WorkspaceBase
{
    public InteractivePlotModel PlotModel { get; }

    public RectEditorViewModel RectEditor { get; }

    public NotifierService Notifier { get; }

    public PolygonEditorMouseMode ToolMode
    {
        get => PlotModel.Mode;
        set => PlotModel.Mode = value;
    }

    public bool CanAccept => true; //It is perfectly valid to clear the window...

    public bool CanRevert => HasUnsavedChanges;

    public bool CanClear => ActiveWindow?.Vertices.Count > 0;
    
    public bool CanEdit => PlotModel.HasValidPolygon;

    private bool isAddingRect;
    /// <summary>
    /// Turning rectangle mode on resets the rectangle editor; turning it off only updates the flag.
    /// </summary>
    public bool IsAddingRect
    {
        get => isAddingRect;
        set
        {
            if(value == isAddingRect)
                return;

            isAddingRect = value;
            NotifyOfPropertyChange(() => IsAddingRect);
            if (value)
            {
                RectEditor.Init();
            }
        }
    }

    private ScanWindowDto? activeWindow;
    /// <summary>
    /// Every assignment, even of the same value, replaces the plot points and refreshes all
    /// bindings. A null value is passed on to the plot as-is.
    /// </summary>
    public ScanWindowDto? ActiveWindow
    {
        get => activeWindow;
        set
        {
            activeWindow = value;
            PlotModel.SetPoints(ActiveWindow?.Vertices);
            Refresh();
        }
    }

    /// <summary>
    /// Compares the item's stored ScanWindow with the working copy; it is false when no item is
    /// selected.
    /// </summary>
    public bool HasUnsavedChanges => ActiveItem != null && !ActiveItem.ScanWindow.IsEqualTo(activeWindow);
    
    private bool windowIsEnabled;
    public bool WindowIsEnabled
    {
        get => windowIsEnabled;
        set
        {
            if (value == windowIsEnabled)
                return;

            windowIsEnabled = value;
            // Writes straight into the working copy, so ActiveWindow must be set before this flag
            // changes.
            ActiveWindow.Enabled = value;
            NotifyOfPropertyChange(() => WindowIsEnabled);
            NotifyOfPropertyChange(() => HasUnsavedChanges);
            NotifyOfPropertyChange(() => CanAccept);
            NotifyOfPropertyChange(() => CanRevert);
        }
    }

    public RelayCommand UpdateWithWindow { get; }

    public RelayCommand UpdateWithoutWindow { get; }

    public RelayCommand AcceptCommand { get; }

    public RelayCommand AcceptForCurrentHeadCommand { get; }

    public RelayCommand AcceptForScanSystemCommand { get; }

    private IProfile? currentProfile;

    public IProfile? CurrentProfile
    {
        get => currentProfile;
        set
        {
            if(Equals(value, currentProfile))
                return;

            currentProfile = value;
            PlotModel.ShowProfile(currentProfile);
            NotifyOfPropertyChange(() => CurrentProfile);
        }
    }

    public IObservableCollection<Point2D> WindowPoints
    {
        get;
        set;
    } = new BindableCollection<Point2D>();

    /// <summary>
    /// One working copy per item; edits stay here until an accept copies them into the item's
    /// ScanWindow.
    /// </summary>
    private readonly Dictionary<AlignableItem, ScanWindowDto> cache = new();
    /// <summary>
    /// Temporary connected system, kept only while the workspace is active and creating it did not
    /// throw.
    /// </summary>
    private JoeScan.Pinchot.ScanSystem? scanSystem;

    public WindowEditorViewModel(InteractivePlotModel plotModel, RectEditorViewModel rectEditor, NotifierService notifier)
    {
        PlotModel = plotModel;
        RectEditor = rectEditor;
        Notifier = notifier;
        PlotModel.WindowPolygonChanged += (_, _) =>
        {
            ConvertPointsFromGraph();
            UpdateProfile(true);
        };
        PlotModel.MouseModeChanged += (_, _) => Refresh();
        PlotModel.MustBeConvex = true;

        // Items from a previous model would be stale keys, so their working copies are dropped.
        manager.ModelLoaded += (_, _) =>
        {
            cache.Clear();
        };

        // Cancelling a rectangle reverts the active item to its stored window, not just to the
        // polygon it had before the rectangle was started.
        RectEditor.Canceled += (_, _) =>
        {
            IsAddingRect = false;
            Revert();
        };

        RectEditor.ActiveWindowChanged += (_, _) =>
        {
            PlotModel.SetPoints(RectEditor.CurrentRect);
            ConvertPointsFromGraph();
        };

        RectEditor.Accepted += (_, _) =>
        {
            IsAddingRect = false;
        };

        UpdateWithWindow = new RelayCommand(o => UpdateProfile(true));
        UpdateWithoutWindow = new RelayCommand(o => UpdateProfile(false));
        AcceptCommand = new RelayCommand(_ => Accept());
        AcceptForCurrentHeadCommand = new RelayCommand(_ => AcceptForCurrentHead());
        AcceptForScanSystemCommand = new RelayCommand(_ => AcceptForScanSystem());
    }

    /// <summary>
    /// Rebuilds WindowPoints from the plot's current polygon and mirrors it into the working copy.
    /// It then raises every dependent Can* property and HasUnsavedChanges again so the view's
    /// buttons match the edit.
    /// </summary>
    private void ConvertPointsFromGraph()
    {
        WindowPoints.Clear();
        WindowPoints.AddRange(PlotModel
            .GetPoints()
            .Select(q => new Point2D(q.X, q.Y)));

        ActiveWindow?.SetVertices(WindowPoints);
        NotifyOfPropertyChange(() => CanAccept);
        NotifyOfPropertyChange(() => CanRevert);
        NotifyOfPropertyChange(() => CanClear);
        NotifyOfPropertyChange(() => CanEdit);
        NotifyOfPropertyChange(() => HasUnsavedChanges);
        Refresh();
    }

    private void CheckForMissingAlignment()
    {
        // Warns when the selected item has no alignment, but does not block editing.
        if (ActiveItem != null && !ActiveItem.HasAlignment)
            Notifier.ShowWarning("There is no alignment set for this item. Creating an alignment first before adding/editing a window.");
    }
}
