/*
 * Runs the diagnostics workspace: it mirrors the loaded scan system's heads into a bindable list
 * and offers per-head actions to fetch server logs, open the head's web page, reboot it, or start
 * an SSH terminal. Model loads and scan system edits both lead to OnScanSystemModified, which
 * rebuilds Heads and drops log tabs for heads that are gone. Log tabs live in the shared
 * ServerLogCollectionViewModel, and results reach the user through NotifierService or a message
 * box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Autofac;
using Caliburn.Micro;
using ScanSystemBuilder.Events;
using JoeScan.Pinchot;
using RalveNia.Events;
using RalveNia.Services;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using MessageBox = AdonisUI.Controls.MessageBox;
using Path = System.IO.Path;
using RalveNia.Interfaces;
using AdonisUI.Controls;
using DateTime = System.DateTime;

namespace RalveNia.Workspaces.Diagnostics
{
    /// <summary>
    /// Registered as a single instance, so the ModelLoaded subscription made in the constructor is
    /// made once per container.
    /// </summary>
    public class DiagnosticsEditorViewModel : WorkspaceBase
    {
        private readonly NotifierService notifier;
        public ServerLogCollectionViewModel ServerLogCollection { get; }

        /// <summary>
        /// Rebuilt from Model.ScanHeads on every refresh; BindableCollection raises change
        /// notifications for the view.
        /// </summary>
        public IList<ScanHeadDto> Heads { get; } = new BindableCollection<ScanHeadDto>();
        
        public DiagnosticsEditorViewModel(
            ServerLogCollectionViewModel serverLogCollection, NotifierService notifier)
        {
            this.notifier = notifier;
            ServerLogCollection = serverLogCollection;
            Logger.Debug("Creating DiagnosticsEditorViewModel");
            // On each model load, this unhooks the previous system so its edits no longer refresh
            // this view, hooks the new one, and refreshes at once so the list matches the new
            // model.
            manager.ModelLoaded += (_, args) =>
            {
                if (args.OldSystem != null) { args.OldSystem.ScanSystemModified -= OnScanSystemModified; }
                if (args.NewSystem != null) { args.NewSystem.ScanSystemModified += OnScanSystemModified; }
                OnScanSystemModified(null, null);
            };
        }

        /// <summary>
        /// Both arguments are ignored, which lets the constructor handler and WorkspaceActivated
        /// call it with nulls.
        /// </summary>
        private void OnScanSystemModified(object? _, ScanSystemModifiedEventArgs? args)
        {
            Heads.Clear();
            if (HasModel)
            {
                foreach (var h in Model.ScanHeads.Values)
                {
                    Heads.Add(h);
                }

                // Stale tabs are collected first and removed afterwards, because removing from
                // Items inside the loop would change the collection while it is being enumerated.
                // For example, with tabs for serials A and B and only A in the model, only A's tab
                // remains.
                var toDel = new List<ServerLogViewModel>();
                foreach (var s in ServerLogCollection.Items)
                {
                    if (Model.ScanHeads.Values.FirstOrDefault(q=>q.Serial == s.Serial) == null)
                    { toDel.Add(s); }
                }

                foreach (var s in toDel)
                {
                    ServerLogCollection.Items.Remove(s);
                }
            }
            else
            {
                // With no model loaded, every log tab is dropped, not just the stale ones.
                ServerLogCollection.Items.Clear();
            }
        }

        /// <summary>
        /// Arguments of any other type are ignored. A head's tab is created on the first call and
        /// refreshed on later calls.
        /// </summary>
        public void GetServerLog(object head)
        {
            if (head is ScanHeadDto selectedHead)
            {
                ServerLogCollection.AddOrRefresh(selectedHead);
            }
        }

        public void OpenInBrowser(object head)
        {
            if (head is ScanHeadDto selectedHead)
            {
                var url = $"http://{selectedHead.IpAddress}:8080/";
                try
                {
                    Process.Start(url);
                }
                catch
                {
                    // Starting the bare URL fails where UseShellExecute defaults to false, as on
                    // .NET Core. On Windows the retry hands the address to the shell; on other
                    // platforms the failure is dropped without a message.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    }
                }
            }
        }

        public void RestartHead(object head)
        {
            if (head is not ScanHeadDto selectedHead) { return; }

            // The reboot is attempted only if the user answers Yes; any other answer leaves the
            // head untouched.
            var model = new MessageBoxModel
            {
                Text = $"This will restart ScanHead {selectedHead.Serial}. The ScanHead will be off-line for up to a minute" +
                       $" and all log data will be deleted.\n\nAre you sure you want to restart it?",
                Caption = "Restart",
                Icon = MessageBoxImage.Warning,
                Buttons = MessageBoxButtons.YesNo()
            };
            if (MessageBoxResult.Yes == MessageBox.Show(model))
            {
                Logger.Debug($"Confirmed Restart of head {selectedHead.Serial}");
                try
                {
                    // Reboot is called statically with just the serial, and any exception becomes
                    // an error notification instead of propagating.
                    ScanHead.Reboot(selectedHead.Serial);
                    notifier.ShowSuccess($"ScanHead {selectedHead.Serial} is restarting. Allow for up " +
                                         $"to a minute for the ScanHead to come back on-line.");
                }
                catch (Exception ex)
                {
                    notifier.ShowError($"Failed to restart ScanHead {selectedHead.Serial}. " +
                                       $"Reason was \"{ex.Message}\". You may have to power-cycle the unit.");
                }
            }
        }

        public void OpenTerminal(object head)
        {
            if (head is not ScanHeadDto selectedHead) { return; }

            // The key path comes from the environment, and the terminal opens only when the
            // variable is set and names an existing file.
            var keyFile = Environment.GetEnvironmentVariable("JS50_PUBLIC_KEY");
            if (string.IsNullOrEmpty(keyFile) || !File.Exists(keyFile))
            {
                notifier.ShowError("This feature is for internal Contoso use only. You must have the public " +
                                   "key file to access the ScanHead and set the environment variable \"JS50_PUBLIC_KEY\" to point to it.");
                return;
            }
            
            try
            {
                // The /k switch keeps the console open after ssh exits, so its output and errors
                // stay visible. ssh logs in as root with the key file, both paths are quoted to
                // allow spaces, and the session starts in the user's profile folder.
                Process.Start(
                    new ProcessStartInfo("cmd.exe")
                    {
                        CreateNoWindow = false,
                        UseShellExecute = true,
                        WorkingDirectory = Environment.GetEnvironmentVariable("USERPROFILE"),
                        Arguments = $"/k ssh -l root -i \"{keyFile}\" \"{selectedHead.IpAddress}\""
                    }
                );
            }
            catch (Exception ex)
            {
                notifier.ShowError("Something went wrong: " + ex.Message + " ");
            }
        }
        
        public override string Id => "Diagnostics";
        public override string WorkspaceName => "Diagnostics";
        public override string WorkspaceIcon => char.ConvertFromUtf32(0xF04D9);

        /// <summary>
        /// Refreshes on every activation, so the view matches the current model whenever it is
        /// shown.
        /// </summary>
        protected override void WorkspaceActivated()
        {
            OnScanSystemModified(null, null);
        }
    }

    public class DiagnosticsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // SingleInstance gives every IWorkspace consumer the same view model and the same log
            // tabs.
            builder.RegisterType<DiagnosticsEditorViewModel>().As<IWorkspace>().SingleInstance();
        }
    }
}
