/*
 * Shows a live diagnostic camera image from one scan head, with an exclusion mask applied if
 * requested. Setting CurrentSystem connects the system, and setting CurrentItem loads that head's
 * exposure limits and starts a background preview thread. The thread sends the mask once, then
 * loops: it fetches images with the current exposure settings and posts each to the UI thread,
 * where SetImage renders it with laser peaks marked. Settings shared with the thread are guarded
 * by locker, and a change to the mask or to ApplyMask restarts the thread so the new mask is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autofac;
using Caliburn.Micro;
using NLog;
using JoeScan.Pinchot;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using ScanSystemBuilder.Extensions;
using Screen = Caliburn.Micro.Screen;
using Size = System.Windows.Size;

namespace RalveNia.Workspaces.ExclusionMasks
{
    public class LiveVideoViewModel : Screen
    {
        /// <summary>
        /// cts and thread belong to a single preview run; Start replaces both, and Stop cancels and
        /// joins that run.
        /// </summary>
        CancellationTokenSource cts;
        Thread thread;

        public BitmapSource sensorImage;

        bool laserViewActive;
        uint laserOnTimeUs;
        uint minLaserOnTimeUs;
        uint maxLaserOnTimeUs;
        uint maxCameraExposureTimeUs;
        uint minCameraExposureTimeUs;
        uint imageExposureTimeUs;
        bool isBusy;
        JoeScan.Pinchot.ScanSystem currentSystem;
        AlignableItem currentItem;
        bool applyMask;
        ExclusionMaskDto exclusionMask;

        ILogger logger { get; }

        public BitmapSource SensorImage
        {
            get { return sensorImage; }
            set
            {
                if (value == sensorImage) { return; }
                sensorImage = value;
                NotifyOfPropertyChange(() => SensorImage);
            }
        }

        /// <summary>
        /// When true, the camera exposure follows LaserOnTimeUs instead of ImageExposureTimeUs. The
        /// preview loop picks this up on its next frame without a restart.
        /// </summary>
        public bool LaserViewActive
        {
            get { return laserViewActive; }
            set
            {
                if (value == laserViewActive) { return; }
                lock (locker)
                {
                    laserViewActive = value;
                }
                logger.Debug($"LaserViewActive set to {value}");
                NotifyOfPropertyChange(() => LaserViewActive);
            }
        }

        public uint LaserOnTimeUs
        {
            get { return laserOnTimeUs; }
            set
            {
                if (value == laserOnTimeUs) { return; }
                lock (locker)
                {
                    // The value passes through Clamp with the current min and max, which is why
                    // those limits have to be set before the value.
                    laserOnTimeUs = value.Clamp(minLaserOnTimeUs, maxLaserOnTimeUs);
                }
                NotifyOfPropertyChange(() => LaserOnTimeUs);
            }
        }
        public uint MinLaserOnTimeUs
        {
            get { return minLaserOnTimeUs; }
            set
            {
                if (value == minLaserOnTimeUs) { return; }
                minLaserOnTimeUs = value;
                logger.Debug($"MinLaserOnTimeUs set to {value}");
                NotifyOfPropertyChange(() => MinLaserOnTimeUs);
            }
        }
        public uint MaxLaserOnTimeUs
        {
            get { return maxLaserOnTimeUs; }
            set
            {
                if (value == maxLaserOnTimeUs) { return; }
                maxLaserOnTimeUs = value;
                logger.Debug($"MaxLaserOnTimeUs set to {value}");
                NotifyOfPropertyChange(() => MaxLaserOnTimeUs);
            }
        }
        public uint MaxCameraExposureTimeUs
        {
            get { return maxCameraExposureTimeUs; }
            set
            {
                if (value == maxCameraExposureTimeUs) { return; }
                maxCameraExposureTimeUs = value;
                logger.Debug($"MaxCameraExposureTimeUs set to {value}");
                NotifyOfPropertyChange(() => MaxCameraExposureTimeUs);
            }
        }
        public uint MinCameraExposureTimeUs
        {
            get { return minCameraExposureTimeUs; }
            set
            {
                if (value == minCameraExposureTimeUs) { return; }
                minCameraExposureTimeUs = value;
                logger.Debug($"MinCameraExposureTimeUs set to {value}");
                NotifyOfPropertyChange(() => MinCameraExposureTimeUs);
            }
        }

        public uint ImageExposureTimeUs
        {
            get { return imageExposureTimeUs; }
            set
            {
                if (value == imageExposureTimeUs) { return; }
                lock (locker)
                {
                    imageExposureTimeUs = value.Clamp(minCameraExposureTimeUs, maxCameraExposureTimeUs);
                }
                logger.Debug($"ImageExposureTimeUs set to {imageExposureTimeUs}");
                NotifyOfPropertyChange(() => ImageExposureTimeUs);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (value == isBusy) { return; }
                isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// Setting null stops any running preview before the system is cleared. A system with at
        /// least one head is connected with a one-second timeout.
        /// </summary>
        public JoeScan.Pinchot.ScanSystem CurrentSystem
        {
            get { return currentSystem; }
            set
            {
                if (value == currentSystem) { return; }
                logger.Debug("ScanSystem set for live video.");
                if (value == null)
                {
                    Stop();
                }
                currentSystem = value;
                if (currentSystem != null && currentSystem.ScanHeads.Any())
                {
                    CurrentSystem.Connect(TimeSpan.FromSeconds(1));
                }
            }
        }

        public AlignableItem CurrentItem
        {
            get { return currentItem; }
            set
            {
                if (value == currentItem) { return; }
                // The preview is stopped first because its loop reads CurrentItem for the camera
                // and laser. The new head's limits are then loaded before Start.
                Stop();
                currentItem = value;
                if (currentItem != null)
                {
                    MinLaserOnTimeUs = currentItem.Head.Specification.MinLaserOnTimeUs;
                    MaxLaserOnTimeUs = currentItem.Head.Specification.MaxLaserOnTimeUs;
                    MinCameraExposureTimeUs = currentItem.Head.Specification.MinCameraExposureUs;
                    MaxCameraExposureTimeUs = currentItem.Head.Specification.MaxCameraExposureUs;
                    Start();
                }
            }
        }
        public bool ApplyMask
        {
            get { return applyMask; }
            set
            {
                if (value == applyMask) { return; }
                applyMask = value;
                // The mask is sent only when the preview thread starts, so toggling this needs a
                // restart to take effect.
                RestartPreview();
                NotifyOfPropertyChange(() => ApplyMask);
            }
        }
        public ExclusionMaskDto ExclusionMask
        {
            get { return exclusionMask; }
            set
            {
                lock (locker)
                {
                    exclusionMask = value;
                }
                logger.Debug($"ExclusionMask set to {value?.MaskRects?.Count} rects");
                RestartPreview();
                NotifyOfPropertyChange(() => ExclusionMask);
            }
        }

        /// <summary>
        /// Guards the fields shared with the preview thread: the laser view flag, the exposure
        /// times and the exclusion mask.
        /// </summary>
        object locker = new object();

        public LiveVideoViewModel(ILogger logger)
        {
            this.logger = logger;
            logger.Debug("Created LiveVideoViewModel");
            // Blank placeholder bitmap, so the view has an image before the first frame arrives.
            SensorImage = new WriteableBitmap(1456, 1088, 90, 90, PixelFormats.Bgr24, null);
            // Limits are set before the values they bound, because the value setters clamp against
            // them and every field starts at 0. For example, LaserOnTimeUs 100 is checked against
            // 15 and 2000.
            MinLaserOnTimeUs = 15;
            MaxLaserOnTimeUs = 2000;
            LaserOnTimeUs = 100;
            MinCameraExposureTimeUs = 100;
            MaxCameraExposureTimeUs = 1000000;
            ImageExposureTimeUs = 1000;
            // Assigned to the field directly, so the setter's RestartPreview and notification
            // don't run during construction.
            applyMask = true;
        }

        public void Start()
        {
            // Needs a system, and starts only when no earlier preview thread is still alive, so
            // repeated calls don't create a second loop.
            if (CurrentSystem != null && (thread == null || !thread.IsAlive))
            {
                IsBusy = true;
                logger.Debug("Starting live video thread");
                cts = new CancellationTokenSource();
                thread = new Thread(() => PreviewThread(cts.Token)) { IsBackground = true };
                thread.Start();
            }
        }

        public void Stop()
        {
            if (thread != null && thread.IsAlive)
            {
                // Cancellation is checked once per frame, so Join waits for any image request
                // already in progress to return.
                cts.Cancel();
                thread.Join();
                logger.Debug("Stopped live video thread");
            }
            thread = null;
        }

        public void RestartPreview()
        {
            Stop();
            Start();
        }

        void PreviewThread(CancellationToken token)
        {
            logger.Debug("Live video thread started");
            try
            {
                // Property changes are posted to the UI dispatcher because this method runs on the
                // background thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsBusy = true;
                }));

                var head = CurrentSystem.ScanHeads.FirstOrDefault(h => h.ID == CurrentItem.Head.Id);
                // A missing head ends the thread through the general catch, which logs it, and
                // finally then clears IsBusy.
                if (head == null) { throw new ArgumentException("Could not find head in scansystem"); }

                if (ApplyMask)
                {
                    logger.Debug("Applying Mask");
                    lock (locker)
                    {
                        var mask = head.CreateExclusionMask();
                        if (exclusionMask is { MaskRects.Count: > 0 }) { exclusionMask.RasterizeTo(mask); }

                        // The mask goes to the camera or to the laser, depending on how the item
                        // is driven. An absent or empty mask sends the newly created mask without
                        // rasterizing anything into it.
                        if (currentItem.IsCameraDriven)
                        { head.SetExclusionMask(currentItem.Camera, mask); }
                        else
                        { head.SetExclusionMask(currentItem.Laser, mask); }
                    }
                }

                while (true)
                {
                    uint exposureUs;
                    uint laserOnUs;
                    // ReSharper disable once InconsistentlySynchronizedField
                    lock (locker)
                    {
                        // Both values are copied under the lock, so each frame uses a consistent
                        // pair. In laser view the exposure equals the laser on time, for example
                        // 100 µs for both.
                        exposureUs = laserViewActive ? laserOnTimeUs : imageExposureTimeUs;
                        laserOnUs = laserOnTimeUs;
                    }
                    token.ThrowIfCancellationRequested();
                    var img = head.GetDiagnosticCameraImage(CurrentItem.Camera, 
                        exposureUs, CurrentItem.Laser, laserOnUs);
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // IsBusy stays true until the first frame is shown.
                        IsBusy = false;
                        SetImage(img);
                    }));
                }
            }
            catch(OperationCanceledException ex)
            {
                // Cancellation is the normal way the loop ends, so it is logged only at debug
                // level.
                logger.Debug(ex, "Live video thread cancelled.");
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Live video thread exception");
            }
            finally
            {
                // Posted on every exit path, so the busy indicator is cleared however the thread
                // ends.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsBusy = false;
                }));
            }
        }
        /// <summary>
        /// Builds a Bgr24 buffer from the grey camera image, 3 bytes per pixel with stride w*3,
        /// then draws the laser peaks over it.
        /// </summary>
        public void SetImage(CameraImage image)
        {
            int h = (int)image.Height;
            int w = (int)image.Width;
            var data = new byte[h * w * 3];
            var src = image.Data;
            for (var p = 0; p < h * w; p++)
            {
                var i = p * 3;
                // The lowest bit of each pixel picks its colour. Odd values stay grey, and even
                // ones lose 90 in blue and green but only 60 in red, which gives a reddish tint.
                // For example, 200 becomes B 110, G 110, R 140, while 201 stays 201 in all three.
                // Results below 0 go through Clamp(0, 255) before the byte cast.
                var sp = src[p] & 1;
                var b = src[p];
                data[i] = (byte)(sp != 1 ? (b - 90).Clamp(0, 255) : b);
                data[i + 1] = (byte)(sp != 1 ? (b - 90).Clamp(0, 255) : b);
                data[i + 2] = (byte)(sp != 1 ? (b - 60).Clamp(0, 255) : b);
            }

            for (int x = 0; x < image.PeaksLength; x++)
            {
                var peakData = image.GetPeak(x).GetValueOrDefault();
                var sub = peakData.Subpixel;
                // Subpixel counts 32 steps per row, so 3200 maps to row 100. Row 0, rows outside
                // the image, and brightness of 0 or of 32768 and above are skipped. A missing peak
                // reads as the default value with subpixel 0, so it is skipped as row 0.
                var row = (int)Math.Round(sub / 32.0);
                if (row <= 0 || row >= h) { continue; }
                var b = peakData.Brightness;
                if (b <= 0 || b >= 32768) { continue; }
                // The pixel at column x of that row is painted pure red (B 0, G 0, R 255).
                var i = row * w * 3 + x * 3;
                data[i] = 0;
                data[i + 1] = 0;
                data[i + 2] = 255;
            }
            // The new bitmap replaces the old one through the SensorImage setter, which notifies
            // the view.
            SensorImage = BitmapSource.Create(
                w, h, 
                90, 90, 
                PixelFormats.Bgr24, null, data, w*3);
        }
    }
}
