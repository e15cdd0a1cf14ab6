/*
 * Runs the ScanSystem workspace: it creates, opens, saves and closes the scan system model held by
 * the shared manager, and adds scan heads to that model from network discovery or from typed-in
 * serial numbers. Every model swap goes through manager.Model, and the ModelLoaded handler
 * registered in the constructor connects the new model's alignable items to the grid editor and
 * refreshes all bindings, so the Can* guards are checked again. Files are JSON text read and
 * written whole, and after each load or save the model's FileInfo and HasChanges are reset, so a
 * later Save writes back to the same path without a dialog. When the view loads, command-line
 * options or a startup dialog decide whether to open a file or create a new system.
 */
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using JoeScan.Pinchot;
using JoeScan.Tooling;
using RalveNia.Dialogs;
using RalveNia.Interfaces;
using RalveNia.Models;
using RalveNia.Services;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.OpenFile;
using MvvmDialogs.FrameworkDialogs.SaveFile;
using NLog;
using ScanSystemBuilder.Dto;
using ScanSystemBuilder.Extensions;
using ScanSystemBuilder.Networking;
using MessageBox = AdonisUI.Controls.MessageBox;
using MessageBoxButtons = AdonisUI.Controls.MessageBoxButtons;
using MessageBoxImage = AdonisUI.Controls.MessageBoxImage;
using MessageBoxModel = AdonisUI.Controls.MessageBoxModel;
using MessageBoxResult = AdonisUI.Controls.MessageBoxResult;

namespace RalveNia.Workspaces.ScanSystem;

public class ScanSystemEditorViewModel : WorkspaceBase
{
    private readonly IWindowManager windowManager;
    private readonly NotifierService notifier;
    private readonly IDialogService dialogService;
    private readonly ISettings settings;
    private readonly IRalveNiaConfiguration configuration;
    private readonly IEnvironmentService environmentService;

    public override string WorkspaceName { get; } = "ScanSystem";

    public override int RequestedToolbarIndex { get; } = -1;

    public ScanSystemEditorViewModel(
        ScanSystemManager manager,
        ScanSystemGridViewModel grid,
        IWindowManager windowManager,
        NotifierService notifier,
        IDialogService dialogService,
        ISettings settings,
        IRalveNiaConfiguration configuration,
        IEnvironmentService environmentService,
        ILogger? logger = null)
    {
        GridEditor = grid;
        this.manager = manager;
        this.windowManager = windowManager;
        this.notifier = notifier;
        this.dialogService = dialogService;
        this.settings = settings;
        this.configuration = configuration;
        this.environmentService = environmentService;

        // For each loaded model, the handler hooks its AlignableItems so ModelIsEmpty
        // notifications follow edits and gives the same collection to the grid editor; when no
        // model is present, only the refresh runs.
        manager.ModelLoaded += (_, _) =>
        {
            if (HasModel)
            {
                Model!.AlignableItems.CollectionChanged += AlignableItemsOnCollectionChanged;
                GridEditor.AlignableItems = Model!.AlignableItems;
            }
            Refresh();
        };
    }

    private void AlignableItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // ModelIsEmpty depends on the item collection, so every add, remove or reset has to raise
        // it again for bindings to update.
        NotifyOfPropertyChange(nameof(ModelIsEmpty));
    }

    public ScanSystemGridViewModel GridEditor { get; }

    public async void CreateNew()
    {
        var vm = IoC.Get<NewScanSystemDialogViewModel>();
        // The expando carries window property values that the window manager applies by name to
        // the dialog window.
        dynamic settings = new ExpandoObject();
        settings.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        settings.WindowStyle = WindowStyle.SingleBorderWindow;
        settings.ShowInTaskbar = false;
        bool? result = await windowManager.ShowDialogAsync(vm, null, settings);
        var successful = result.Value;
        if (successful)
        {
            // The new model takes the unit and name chosen in the dialog, and its default fixture
            // is the selected fixture's name, which is asserted non-null after a confirmed dialog.
            manager.Model = new ScanSystemDto(vm.SelectedUnit, vm.ScanSystemName);
            manager.Model.DefaultFixture = vm.SelectedFixture!.Name;
            Refresh();
        }
    }

    public void Open()
    {
        // Any current model is released before a file is chosen; when no model is loaded, Unload
        // only sets the manager's model to null without prompting.
        Unload();
        var filename = GetScanSystemLoadFileName();
        if (!string.IsNullOrEmpty(filename))
        {
            Open(filename);
        }
    }

    public void Unload()
    {
        // The property pattern matches only a non-null model whose HasChanges is true, so a null
        // or unchanged model is released without asking.
        if (Model is { HasChanges: true })
        {
            // Cancel is the default button, so pressing Enter keeps the model, and only the
            // explicit close button yields Yes.
            var cancelButton = MessageBoxButtons.Cancel("Cancel");
            cancelButton.IsDefault = true;
            var closeButton = MessageBoxButtons.Yes("Close without saving");
            closeButton.IsDefault = false;

            var messageBox = new MessageBoxModel
            {
                Text = "The ScanSystem has unsaved changes. Do you really want to close it?",
                Caption = "Unsaved Changes",
                Icon = MessageBoxImage.Warning,
                Buttons = new[] { closeButton, cancelButton },
            };

            var result = MessageBox.Show(messageBox);

            // Any answer other than Yes, including dismissing the box, returns with the model
            // still loaded.
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
        }

        manager.Model = null;
    }

    public void Save()
    {
        if (HasModel)
        {
            try
            {
                // A model that was never read or written through this class has no FileInfo, so
                // the user must first pick a path.
                if (Model!.FileInfo == null)
                {
                    // User needs to specify the new file
                    var filename = GetScanSystemSaveFileName();
                    if (!string.IsNullOrEmpty(filename))
                    {
                        SaveAs(filename);
                    }
                    else
                    {
                        // User cancel
                        return;
                    }
                }
                else
                {
                    SaveAs(Model.FileInfo.FullName);
                }

                // SaveAs has just set FileInfo, so it is non-null here whichever branch ran.
                notifier.ShowSuccess("Saved ScanSystem to file " + Model.FileInfo.FullName);
            }
            catch (Exception exception)
            {
                // Write or serialization failures land here, and the model keeps its old FileInfo
                // and HasChanges because SaveAs updates them only after the write succeeds.
                notifier.ShowError("Failed to save ScanSystem. Error was: \"" + exception.Message + "\"");
            }
        }
    }

    public void SaveAs()
    {
        if (HasModel)
        {
            try
            {
                // Unlike Save, this always asks for a path, even when the model already has one,
                // and the chosen path becomes the model's FileInfo.
                var filename = GetScanSystemSaveFileName();
                if (!string.IsNullOrEmpty(filename))
                {
                    SaveAs(filename);
                }
                else
                {
                    // User cancel
                    return;
                }

                notifier.ShowSuccess("Saved ScanSystem to file " + Model!.FileInfo!.FullName);
            }
            catch (Exception exception)
            {
                notifier.ShowError("Failed to save ScanSystem. Error was: \"" + exception.Message + "\"");
            }
        }
    }

    private void SaveAs(string fileName)
    {
        // The write comes first, so a thrown exception leaves FileInfo and HasChanges untouched;
        // an existing file is replaced whole.
        File.WriteAllText(fileName, Model!.SerializeToString());
        Model!.FileInfo = new FileInfo(fileName);
        Model!.HasChanges = false;
    }

    private void Open(string fileName)
    {
        try
        {
            // A null result is turned into a FileFormatException below, so it is reported by the
            // same catch as read and parse errors.
            var dto = DtoExtensions.DeserializeFromString(File.ReadAllText(fileName));

            if (dto != null)
            {
                dto.FileInfo = new FileInfo(fileName);
                dto.HasChanges = false;

                // Every head in the file gets the same checker instance from the container before
                // the model is handed to the manager.
                var statusChecker = IoC.Get<INetworkStatusChecker>();

                foreach (var head in dto.ScanHeads.Values)
                {
                    head.StatusChecker = statusChecker;
                }

                // Do this last to prevent problems with lazy handlers.
                manager.Model = dto;

                notifier.ShowSuccess("Loaded ScanSystem file " + Model!.Location);
            }
            else
            {
                throw new FileFormatException("Unknown error.");
            }
        }
        catch (Exception exception)
        {
            notifier.ShowError("Failed to load ScanSystem. Error was: \"" + exception.Message + "\"");
        }
    }

    public async void DiscoverAndAdd()
    {
        var vm = IoC.Get<DiscoveryDialogViewModel>();
        // Extended selection lets several devices be picked; each one is added in turn.
        vm.SelectionMode = SelectionMode.Extended;
        dynamic settings = new ExpandoObject();
        settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        bool? result = await windowManager.ShowDialogAsync(vm, null, settings);

        var successful = result.Value;

        var statusChecker = IoC.Get<INetworkStatusChecker>();

        if (successful)
        {
            // Selected items that are not JSDeviceInfo are skipped, and each device has its own
            // try, so a serial number that uint.Parse rejects or a failing AddHead reports an
            // error without stopping the rest.
            foreach (var item in vm.SelectedDevices)
            {
                var device = item as JSDeviceInfo;
                if (device != null)
                {
                    try
                    {
                        var head = Model!.AddHead(uint.Parse(device.SerialNumber), device.Product);

                        // AddHead can return null, in which case no status checker is assigned.
                        if (head != null)
                        {
                            head.StatusChecker = statusChecker;
                        }
                    }
                    catch (Exception ex)
                    {
                        notifier.ShowError("Failed to add ScanHead:\n " + ex.Message);
                    }
                }
            }
        }
    }

    public void AddManually()
    {
        var vm = IoC.Get<ManualAddDialogViewModel>();

        // When Model is null, the lifted comparison with null is false, so no preselection
        // happens.
        if (Model?.ScanHeads.Count > 0)
        {
            // Convenience: Pre-load the ScanHeadModel with the first scanhead type in the current config
            vm.SelectedScanHeadModel = Model.ScanHeads.Values.First().ProductType;
        }

        dynamic settings = new ExpandoObject();
        settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // The returned task's Result is read below, which waits for the dialog to close before the
        // serial numbers are used.
        var result = windowManager.ShowDialogAsync(vm, null, settings);

        var statusChecker = IoC.Get<INetworkStatusChecker>();
        if (result.Result)
        {
            foreach (var serialNumber in vm.SerialNumberList)
            {
                try
                {
                    // Without a selected model type, heads are added as ProductType.UNKNOWN; each
                    // serial has its own try, so one failure does not stop the rest.
                    var head = Model!.AddHead(serialNumber, vm.SelectedScanHeadModel ?? ProductType.UNKNOWN);

                    if (head != null)
                    {
                        head.StatusChecker = statusChecker;
                    }
                }
                catch (Exception ex)
                {
                    notifier.ShowError("Failed to add ScanHead:\n " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Creating and opening are allowed only with no model loaded and every other action only with
    /// one; the Refresh calls after model changes make bound controls check these again.
    /// </summary>
    public bool CanCreateNew => !HasModel;
    public bool CanOpen => !HasModel;
    public bool CanUnload => HasModel;
    public bool CanSave => HasModel;
    public bool CanSaveAs => HasModel;
    public bool CanDiscoverAndAdd => HasModel;
    public bool CanAddManually => HasModel;

    protected override void WorkspaceActivated()
    {
        Logger.Info("ScanSystem Workspace Activated");
    }

    protected override void WorkspaceDeactivated()
    {
        Logger.Info("ScanSystem Workspace Deactivated");
    }

    public override string WorkspaceIcon => char.ConvertFromUtf32(0xF0572);
    public override string Id => "ScanSystem";

    protected override async void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);

        // Command-line options take precedence over the startup dialog; with options but no
        // ScanSystem path, the parse error and help text are shown joined by newlines, and empty
        // strings are dropped.
        var options = environmentService.GetCommandLineOptions();
        if (options != null)
        {
            if (options.ScanSystem != null)
            {
                Open(options.ScanSystem);
            }
            else
            {
                MessageBox.Show(new MessageBoxModel
                {
                    Text = string.Join(Environment.NewLine, new[] { options.ParseErrorText, options.HelpText }.Where(q => q != "")),
                    Caption = "Command Line Options",
                    Icon = MessageBoxImage.Information
                });
            }
        }
        else if (configuration.ShowStartupDialog)
        {
            var vm = IoC.Get<StartupDialogViewModel>();
            dynamic settings = new ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            bool? result = await windowManager.ShowDialogAsync(vm, null, settings);
            var successful = result.Value;
            if (successful)
            {
                // Any other mode leaves the workspace empty until the user acts.
                if (vm.Mode == StartupDialogViewModel.StartupMode.OpenFromFile)
                {
                    Open();
                }
                else if (vm.Mode == StartupDialogViewModel.StartupMode.CreateNew)
                {
                    CreateNew();
                }
            }
        }
    }

    #region File Browser

    // Retrieves the filename to save the ScanSystem to.
    // String could be empty if user cancels.
    private string GetScanSystemSaveFileName()
    {
        // CheckFileExists is off because saving usually creates a new file, and OverwritePrompt
        // asks before an existing one is replaced.
        var dlgSettings = new SaveFileDialogSettings
        {
            Title = "Save ScanSystem File As...",
            InitialDirectory = settings.ScanSystemFileBrowserLastFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            Filter = "JSON Documents (*.json)|*.json|All Files (*.*)|*.*",
            CheckFileExists = false,
            OverwritePrompt = true,
        };

        var success = dialogService.ShowSaveFileDialog(this, dlgSettings);

        // The dialog result is a nullable bool; only true counts, and false or null return an
        // empty string, which callers treat as cancel.
        if (success == true)
        {
            // The folder is stored in the same setting the open dialog reads, so both dialogs
            // start where the last file was chosen.
            settings.ScanSystemFileBrowserLastFolder = Path.GetDirectoryName(dlgSettings.FileName);

            return dlgSettings.FileName;
        }
        else
        {
            return "";
        }
    }

    // Retrieves the filename to load the ScanSystem from.
    // String could be empty if user cancels.
    private string GetScanSystemLoadFileName()
    {
        var dlgSettings = new OpenFileDialogSettings
        {
            Title = "Open ScanSystem file",
            InitialDirectory = settings.ScanSystemFileBrowserLastFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            Filter = "JSON Documents (*.json)|*.json|All Files (*.*)|*.*",
        };

        // As with saving, only a true result returns a path, and any other result returns an empty
        // string.
        var success = dialogService.ShowOpenFileDialog(this, dlgSettings);

        if (success == true)
        {
            settings.ScanSystemFileBrowserLastFolder = Path.GetDirectoryName(dlgSettings.FileName);

            return dlgSettings.FileName;
        }
        else
        {
            return "";
        }
    }

    #endregion
}
