/*
 * Downloads a scan head's server log over HTTP and parses each non-empty line into a
 * ServerLogEntry for the view's filter grid. The user can also save the raw text to a file. The
 * raw text lives in Content, and CanDownload follows it, so saving is only offered after a
 * download succeeds. OnViewAttached binds the grid to LogEntries once, and each refresh clears and
 * refills that collection. The settings object keeps the last folder chosen in the save dialog.
 */
using Caliburn.Micro;
using MvvmDialogs;
using MvvmDialogs.FrameworkDialogs.SaveFile;
using NLog;
using ScanSystemBuilder.Dto;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Windows.Controls;
using RalveNia.Interfaces;

namespace RalveNia.Workspaces.Diagnostics
{
    public sealed class ServerLogViewModel : Screen
    {
        private readonly ScanHeadDto head;
        private readonly IDialogService dialogService;
        private readonly ISettings settings;
        private ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        private string content = "";
        private bool isBusy;

        /// <summary>
        /// Taken from the attached view in OnViewAttached, and null until then.
        /// </summary>
        private FilterDataGrid.FilterDataGrid? fdg;

        /// <summary>
        /// Stays the same instance for the view model's lifetime because the grid is bound to it
        /// once, so refreshes refill it instead of replacing it.
        /// </summary>
        public ObservableCollection<ServerLogEntry> LogEntries { get; } = new();

        public uint Serial => head.Serial;
        public uint Id => head.Id;

        public string Content
        {
            get => content;
            set
            {
                if (value == content)
                {
                    return;
                }

                content = value;
                NotifyOfPropertyChange(() => Content);
                // CanDownload is derived from Content, so every change to Content also raises
                // CanDownload.
                NotifyOfPropertyChange(() => CanDownload);
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                if(value == isBusy)
                {
                    return;
                }
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool CanDownload => !string.IsNullOrEmpty(Content);

        public ServerLogViewModel(ScanHeadDto head, IDialogService dialogService, ISettings settings)
        {
            this.head = head;
            this.dialogService = dialogService;
            this.settings = settings;
            DisplayName = $"{head.Serial}";
            // Placeholder row so the grid is not empty before the first refresh; the next refresh
            // clears it.
            LogEntries.Add(new ServerLogEntry(0, "NONE", TimeSpan.Zero, "No Entries", "", ""));
        }

        public async void RefreshServerLog()
        {
            Content = string.Empty;
            var logUrl = $"http://js-50-{head?.Serial}.local:8080/files/server.log";
            using var cts = new CancellationTokenSource();
            // The request is cancelled after 5 seconds. The cancellation lands in the catch block,
            // which leaves both Content and LogEntries empty.
            cts.CancelAfter(5000);

            logger.Debug("Trying to download server log file from: " + logUrl + " ");
            try
            {
                var lineNum = 0;
                // Cleared before the request, so a failed download leaves an empty grid rather
                // than stale rows.
                LogEntries.Clear();
                using var client = new HttpClient();
                IsBusy = true;
                Content = await client.GetStringAsync(new Uri(logUrl), cts.Token);
                // Cleared again after the await, so the rows come only from this response.
                LogEntries.Clear();
                // Splitting "a\nb\n" gives "a", "b" and "", and the empty string is skipped.
                // lineNum only advances on non-empty lines, so numbers run from 0 over those
                // lines.
                foreach (var line in content.Split('\n'))
                {
                    if(!string.IsNullOrEmpty(line))
                    {
                        if (ServerLogParser.MakeEntry(lineNum++, line) is { } entry)
                        {
                            LogEntries.Add(entry);
                        }
                        else
                        {
                            logger.Trace("failed to parse server log entry line");
                        }
                    }
                }
                // The count includes non-empty lines that MakeEntry could not turn into an entry.
                logger.Debug($"Created {lineNum} log entries.");
            }
            catch(Exception ex)
            {
                logger.Debug(ex, "Failed to download server log file from " + logUrl);
                // Resetting Content keeps Download disabled after a failure.
                Content = string.Empty;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Download()
        {
            if (string.IsNullOrEmpty(Content))
            {
                return;
            }

            var settings = new SaveFileDialogSettings
            {
                Title = "Save Server Log As...",
                InitialDirectory = this.settings.ServerLogFileBrowserLastFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Filter = "Server Log Files (*.txt)|*.txt|All Files (*.*)|*.*",
                FileName =  $"serverlog-{head.Serial}.txt",
                CheckFileExists = false,
                OverwritePrompt = true
            };

            var result = dialogService.ShowSaveFileDialog(this, settings);
            if (result == true)
            {
                // The local settings holds the dialog options, while this.settings persists the
                // chosen folder. The folder is stored only after the user confirms.
                this.settings.ServerLogFileBrowserLastFolder = Path.GetDirectoryName(settings.FileName);
                // Writes the full raw text, not the filtered grid rows. The dialog has already
                // asked before overwriting an existing file.
                File.WriteAllText(settings.FileName, Content);
            }
        }

        protected override void OnViewAttached(object view, object context)
        {
            // The grid is wired only when the attached view is a ServerLogView; otherwise fdg
            // stays null.
            if (view is ServerLogView slv)
            {
                fdg = slv.FilterDataGrid;
                fdg.ItemsSource = LogEntries;
            }
        }
    }
}
