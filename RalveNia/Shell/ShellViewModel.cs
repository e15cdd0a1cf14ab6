using AdonisUI.Controls;
using Caliburn.Micro;
using RalveNia.Events;
using RalveNia.Interfaces;
using RalveNia.Models;
using RalveNia.Workspaces;
using ScanSystemBuilder;
using ScanSystemBuilder.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JoeScan.Tooling;
using RalveNia.Controls;
using System.ComponentModel;
using System.Windows;

namespace RalveNia.Shell;
public class ShellViewModel : Conductor<IWorkspace>.Collection.OneActive {

    public Toolbar.ToolbarViewModel Toolbar { get; }
    public Status.StatusbarViewModel Status { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ShellViewModel"/> class.
    /// </summary>
    /// <param name="manager">The ScanSystem manager.</param>
    /// <param name="toolbar">The viewmodel representing the toolbar.</param>
    /// <param name="status">The viewmodel representing the status bar.</param>
    /// <param name="settings">The RalveNia and ScanSystem settings.</param>
    /// <param name="workspaces">The set of workspace viewmodels displayed in the toolbar.</param>
    /// <param name="statusChecker">The NetworkStatusChecker instance</param>
    /// <param name="firewallChecker">The FirewallChecker instance</param>
    public ShellViewModel(
        ScanSystemManager manager,
        Toolbar.ToolbarViewModel toolbar,
        Status.StatusbarViewModel status,
        RalveNia.Interfaces.ISettings settings,
        IEnumerable<IWorkspace> workspaces,
        INetworkStatusChecker statusChecker,
        FirewallChecker firewallChecker) {

        this.manager = manager;
        this.settings = settings;
        this.statusChecker = statusChecker;
        this.firewallChecker = firewallChecker;
        this.Toolbar = toolbar;
        this.Status = status;
        titleBase = "JoeScan RalveNia - v" + AssemblyVersionHelper.Version + " (Alpha)";

        Items.AddRange(workspaces.OrderBy(q => q.RequestedToolbarIndex));
        ActiveItem = Items[0];

        manager.ModelLoaded += (s, e) => {
            if (e.OldSystem != null) {
                e.OldSystem.PropertyChanged -= UpdateTitle;
            }
            if (e.NewSystem != null) {
                e.NewSystem.PropertyChanged += UpdateTitle;
            }

            UpdateTitle(null, null);
        };
        UpdateTitle(null, null);
        this.statusChecker.StartMonitoring();
    }

    private readonly ScanSystemManager manager;
    private readonly RalveNia.Interfaces.ISettings settings;
    private readonly INetworkStatusChecker statusChecker;
    private readonly FirewallChecker firewallChecker;
    private string titleString;
    private ShellView? shellView;
    private readonly string titleBase;

    private void UpdateTitle(object? sender, PropertyChangedEventArgs? args) {
        var sb = new StringBuilder(titleBase);
        TitleString = titleBase;

        if (manager.Model != null) {
            sb.Append($" - ScanSystem: {manager.Model.Name}");
            if (manager.Model.HasChanges) {
                sb.Append(" (modified)");
            }
        }
        else {
            sb.Append("- No ScanSystem");
        }

        TitleString = sb.ToString();
    }

    /// <summary>
    /// Gets or sets the title string.
    /// </summary>
    /// <value>
    /// The title string.
    /// </value>
    public string TitleString {
        get => titleString;
        set {
            if (value == titleString) {
                return;
            }
            titleString = value;
            NotifyOfPropertyChange(() => TitleString);
        }
    }


    /// <summary>
    /// Denotes whether the view can close, including if changes need to be saved first.
    /// </summary>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>True, indicating it ok to close. False, indicating save the change first.</returns>
    public override async Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        => await CheckBeforeClosing(cancellationToken);

    /// <summary>
    /// Checks before closing.
    /// </summary>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>bool</returns>
    public Task<bool> CheckBeforeClosing(CancellationToken cancellationToken = default)
        => Task.Run(() => {
            ScanSystemBuilder.Dto.ScanSystemDto? dto = manager.Model;
            if (dto is { HasChanges: true }) {
                var messageBox = new MessageBoxModel {
                    Text = "The ScanSystem has unsaved changes. Do you really want to quit?",
                    Caption = "Unsaved Changes",
                    Icon = AdonisUI.Controls.MessageBoxImage.Warning,
                    Buttons = new[] { MessageBoxButtons.Cancel("Quit"), MessageBoxButtons.Yes("Cancel") }
                };

                return AdonisUI.Controls.MessageBoxResult.Yes != Application.Current.Dispatcher.Invoke(() => AdonisUI.Controls.MessageBox.Show(messageBox));
            }

            Application.Current.Dispatcher.Invoke(() => {
                settings.ShellWindowState = shellView!.WindowState;
            });

            return true;
        }, cancellationToken);


    /// <summary>
    /// Called when [view attached].
    /// </summary>
    /// <param name="view">The view.</param>
    /// <param name="context">The context.</param>
    protected override void OnViewAttached(object view, object context) {
        shellView = view as ShellView;
        if (shellView != null) {
            shellView.WindowState = settings.ShellWindowState;
        }
    }

    /// <summary>
    /// Exits the application.
    /// </summary>
    public void ExitApplication() {
        TryCloseAsync();

        statusChecker.StopMonitoring();
    }

    public async void EditItem(AlignableItem item, object workSpaceId) {
        if (workSpaceId is string workSpaceIdString) {
            var ws = Items.FirstOrDefault(q => q.Id == workSpaceIdString);
            if (ws is WorkspaceBase wb) {
                await ActivateItemAsync(ws);
                wb.SetActiveItem(item);
            }
        }
    }
}
