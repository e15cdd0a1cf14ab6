/*
 * Runs the Windows workspace lifecycle and the accept and revert actions for editing scan windows.
 * Activating the workspace builds and connects a temporary scan system with all heads enabled, and
 * deactivating it disconnects and disposes that system. UpdateProfile needs this system to push a
 * window to a head and read back a diagnostic profile. Edits live in a per-item cache of
 * ScanWindowDto working copies, and selecting an item loads or reuses its copy before plotting it.
 * The accept variants copy the working window into one item, into every item on the same head, or
 * into every item in the model.
 */
using JoeScan.Pinchot;
using ScanSystemBuilder.Dto;
using System.Linq;

namespace RalveNia.Workspaces.Window;

public partial class WindowEditorViewModel
{
    public override string Id => "Windows";

    public override string WorkspaceName => "Windows";

    public override string WorkspaceIcon => char.ConvertFromUtf32(0xF0001);

    public override int RequestedToolbarIndex => 2;
    /// <summary>
    /// CurrentProfile is cleared before the early return, so the previous item's profile never
    /// stays plotted, even when nothing is selected.
    /// </summary>
    protected override void NewItemActivated()
    {
        CurrentProfile = null;

        if (ActiveItem == null)
            return;

        if (IsActive)
            CheckForMissingAlignment();
        
        // A working copy is made only the first time an item is shown, so unaccepted edits survive
        // switching between items until Revert or an accept-all discards them.
        if (!cache.ContainsKey(ActiveItem))
            cache[ActiveItem] = new ScanWindowDto(ActiveItem.ScanWindow);
        
        PlotModel.SetActiveSeries(ActiveItem);
        ActiveWindow = cache[ActiveItem];
        WindowIsEnabled = ActiveWindow.Enabled;
            
        NotifyOfPropertyChange(() => HasUnsavedChanges);

        UpdateProfile(true);
    }

    protected override void ItemDeactivated(ScanSystemBuilder.AlignableItem item)
    {
    }

    protected override void WorkspaceActivated()
    {
        Logger.Info("Windows Workspace Activated");
        CheckForMissingAlignment();

        if (Model != null)
        {
            Logger.Debug("Created temporary ScanSystem for Window Editor");
            try
            {
                scanSystem = Model.CreatePinchot(ScanSystemBuilder.Dto.ScanSystemCreationFlags.EnableAllHeads);
                // Connect waits at most one second and returns the heads it could not reach; their
                // count is only logged.
                var unconnected = scanSystem?.Connect(System.TimeSpan.FromSeconds(1));
                if (unconnected != null)
                    Logger.Debug($"Temporary scan system connected for Window Editor with {unconnected.Count} unconnected heads");
            }
            catch (System.Exception ex)
            {
                // After a failure scanSystem is left null, which makes UpdateProfile skip its
                // work.
                Logger.Debug(ex, "Failed to create temporary scan system");
                scanSystem?.Dispose();
                scanSystem = null;
            }
        }

        // Defaults the selection to the model's first alignable item, if there is one.
        if (ActiveItem == null)
            ActiveItem = Model?.AlignableItems.FirstOrDefault();

        UpdateProfile(true);
    }

    protected override void WorkspaceDeactivated()
    {
        Logger.Info("Windows Workspace Deactivated");

        if (scanSystem != null)
        {
            if(scanSystem.IsConnected)
            {
                Logger.Debug("Disconnecting temporary scan system for Window Editor");
                scanSystem.Disconnect();
            }
            Logger.Debug("Deleted temporary ScanSystem for Window Editor");
            scanSystem.Dispose();
            scanSystem = null;
        }
    }
    /// <summary>
    /// Copies the editor points into the working copy, then copies that copy's vertices and enabled
    /// flag into the item's ScanWindow. HasUnsavedChanges is raised again because the comparison it
    /// makes has changed.
    /// </summary>
    public void Accept()
    {
        ActiveWindow.SetVertices(WindowPoints);
        ActiveItem.ScanWindow.SetVertices(ActiveWindow.Vertices);
        ActiveItem.ScanWindow.Enabled = ActiveWindow.Enabled;
        NotifyOfPropertyChange(() => HasUnsavedChanges);
    }

    private void AcceptForCurrentHead()
    {
        var matchingItems = manager.Model.AlignableItems.Where(q => q.Head == ActiveItem.Head);

        foreach (var item in matchingItems)
        {
            item.ScanWindow.SetVertices(ActiveWindow.Vertices);
            item.ScanWindow.Enabled = ActiveWindow.Enabled;
        }
        NotifyOfPropertyChange(() => HasUnsavedChanges);
        // Emptying the cache makes every other item reload from its newly written ScanWindow.
        // Their earlier unaccepted edits are discarded, while the active item keeps its working
        // copy.
        cache.Clear();
        cache[ActiveItem] = ActiveWindow;
    }

    private void AcceptForScanSystem()
    {
        foreach (var item in manager.Model.AlignableItems)
        {
            item.ScanWindow.SetVertices(ActiveWindow.Vertices);
            item.ScanWindow.Enabled = ActiveWindow.Enabled;
        }
        NotifyOfPropertyChange(() => HasUnsavedChanges);
        cache.Clear();
        cache[ActiveItem] = ActiveWindow;
    }

    /// <summary>
    /// Dropping the working copy makes NewItemActivated rebuild it from the item's stored
    /// ScanWindow, which loses all unaccepted edits.
    /// </summary>
    public void Revert()
    {
        cache.Remove(ActiveItem);
        NewItemActivated();
    }

    /// <summary>
    /// Passes null points to the plot, then syncs WindowPoints and the working copy from the plot's
    /// resulting polygon.
    /// </summary>
    public void Clear()
    {
        PlotModel.SetPoints(null);
        ConvertPointsFromGraph();
    }

    public void ZoomIn()
    {
        PlotModel.ZoomIn();
    }

    public void ZoomOut()
    {
        PlotModel.ZoomOut();
    }

    public void ZoomFit()
    {
        PlotModel.ZoomFit();
    }

    public void HideGrid(bool hideGrid)
    {
        PlotModel.HideGrid = hideGrid;
    }

    /// <summary>
    /// Sends the cached window, or no constraint, to the selected item's head and reads back a
    /// diagnostic profile taken with that window. It needs the workspace to be active, an item to
    /// be selected, the temporary system to exist and the head to be online.
    /// </summary>
    private void UpdateProfile(bool applyWindow)
    {
        if (!IsActive || ActiveItem == null || scanSystem == null || !ActiveItem.Head.IsOnline)
        {
            Logger.Debug("Not updating Profile");
            return;
        }

        // A polygonal window is built only from three or more cached vertices. With two vertices,
        // or with applyWindow false, the head gets an unconstrained window instead.
        if (applyWindow && cache.TryGetValue(ActiveItem, out var cached) && cached.Vertices.Count >= 3)
        {
            var window = ScanWindow.CreateScanWindowPolygonal(cached.Vertices);
            // Camera-driven heads take the window per camera and other heads per laser; the
            // profile request below follows the same split.
            if (ActiveItem.Head.IsCameraDriven)
                scanSystem.GetScanHeadByID(ActiveItem.Head.Id).SetWindow(ActiveItem.Camera, window);
            else
                scanSystem.GetScanHeadByID(ActiveItem.Head.Id).SetWindow(ActiveItem.Laser, window);
        }
        else
        {
            if (ActiveItem.Head.IsCameraDriven)
                scanSystem.GetScanHeadByID(ActiveItem.Head.Id).SetWindow(ActiveItem.Camera, ScanWindow.CreateScanWindowUnconstrained());
            else
                scanSystem.GetScanHeadByID(ActiveItem.Head.Id).SetWindow(ActiveItem.Laser, ScanWindow.CreateScanWindowUnconstrained());
        }

        CurrentProfile = ActiveItem.Head.IsCameraDriven
            ? scanSystem.GetScanHeadByID(ActiveItem.Head.Id).GetDiagnosticProfile(ActiveItem.Camera)
            : scanSystem.GetScanHeadByID(ActiveItem.Head.Id).GetDiagnosticProfile(ActiveItem.Laser);
    }
}
