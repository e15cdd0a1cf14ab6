/*
 * Edits which phase each alignable item belongs to, keeping a pending Phase per item (-1 for none)
 * that Save commits to the model item and Revert restores. WorkspaceActivated syncs PhaseableItems
 * with Model.AlignableItems and opens a Pinchot scan system, and OnViewAttached supplies the
 * DataGrid whose phase columns mirror the assigned phases. Item changes go through
 * PhaseableItemChanged to HasChanges and RecalculatePhaseDurations, which rebuilds the scan system
 * from the pending table to get column durations and MinScanPeriod. Column work waits for the view
 * to attach, and duration work also needs an open scan system.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using AdonisUI.Controls;
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Services;
using ScanSystemBuilder.Dto;
using UnitsNet;

namespace RalveNia.Workspaces.Phasing;

public class PhaseEditorViewModel : WorkspaceBase {
    private readonly IWindowManager windowManager;
    public NotifierService Notifier { get; }

    private JoeScan.Pinchot.ScanSystem? scanSystem;
    private uint minScanPeriod;

    public uint MinScanPeriod {
        get => minScanPeriod;
        set {
            if (value == minScanPeriod) return;
            minScanPeriod = value;
            NotifyOfPropertyChange(() => MinScanPeriod);
        }
    }

    public ObservableCollection<PhaseableItem> PhaseableItems { get; } = new();

    public PhaseEditorViewModel(IWindowManager windowManager, NotifierService notifier) {
        Notifier = notifier;
        this.windowManager = windowManager;

        // The view must exist before GroupByHead is set, or the setter skips grouping. The field
        // starts false, so setting true passes the equality check and groups rows by the item's
        // Group property.
        groupedView = CollectionViewSource.GetDefaultView(PhaseableItems);
        GroupByHead = true;
    }

    private DataGrid phaseGrid;

    private bool groupByHead;

    public bool GroupByHead {
        get => groupByHead;
        set {
            if (value == groupByHead) return;
            groupByHead = value;

            if (groupedView?.CanGroup == true) {
                groupedView.GroupDescriptions.Clear();
                if (groupByHead) {
                    groupedView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                }
            }

            NotifyOfPropertyChange(() => GroupByHead);
        }
    }

    /// <summary>
    /// The new number is the current phase column count, so with phases 0..2 shown it adds phase 3,
    /// headed Phase 4.
    /// </summary>
    public void AddPhase() {
        AddNewColumn(phaseGrid.Columns.OfType<PhasingGridColumn>().Count());
    }

    private bool hasChanges;

    /// <summary>
    /// Also raises CanSave and CanRevert, the Caliburn.Micro guard properties for Save and Revert,
    /// so those actions enable as soon as an item changes.
    /// </summary>
    public bool HasChanges {
        get => hasChanges;
        set {
            if (value == hasChanges) return;
            hasChanges = value;
            NotifyOfPropertyChange(() => HasChanges);
            NotifyOfPropertyChange(() => CanSave);
            NotifyOfPropertyChange(() => CanRevert);
        }
    }

    public bool CanRemovePhase =>
        phaseGrid.Columns.OfType<PhasingGridColumn>().Any();

    // UI support properties
    public bool CanSave => HasChanges;

    public void Save() {
        foreach (var phaseableItem in PhaseableItems) {
            phaseableItem.Item.Phase = phaseableItem.Phase;
        }
        HasChanges = false;
    }

    public bool CanRevert => HasChanges;

    /// <summary>
    /// Copies the committed phase back into each pending entry and rebuilds the columns to match.
    /// HasChanges is cleared last because any change notification raised in the loop sets it true
    /// again through PhaseableItemChanged.
    /// </summary>
    public void Revert() {
        foreach (var phaseableItem in PhaseableItems) {
            phaseableItem.Phase = phaseableItem.Item.Phase;
        }

        AdjustColumns();
        HasChanges = false;
    }

    public void ClearAll() {
        foreach (var phaseableItem in PhaseableItems) {
            phaseableItem.Phase = -1;
        }
        AdjustColumns();
    }

    /// <summary>
    /// Acts only on Yes; clears, assigns default phases, then rebuilds the columns.
    /// </summary>
    public async void AutoAssign() {
        var messageModel = new MessageBoxModel {
            Text = "This will remove all existing phase assignments.",
            Caption = "Clear Phases",
            Icon = MessageBoxImage.Warning,
            Buttons = MessageBoxButtons.YesNo()
        };
        var result = MessageBox.Show(messageModel);
        if (result == MessageBoxResult.Yes) {
            Logger.Debug("Confirmed Clearing of Phase Table");
            ClearAll();
            CreateDefaultPhases();
            AdjustColumns();
        }
    }

    /// <summary>
    /// The mode is taken from the first item alone. Camera-driven items get phases 0, 1, 2 in list
    /// order. Otherwise camera A and B items are paired by index, A taking even and B odd phases: A
    /// [a0,a1] and B [b0,b1] give a0=0, b0=1, a1=2, b1=3. Items past the shorter list keep -1 from
    /// ClearAll when run by AutoAssign.
    /// </summary>
    private void CreateDefaultPhases() {
        if (PhaseableItems.Count == 0) return;
        if (PhaseableItems[0].Item.IsCameraDriven) {
            var i = 0;
            foreach (var phaseableItem in PhaseableItems) {
                phaseableItem.Phase = i++;
            }
        }
        else {
            var cameraAItems = PhaseableItems.Where(q => q.Item.Camera == Camera.A).ToList();
            var cameraBItems = PhaseableItems.Where(q => q.Item.Camera == Camera.B).ToList();
            var i = 0;
            foreach (var (itemA, itemB) in cameraAItems.Zip(cameraBItems)) {
                itemA.Phase = i++;
                itemB.Phase = i++;
            }
        }
    }

    /// <summary>
    /// A null header removes the last phase column, otherwise the clicked header's column. The
    /// remaining columns are renumbered 0..n-1 and items shift to match: with columns 0,1,2 and
    /// column 1 removed, phase 1 items become -1 and phase 2 items become 1. The removed column
    /// keeps its old number, which the item loop uses.
    /// </summary>
    public void RemovePhase(object theColumnHeader) {
        if (!CanRemovePhase) {
            return;
        }

        var columns = phaseGrid.Columns.OfType<PhasingGridColumn>().ToList();
        PhasingGridColumn columnToDelete;
        if (theColumnHeader == null)
            columnToDelete = columns.Last();
        else
            columnToDelete = ((DataGridColumnHeader)theColumnHeader).Column as PhasingGridColumn;

        phaseGrid.Columns.Remove(columnToDelete);

        columns = phaseGrid.Columns.OfType<PhasingGridColumn>().ToList();
        for (var index = 0; index < columns.Count(); index++)
            columns[index].PhaseNumber = index;

        // Items of later phases move down with their columns.
        foreach (var phaseableItem in PhaseableItems.Where(q => q.Phase >= columnToDelete.PhaseNumber))
            phaseableItem.Phase = phaseableItem.Phase == columnToDelete.PhaseNumber ? -1 : phaseableItem.Phase - 1;

        NotifyOfPropertyChange(() => CanRemovePhase);
    }

    public void ClearPhases() {

    }

    protected override void OnViewAttached(object view, object context) {
        if (view is PhaseEditorView v) {
            phaseGrid = v.PhaseGrid;
            // Activation runs before the view is attached, so the columns are built here too.
            AdjustColumns();
        }
    }

    protected override void WorkspaceActivated() {
        Logger.Info("Phasing Workspace Activated");

        // Without a model the list is emptied and no scan system is created.
        if (Model == null) {
            PhaseableItems.Clear();
            return;
        }

        var headIds = Model.ScanHeads.Values.Select(q => q.Id);
        scanSystem = Model.CreatePinchot(headIds);

        // Existing entries are kept, so pending unsaved phases survive reactivation; only new
        // model items get an entry and a change handler.
        foreach (var alignableItem in Model.AlignableItems) {
            // Don't create a new Phaseable item if this Alignable Item already has one
            if (PhaseableItems.Any(q => q.Item == alignableItem)) {
                Logger.Debug("Skipped creating Phaseable item for " + alignableItem.Title);
                continue;
            }

            Logger.Debug("Added new Phaseable item for " + alignableItem.Title);
            var phaseableItem = new PhaseableItem(alignableItem);
            phaseableItem.PropertyChanged += PhaseableItemChanged;
            PhaseableItems.Add(phaseableItem);
        }

        // Stale entries are collected first because removing from PhaseableItems while enumerating
        // it would throw; each is unhooked before removal.
        var removedList = new List<PhaseableItem>();
        foreach (var phaseableItem in PhaseableItems) {
            if (!Model.AlignableItems.Any(q => q == phaseableItem.Item)) {
                removedList.Add(phaseableItem);
            }
        }

        foreach (var removedItem in removedList) {
            Logger.Debug("Removed Phaseable item for " + removedItem.Item.Title);
            removedItem.PropertyChanged -= PhaseableItemChanged;
            PhaseableItems.Remove(removedItem);
        }

        AdjustColumns();
        RecalculatePhaseDurations();
    }

    /// <summary>
    /// Nulling the system makes RecalculatePhaseDurations return early while the workspace is
    /// inactive.
    /// </summary>
    protected override void WorkspaceDeactivated() {
        Logger.Info("Phasing Workspace Deactivated");
        scanSystem?.Dispose();
        scanSystem = null;
    }

    private void PhaseableItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        HasChanges = true;
        RecalculatePhaseDurations();
    }

    public override string Id => "Phasing";

    public override string WorkspaceName => "Phasing";

    public override string WorkspaceIcon => "\U000F066E";

    public override int RequestedToolbarIndex => 5;

    private readonly ICollectionView groupedView;

    /// <summary>
    /// Raising CanRemovePhase keeps the remove guard in step with the column count.
    /// </summary>
    private void AddNewColumn(int phaseNo) {
        var column = new PhasingGridColumn(phaseNo) {
            HeaderTemplate = (System.Windows.DataTemplate) phaseGrid.Resources["PhaseHeaderTemplate"],
            CellTemplate = (System.Windows.DataTemplate) phaseGrid.Resources["PhaseCellTemplate"],
            MinWidth = 80,
            Header = $"Phase {phaseNo + 1}"
        };

        phaseGrid.Columns.Add(column);

        NotifyOfPropertyChange(() => CanRemovePhase);
    }

    private void RemoveAllColumns() {
        var pColumns = phaseGrid.Columns.OfType<PhasingGridColumn>().ToList();
        foreach (var pColumn in pColumns) {
            phaseGrid.Columns.Remove(pColumn);
        }
    }

    /// <summary>
    /// Builds one column per phase from 0 to the highest assigned phase. For example, phases
    /// {-1,0,2} give three columns numbered 0,1,2 even though phase 1 is empty; with every item at
    /// -1 no phase column is left.
    /// </summary>
    private void AdjustColumns() {
        if (phaseGrid == null) return;
        RemoveAllColumns();
        var maxPhaseNo = PhaseableItems.Any() ? PhaseableItems.Max(q => q.Phase) : -1;
        for (var i = 0; i <= maxPhaseNo; i++) {
            AddNewColumn(phaseGrid.Columns.OfType<PhasingGridColumn>().Count());
        }
        RecalculatePhaseDurations();
    }

    /// <summary>
    /// Disposes and recreates the scan system without its stored phase table, then adds one phase
    /// per column in phase order, with each item's camera if camera-driven, otherwise its laser. A
    /// column's Duration is the largest MaxLaserOnTimeUs among its items, or 0 for an empty phase.
    /// </summary>
    public void RecalculatePhaseDurations() {
        if(scanSystem == null || phaseGrid == null) return;
        // The temporary system is rebuilt with the heads' exposure and the pending phase table.
        scanSystem.Dispose();
        scanSystem = Model.CreatePinchot(Model.ScanHeads.Values.Select(q => q.Id), ScanSystemCreationFlags.All | ScanSystemCreationFlags.NoPhaseTable);
        foreach (var column in phaseGrid.Columns.OfType<PhasingGridColumn>().OrderBy(q => q.PhaseNumber)) {
            var items = PhaseableItems.Where(q => q.Phase == column.PhaseNumber).Select(q => q.Item).ToList();
            column.Duration = items.Select(q => q.Head.Exposure.MaxLaserOnTimeUs).DefaultIfEmpty(0u).Max();
            scanSystem.AddPhase();
            foreach (var item in items) {
                if (item.IsCameraDriven) scanSystem.AddPhaseElement(item.Head.Id, item.Camera);
                else scanSystem.AddPhaseElement(item.Head.Id, item.Laser);
            }
        }
        MinScanPeriod = scanSystem.GetMinScanPeriod();
    }
}
