/*
 * Finds scan heads on the network when the dialog first initializes and again on each Discover
 * call, then lists them. The list's selection is copied into SelectedDevices, and Ok is enabled
 * only while at least one device is selected. IsBusy disables Discover while a search runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using JoeScan.Tooling;

namespace RalveNia.Dialogs;

/// <summary>
/// Lists the scan heads found on the network; the ones chosen are in SelectedDevices when it
/// closes true on Ok.
/// </summary>
public class DiscoveryDialogViewModel : Screen
{
    /// <summary>
    /// Starts empty, so CanOk is false until something is selected.
    /// </summary>
    private IList selectedDevices = new List<object>();
    private bool isBusy;

    public BindableCollection<JSDeviceInfo> Devices { get; } = new();

    public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

    public IList SelectedDevices
    {
        get => selectedDevices;
        set
        {
            selectedDevices = value;
            NotifyOfPropertyChange(() => SelectedDevices);
            NotifyOfPropertyChange(() => CanOk);
        }
    }

    public bool IsBusy
    {
        get => isBusy;
        private set
        {
            isBusy = value;
            NotifyOfPropertyChange(() => IsBusy);
            NotifyOfPropertyChange(() => CanDiscover);
        }
    }

    public DiscoveryDialogViewModel()
    {
        DisplayName = "Discover ScanHeads";
    }

    protected override Task OnInitializedAsync(CancellationToken cancellationToken)
    {
        // Discover is started without awaiting, so the dialog opens while the search still runs.
        Discover();
        return Task.CompletedTask;
    }

    public bool CanDiscover => !IsBusy;

    public async void Discover()
    {
        IsBusy = true;
        // The search runs on a worker thread, and ToList finishes the enumeration there; after the
        // await, Devices is updated on the calling thread.
        var found = await Task.Run(() => Discovery.Discover().ToList());
        Devices.Clear();
        Devices.AddRange(found);
        // The old selection referred to the previous results, so it is cleared, and Ok stays
        // disabled until the user picks again.
        SelectedDevices = new List<object>();
        IsBusy = false;
    }

    /// <summary>
    /// For the list's SelectionChanged event: takes over the list's selected items.
    /// </summary>
    public void SelectionChanged(ListBox source)
    {
        SelectedDevices = source.SelectedItems.Cast<object>().ToList();
    }

    public bool CanOk => SelectedDevices.Count > 0;

    public void Ok() => TryCloseAsync(true);

    public void Cancel() => TryCloseAsync(false);
}
