/*
 * Drives a live preview of one scan head's laser line for tuning exposure. Selecting a head starts
 * a background thread that builds a temporary scan system for that head alone, streams profiles,
 * and keeps only the newest profile per camera/laser pair in a concurrent dictionary. A 50 ms
 * UI-thread timer runs only while the workspace is active. On each tick it copies the profile of
 * the chosen camera or laser into an OxyPlot scatter series and into the overlay. StopPreview
 * cancels the running thread and records it, and the next preview thread joins it before
 * connecting. Loading or modifying the model rebuilds the head list and the per-pair series.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using JoeScan.Pinchot;
using RalveNia.Events;
using NLog;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using ScanSystemBuilder.Events;
using ScanSystemBuilder.Extensions;

namespace RalveNia.Workspaces.Exposure
{
    public class ExposureEditorViewModel : WorkspaceBase
    {
        private readonly ILogger logger;
        private ScanHeadDto selectedScanHead;

        private ObservableCollection<ScanHeadDto> scanHeads = new ObservableCollection<ScanHeadDto>();
        /// <summary>
        /// Holds the items of the selected head only. It is refilled each time the selection
        /// changes and is the source for ActiveCameraOrLaser.
        /// </summary>
        public ObservableCollection<AlignableItem> AvailableCamerasOrLasers { get; } = new ObservableCollection<AlignableItem>();
        /// <summary>
        /// Tick period of the plot refresh timer, which also bounds how often the overlay is
        /// updated.
        /// </summary>
        private readonly int refreshIntervalMs = 50;
        /// <summary>
        /// Replaced on every StartPreview. Cancelling it ends the loop of the current preview
        /// thread.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// The running preview thread, or null after StopPreview. Whether it is alive gates
        /// StartPreview and OverlayVisible.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// The last thread that was asked to stop. It may still be disconnecting when the next
        /// preview starts.
        /// </summary>
        private Thread stoppingThread;
        public RowDetailsViewModel RowDetailsViewModel { get; }
        public ProfileDetailOverlayViewModel Overlay { get; }

        public ObservableCollection<ScanHeadDto> ScanHeads
        {
            get => scanHeads;
            set
            {
                scanHeads = value;
                NotifyOfPropertyChange(() => ScanHeads);
            }
        }

        public ScanHeadDto SelectedScanHead
        {
            get => selectedScanHead;
            set
            {
                logger.Debug($"SelectedScanHead: {value?.Id}");
                if (Equals(value, selectedScanHead))
                    return;

                // Clearing and stopping happen before the field changes, so the old head's thread
                // is cancelled and no items or profiles from the old head survive into the new
                // selection.
                AvailableCamerasOrLasers.Clear();
                if (thread != null)
                {
                    if (thread.IsAlive)
                    {
                        StopPreview();
                    }
                }
                latestProfile.Clear();

                selectedScanHead = value;

                if (selectedScanHead != null)
                {
                    RowDetailsViewModel.ScanHead = selectedScanHead;
                    AvailableCamerasOrLasers.AddRange(selectedScanHead.AlignableItems);

                    // With no remembered choice, the first item is taken. Otherwise the same
                    // camera (on camera-driven heads) or the same laser is looked up on the new
                    // head, which gives null if the new head lacks it. The ActiveCameraOrLaser
                    // setter ignores null for memory, so lastCamera and lastLaser stay unchanged
                    // and the choice carries over to the next head.
                    if (lastCamera == Camera.None)
                    {
                        ActiveCameraOrLaser = AvailableCamerasOrLasers.FirstOrDefault();
                    }
                    else
                    {
                        ActiveCameraOrLaser = selectedScanHead.IsCameraDriven
                            ? AvailableCamerasOrLasers.FirstOrDefault(x => x.Camera == lastCamera)
                            : AvailableCamerasOrLasers.FirstOrDefault(x => x.Laser == lastLaser);
                    }
                    // A null selection skips this block, so the preview stays stopped.
                    StartPreview();
                }

                NotifyOfPropertyChange(() => SelectedScanHead);
                // OverlayVisible depends on the thread's state, which has just changed, and it is
                // only re-announced here.
                NotifyOfPropertyChange(() => OverlayVisible);
            }
        }

        public PlotModel SubpixelPlot { get; private set; }

        public PlotController DisableInteractionController { get; set; }

        /// <summary>
        /// Written by the preview thread and read by the UI timer, hence the concurrent type. It
        /// holds only the newest profile per pair, and each new one replaces the last.
        /// </summary>
        private ConcurrentDictionary<CameraLaserPair, Profile> latestProfile =
            new ConcurrentDictionary<CameraLaserPair, Profile>();

        /// <summary>
        /// One series per distinct camera/laser pair across all heads, rebuilt by UpdateSeries.
        /// Because the keys are distinct pairs, UpdatePlot fills at most the one that matches the
        /// active item.
        /// </summary>
        private Dictionary<CameraLaserPair, ScatterSeries> series = new Dictionary<CameraLaserPair, ScatterSeries>();

        private bool isBusy;
        private readonly DispatcherTimer dispatcherTimer;

        /// <summary>
        /// True from StartPreview until the preview thread reaches its streaming loop, or until
        /// that thread ends.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (value == isBusy) return;
                isBusy = value;
                logger.Debug($"IsBusy: {isBusy}");
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool OverlayVisible => thread is { IsAlive: true };

        private AlignableItem activeCameraOrLaser;
        private Laser lastLaser;
        private Camera lastCamera;
        private bool useIntensity;
        private LinearColorAxis colorAxis;

        public AlignableItem ActiveCameraOrLaser
        {
            get => activeCameraOrLaser;
            set
            {
                if (Equals(value, activeCameraOrLaser)) return;
                activeCameraOrLaser = value;
                if (activeCameraOrLaser != null)
                {
                    lastCamera = activeCameraOrLaser.Camera;
                    lastLaser = activeCameraOrLaser.Laser;
                }

                NotifyOfPropertyChange(() => ActiveCameraOrLaser);
            }
        }

        public bool UseIntensity
        {
            get => useIntensity;
            set
            {
                if (value == useIntensity) return;
                useIntensity = value;
                NotifyOfPropertyChange(() => UseIntensity);
                // A series' styling is fixed when it is created, so toggling intensity rebuilds
                // all series. Their points return on the next timer tick.
                UpdateSeries();
            }
        }

        public ExposureEditorViewModel(RowDetailsViewModel rowDetailsViewModel, ProfileDetailOverlayViewModel overlay,
            ILogger logger)
        {
            RowDetailsViewModel = rowDetailsViewModel;
            // Applying a configuration restarts the preview, so a freshly built scan system picks
            // up the current model.
            RowDetailsViewModel.ApplyConfiguration += RowDetailsViewModelOnApplyConfiguration;
            Overlay = overlay;
            this.logger = logger;
            SetupPlot();

            dispatcherTimer = new DispatcherTimer()
            {
                Interval = new TimeSpan(0,0,0,0,refreshIntervalMs)
            };
            // The tick runs on the UI thread, so UpdatePlot can touch the plot and the overlay
            // directly.
            dispatcherTimer.Tick += (_, _) => { UpdatePlot(); };

            // Moves the modification handler from the old system to the new one, so only the
            // current model triggers refreshes. It then rebuilds heads and series; with no model,
            // both are emptied.
            manager.ModelLoaded += (_, args) =>
            {
                if (args.OldSystem != null)
                {
                    args.OldSystem.ScanSystemModified -= OnScanSystemModified;
                }

                if (args.NewSystem != null)
                {
                    args.NewSystem.ScanSystemModified += OnScanSystemModified;
                }

                if (HasModel)
                {
                    ScanHeads = new ObservableCollection<ScanHeadDto>(manager.Model.ScanHeads.Values);
                    UpdateSeries();
                    
                }
                else
                {
                    ScanHeads.Clear();
                    UpdateSeries();
                }
            };
        }

        private void OnScanSystemModified(object sender, ScanSystemModifiedEventArgs e)
        {
            // A new collection replaces the old one, so the setter raises one change notification
            // for the whole list.
            ScanHeads = new ObservableCollection<ScanHeadDto>(manager.Model.ScanHeads.Values);
            UpdateSeries();
        }

        private void RowDetailsViewModelOnApplyConfiguration(object sender, EventArgs e)
        {
            // StartPreview does nothing while a thread is alive. StopPreview always nulls the
            // field, so this restart always creates a new thread.
            StopPreview();
            StartPreview();
        }

        protected override void WorkspaceActivated()
        {
            Logger.Info("Exposure Workspace Activated");
            // The timer runs only while the workspace is active. The head chosen is the active
            // item's head, or else the first head.
            dispatcherTimer.Start();
            Logger.Info($"Selected Scan Head: {SelectedScanHead?.Id}");
            SelectedScanHead = ActiveItem != null ? ActiveItem.Head : ScanHeads.FirstOrDefault();
            // Setting the head already starts the preview, so this call does nothing while that
            // thread is still alive.
            if(SelectedScanHead != null)
                StartPreview();
        }

        protected override void WorkspaceDeactivated()
        {
            Logger.Info("Exposure Workspace Deactivated");
            StopPreview();
            dispatcherTimer.Stop();
        }

        protected override async void NewItemActivated()
        {
            Logger.Info("New Item Activated for Exposure");
            // The head switches half a second after activation, through the same setter that stops
            // and restarts the preview.
            await Task.Delay(500);
            SelectedScanHead = ActiveItem.Head;
        }

        public override string Id => "Exposure";
        public override string WorkspaceName => "Exposure";
        public override string WorkspaceIcon => char.ConvertFromUtf32(0xF0196);
        public override int RequestedToolbarIndex => 4;

        private void StartPreview()
        {
            if (thread == null || !thread.IsAlive)
            {
                // IsBusy stays true until the new thread reaches its streaming loop.
                IsBusy = true;
                logger.Debug("Starting exposure preview thread");
                // A fresh source is made for each start. The token is captured locally, so
                // replacing the field later cannot affect this thread.
                cts = new CancellationTokenSource();
                var token = cts.Token;
                var previous = stoppingThread;
                // the new thread waits until the stopped one has released its head
                thread = new Thread(() => { previous?.Join(); PreviewThread(token); }) { IsBackground = true };
                // Being a background thread, it does not keep the process alive if it is still
                // blocked.
                thread.Start();
            }
        }

        private void StopPreview()
        {
            if (thread != null)
            {
                if (thread.IsAlive)
                {
                    // Cancels, then waits at most 100 ms. A thread still disconnecting after that
                    // is kept in stoppingThread and joined by the next preview thread, instead of
                    // blocking the UI here.
                    cts.Cancel();
                    thread.Join(100);
                    stoppingThread = thread;
                    logger.Debug("Stopped exposure preview thread");
                }
            }

            // Cleared even when no thread ran, so the next StartPreview always creates one.
            thread = null;
        }

        private void PreviewThread(CancellationToken token)
        {
            logger.Debug("PreviewThread starting.");
            JoeScan.Pinchot.ScanSystem scanSystem = null;
            try
            {
                // A missing or offline head ends the thread through the general catch below. The
                // failure is only logged, and the finally block resets IsBusy.
                if (SelectedScanHead == null || !SelectedScanHead.IsOnline)
                {
                    throw new InvalidOperationException("Selected scan head is not online.");
                }

                // A temporary system for the selected head alone, without the calibration file. It
                // is owned by this thread and torn down in the finally block.
                scanSystem = manager.Model.CreatePinchot(SelectedScanHead.Id,
                    ScanSystemCreationFlags.ExcludeCalibrationFile);
                if (scanSystem == null)
                    throw new InvalidOperationException("Could not create temp scansystem.");

                // Adds one phase per camera for camera-driven heads, or else one per laser, each
                // with a single element. The enum casts count from 1, so a head with two cameras
                // gets phases for (Camera)1 and (Camera)2.
                if (SelectedScanHead.IsCameraDriven)
                {
                    for (int i = 1; i <= SelectedScanHead.Specification.NumberOfCameras; i++)
                    {
                        scanSystem.AddPhase();
                        scanSystem.AddPhaseElement(SelectedScanHead.Id, (Camera) i);
                    }
                }
                else
                {
                    for (int i = 1; i <= SelectedScanHead.Specification.NumberOfLasers; i++)
                    {
                        scanSystem.AddPhase();
                        scanSystem.AddPhaseElement(SelectedScanHead.Id, (Laser) i);
                    }
                }

                // Connects with a one-second timeout before streaming. A failure here lands in the
                // general catch.
                scanSystem.Connect(TimeSpan.FromSeconds(1));
                scanSystem.StartScanningSubpixel(40000, SubpixelDataFormat.AllSubpixelData);

                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    // Clears IsBusy on the first pass after streaming starts. Invoke runs the
                    // setter on the UI thread and waits for it.
                    if (IsBusy)
                    {
                        Application.Current.Dispatcher.Invoke(() => IsBusy = false);
                    }

                    // The system holds only the selected head, so the first head is that head.
                    var head = scanSystem.ScanHeads.First();
                    // With an infinite timeout, the wait is left either with a profile or through
                    // the token.
                    var popped = head.TryTakeNextProfile(out var profile, Timeout.InfiniteTimeSpan, token);
                    if (popped)
                    {
                        // Only the concrete Profile type is stored. It is keyed by its camera and
                        // laser and overwrites the previous profile for that pair.
                        if (profile is Profile p)
                        {
                            latestProfile[new CameraLaserPair(p.Camera, p.Laser)] =
                                p;
                        }
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                logger.Debug(e, "Preview thread cancelled.");
                // Returning here still runs the finally block.
                return;
            }
            catch (Exception e)
            {
                logger.Debug(e);
            }
            finally
            {
                // Stops, disconnects and disposes in that order, each only when needed, so the
                // head is free before a waiting successor thread connects.
                if (scanSystem != null)
                {
                    if (scanSystem.IsConnected)
                    {
                        if (scanSystem.IsScanning)
                        {
                            scanSystem.StopScanning();
                        }

                        scanSystem.Disconnect();
                    }

                    scanSystem.Dispose();
                }

                IsBusy = false;
                logger.Debug("PreviewThread ended.");
            }
        }

        private void SetupPlot()
        {
            SubpixelPlot = new PlotModel()
            {
                PlotType = PlotType.Cartesian,
                Background = OxyColors.Black,
                PlotAreaBorderColor = OxyColors.DarkGray,
                PlotAreaBorderThickness = new OxyThickness(1),
                PlotMargins = new OxyThickness(0)
            };

            // A controller with every binding removed; a plot using it ignores mouse and keyboard
            // input.
            DisableInteractionController = new PlotController();
            DisableInteractionController.UnbindAll();

            // vertical
            var yAxis = new LinearAxis
            {
                Minimum = 0, Maximum = 1088,
                AxislineStyle = LineStyle.None, AxislineThickness = 0, TickStyle = TickStyle.Inside,
                MajorGridlineStyle = LineStyle.None, MajorGridlineColor = OxyColors.Black,
                MinorGridlineStyle = LineStyle.None, MinorGridlineColor = OxyColors.Black,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                Position = AxisPosition.Left
            };
            // Both position axes are fixed, 0 to 1088 vertically and 0 to 1456 horizontally, with
            // zoom and pan off, so the view never rescales between frames.
            SubpixelPlot.Axes.Add(yAxis);

            // horizontal
            var xAxis = new LinearAxis
            {
                Minimum = 0, Maximum = 1456,
                AxislineStyle = LineStyle.None, AxislineThickness = 0, TickStyle = TickStyle.Inside,
                MajorGridlineStyle = LineStyle.None, MajorGridlineColor = OxyColors.Black,
                MinorGridlineStyle = LineStyle.None, MinorGridlineColor = OxyColors.Black,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                Position = AxisPosition.Bottom
            };
            SubpixelPlot.Axes.Add(xAxis);

            // Maps point values from 0 to 255 onto a blue-white-red palette. Series find it by the
            // "ColorAxis" key, and it is shown only while UseIntensity is on.
            colorAxis = new LinearColorAxis()
            {
                Key = "ColorAxis",
                Minimum = 0,
                Maximum = 255,
                Position = AxisPosition.Bottom,
                Palette = OxyPalettes.BlueWhiteRed31,
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxisDistance = -20
            };
            colorAxis.IsAxisVisible = UseIntensity;
            SubpixelPlot.Axes.Add(colorAxis);
        }

        private void UpdatePlot()
        {
            // Every series is emptied. Then only the one whose pair matches the active item and
            // has a profile is refilled, so with no active item the plot stays empty.
            foreach (var camLaser in series.Keys)
            {
                series[camLaser].Points.Clear();

                if (latestProfile.ContainsKey(camLaser) && camLaser.Camera == ActiveCameraOrLaser?.Camera && camLaser.Laser == ActiveCameraOrLaser?.Laser)
                {
                    // Invalid points are dropped. Camera Y becomes the plot x, and camera X
                    // divided by 32 becomes the plot y: camera (X 3200, Y 500) plots at (500,
                    // 100). A NaN size keeps the series marker size, and brightness is the
                    // color-axis value.
                    series[camLaser].Points.AddRange(latestProfile[camLaser].CameraCoordinates.Where(p => p.X != Point2D.InvalidCoordinate.X).Select(q => new ScatterPoint(q.Y, q.X / 32.0, double.NaN, q.Brightness)));
                    if (latestProfile[camLaser].Camera == ActiveCameraOrLaser.Camera &&
                        latestProfile[camLaser].Laser == ActiveCameraOrLaser.Laser)
                    {
                        // The overlay shows the same profile, checked against the selected head's
                        // exposure settings.
                        Overlay.UpdateWithProfile(latestProfile[camLaser], SelectedScanHead.Exposure);
                    }
                }
            }

            // Passing true makes OxyPlot re-read the series data before it redraws.
            SubpixelPlot.InvalidatePlot(true);
        }

        private void UpdateSeries()
        {
            // The plot and the lookup are cleared together so they stay in step. With no heads,
            // nothing is rebuilt and the color axis visibility is left as it was.
            SubpixelPlot.Series.Clear();
            series.Clear();

            if (ScanHeads.Count == 0)
            {
                return;
            }

            colorAxis.IsAxisVisible = UseIntensity;
            // DistinctBy keys on CameraLaserPair, so items with equal pairs on different heads
            // share one series.
            foreach (var camLaser in ScanHeads.SelectMany(h => h.AlignableItems).DistinctBy(q => new CameraLaserPair(q.Camera, q.Laser)))
            {
                ScatterSeries s = null;
                // Intensity series take their colors from the color axis through its key;
                // otherwise every point is plain red.
                if (UseIntensity)
                {
                    s = new ScatterSeries()
                    {
                        MarkerSize = 1,
                        MarkerType = MarkerType.Square,
                        ColorAxisKey = "ColorAxis"
                    };
                }
                else
                {
                    s = new ScatterSeries()
                    {
                        MarkerSize = 1,
                        MarkerType = MarkerType.Square,
                        MarkerFill = OxyColors.Red,
                        MarkerStroke = OxyColors.Red
                    };
                }

                series.Add(new CameraLaserPair(camLaser.Camera, camLaser.Laser), s);
                SubpixelPlot.Series.Add(s);
            }
        }
    }
}
