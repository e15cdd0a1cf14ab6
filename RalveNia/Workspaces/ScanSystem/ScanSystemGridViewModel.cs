using System.Collections.Generic;
using System.Windows.Data;
using Caliburn.Micro;
using RalveNia.Models;
using ScanSystemBuilder;

namespace RalveNia.Workspaces.ScanSystem;

/// <summary>
/// The scan system's alignable items as a grid, optionally grouped by head.
/// </summary>
public class ScanSystemGridViewModel : Screen
{
    private IEnumerable<AlignableItem>? alignableItems;
    private bool groupByHead = true;

    // An unloaded system's items leave the grid.
    public ScanSystemGridViewModel(ScanSystemManager manager) =>
        manager.ModelLoaded += (_, e) => { if (e.NewSystem == null) AlignableItems = null; };

    public IEnumerable<AlignableItem>? AlignableItems
    {
        get => alignableItems;
        set
        {
            alignableItems = value;
            ApplyGrouping();
            NotifyOfPropertyChange(() => AlignableItems);
        }
    }

    public bool GroupByHead
    {
        get => groupByHead;
        set
        {
            if (value == groupByHead) return;
            groupByHead = value;
            ApplyGrouping();
            NotifyOfPropertyChange(() => GroupByHead);
        }
    }

    // Grouping is set on the collection's default view, which a grid bound to AlignableItems shows.
    private void ApplyGrouping()
    {
        if (alignableItems == null) return;
        var view = CollectionViewSource.GetDefaultView(alignableItems);
        view.GroupDescriptions.Clear();
        if (groupByHead)
        {
            view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
        }
    }
}
