/*
 * Supplies the toolbar's workspace list and its About and Help actions. Workspaces arrive through
 * the constructor and are kept sorted by their requested toolbar index. The About dialog model and
 * the help-file lookup are resolved from the IoC container at call time.
 */
using Caliburn.Micro;
using RalveNia.Dialogs;
using RalveNia.Helpers;
using RalveNia.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AdonisUI.Controls;
using MessageBox = AdonisUI.Controls.MessageBox;
using MessageBoxButton = AdonisUI.Controls.MessageBoxButton;
using MessageBoxImage = AdonisUI.Controls.MessageBoxImage;

namespace RalveNia.Toolbar
{
    public class ToolbarViewModel : Screen
    {
        public List<IWorkspace> Workspaces { get; } = new();
        private readonly IWindowManager windowManager;

        public ToolbarViewModel(IEnumerable<IWorkspace> workspaces, IWindowManager windowManager)
        {
            this.windowManager = windowManager;
            // OrderBy is stable, so workspaces with equal indexes keep their injected order.
            this.Workspaces.AddRange(workspaces.OrderBy(q => q.RequestedToolbarIndex));
        }

        public void ShowAbout()
        {
            dynamic settings = new System.Dynamic.ExpandoObject();
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ShowInTaskbar = false;
            // The dialog task is not awaited, so this method returns while the dialog is still
            // open.
            windowManager.ShowDialogAsync(IoC.Get<AboutDialogViewModel>(), null!, settings);
        }

        public void ShowHelp()
        {
            var helpFile = IoC.Get<IEnvironmentService>().GetHelpFile();
            // Only emptiness is checked here; the guard below also requires the file to exist.
            if (!string.IsNullOrEmpty(helpFile))
            {
                UrlHelper.OpenAsUrl(helpFile);
            }
            else
            {
                MessageBox.Show("Help File not found. Please contact Contoso Support.", "Help File Not Found",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Caliburn treats this as the guard for ShowHelp, and it asks the environment service for
        /// the help file twice.
        /// </summary>
        public bool CanShowHelp => !string.IsNullOrEmpty(IoC.Get<IEnvironmentService>().GetHelpFile()) && File.Exists(IoC.Get<IEnvironmentService>().GetHelpFile());
    }
}
