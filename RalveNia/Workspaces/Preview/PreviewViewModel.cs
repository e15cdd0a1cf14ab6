/*
 * Runs a live scan preview. When the workspace is activated with a model that has scan heads, a
 * background thread connects to the scan system and starts scanning. That thread writes the latest
 * profile for each head, camera and laser into ReceivedProfiles. A DispatcherTimer on the UI
 * thread drains that dictionary at the configured refresh interval, keeps only profiles whose tree
 * items are checked, and hands them to the plot and the tree's statistics. Deactivation or a
 * change of scanning mode cancels the thread, and a newly started thread first joins the stopped
 * one before it reconnects. In frame mode the thread also counts sequence gaps and null profiles
 * for display.
 */
namespace RalveNia.Workspaces.Preview
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Threading;
  using System.Windows;
  using System.Windows.Threading;
  using Caliburn.Micro;
  using JoeScan.Pinchot;
  using NLog;
  using OxyPlot;
  using OxyPlot.Axes;
  using Tree;
  using ScanSystem = JoeScan.Pinchot.ScanSystem;

  public class PreviewViewModel : WorkspaceBase
  {
    /// <inheritdoc cref="IWorkspace.Id"/>
    public override string Id => "Preview";

    public override string WorkspaceName => "Preview";
    public override string WorkspaceIcon => "\U000F0E92";
    public override int RequestedToolbarIndex => 6;

    public PreviewPlot Plot { get; }

    public PreviewTreeViewModel TreeModel { get; }

    /// <summary>
    /// We use this to show we are busy starting up or processing.
    /// </summary>
    public bool IsBusy
    {
      // Set true by StartPreview and cleared by the worker thread on its first loop pass after
      // scanning begins, or in its finally block, so it is written from both threads.
      get => isBusy;
      set
      {
        if( value == isBusy ) return;

        isBusy = value;

        logger.Debug( $"IsBusy: {isBusy}" );
        NotifyOfPropertyChange( () => IsBusy );
      }
    }

    /// <summary>
    /// Starts true from the constructor. When false, UpdatePlot returns without draining
    /// ReceivedProfiles, so the plot freezes while the worker keeps overwriting the latest profile
    /// per key.
    /// </summary>
    public bool IsLive
    {
      get => isLive;
      set
      {
        if( value == isLive ) return;
        isLive = value;
        NotifyOfPropertyChange( () => IsLive );
      }
    }

    public bool EnableFrameScanningMode
    {
      get => enableFrameScanningMode;
      set
      {
        if( value == enableFrameScanningMode ) return;
        enableFrameScanningMode = value;

        // Reset the counters.
        frameSequenceNumber = 0;
        totalFrameProfileCount = 0;
        brokenSequenceCount = 0;
        lostProfileCount = 0;

        // The mode is only read when PreviewThread calls StartScanning, so the preview is stopped
        // and started again to apply it. StartPreview does nothing if the model has no scan heads.
        StopPreview();
        StartPreview();

        NotifyOfPropertyChange( () => EnableFrameScanningMode );
        NotifyOfPropertyChange( () => FrameSequenceText );
        NotifyOfPropertyChange( () => TotalFrameProfilesText );
        NotifyOfPropertyChange( () => BrokenSequenceText );
        NotifyOfPropertyChange( () => LostProfilesText );
      }
    }

    public string FrameSequenceText => frameSequenceNumber.ToString();
    public string TotalFrameProfilesText => totalFrameProfileCount.ToString();
    public string BrokenSequenceText => brokenSequenceCount.ToString();
    public string LostProfilesText => lostProfileCount.ToString();
    /// <summary>
    /// Holds only the newest profile per (head, camera, laser) key. The worker overwrites entries
    /// and UpdatePlot copies and clears them each tick, so profiles arriving faster than the
    /// refresh interval replace each other instead of queueing.
    /// </summary>
    public ConcurrentDictionary<Tuple<uint, Camera, Laser>, IProfile> ReceivedProfiles { get; } = new();

    public PreviewViewModel( PreviewPlot plot, PreviewTreeViewModel treeModel, IPreviewSettings settings, ILogger logger )
    {
      this.settings = settings;
      this.logger = logger;
      Plot = plot;
      TreeModel = treeModel;

      // DispatcherTimer ticks on the UI thread, so UpdatePlot can touch the plot and bound tree
      // items directly. The timer only runs between WorkspaceActivated and WorkspaceDeactivated.
      dispatcherTimer = new DispatcherTimer
      {
        Interval = new TimeSpan( 0, 0, 0, 0, settings.RefreshIntervalMs )
      };
      dispatcherTimer.Tick += ( _, _ ) => UpdatePlot();
      isLive = true;
    }

    public void ZoomIn()
    {
      Plot.ZoomIn();
    }

    public void ZoomOut()
    {
      Plot.ZoomOut();
    }

    public void ZoomFit()
    {
      Plot.ZoomFit();
    }

    public void HideGrid( bool hideGrid )
    {
      // Grid visibility is tied to axis visibility: every axis is shown or hidden together, then
      // the plot is redrawn with its data updated.
      foreach( var axis in Plot.Axes )
        axis.IsAxisVisible = !hideGrid;

      Plot.InvalidatePlot( true );
    }

    protected override void WorkspaceActivated()
    {
      Logger.Info( "Preview Workspace Activated" );
      TreeModel.UpdateTree();

      // Without a model neither the timer nor the thread is started, so nothing is drawn until the
      // workspace is activated again with a model.
      if( HasModel )
      {
        dispatcherTimer.Start();
        StartPreview();
      }
    }

    protected override void WorkspaceDeactivated()
    {
      Logger.Info( "Preview Workspace Deactivated" );
      StopPreview();
      dispatcherTimer.Stop();
    }

    private void StartPreview()
    {
      // A new thread is only made when none is alive and the model has at least one scan head, so
      // two calls in a row start a single thread.
      if( thread?.IsAlive != true )
        if( Model?.ScanHeads.Count > 0 )
        {
          IsBusy = true;
          logger.Debug( "Starting exposure preview thread" );
          // Each thread captures its own token, so a later cts replacement does not affect a
          // thread that is still shutting down.
          cts = new CancellationTokenSource();
          var token = cts.Token;
          var previous = stoppingThread;
          // the new thread waits until the stopped one has released the heads
          thread = new Thread( () => { previous?.Join(); PreviewThread( token ); } ) { IsBackground = true };
          thread.Start();
        }
    }

    private void StopPreview()
    {
      if( thread?.IsAlive == true )
      {
        // scanTokenSource is passed to the blocking TakeFrame and TryTakeNextProfile calls, while
        // cts is checked at the top of the loop. Both are cancelled because the loop may be
        // waiting in either place.
        scanTokenSource.Cancel();
        cts.Cancel();
        // The join is bounded to 100 ms so the UI thread is not held up. A thread still shutting
        // down is kept in stoppingThread, and the next StartPreview joins it before connecting.
        thread.Join( 100 );
        stoppingThread = thread;
        logger.Debug( "Stopped preview thread" );
      }

      thread = null;
    }

    private void UpdatePlot()
    {
      if( !IsLive )
        return;

      // Keeps only profiles whose head, camera and laser are checked in the tree, and the clear
      // below discards the rest. This filter also guarantees that TreeModel.ShowStats only
      // receives profiles whose head and item exist in the tree lookups.
      var profilesToShow = new List<IProfile>( ReceivedProfiles.Count );

      foreach( var profile in ReceivedProfiles.Values )
        if( TreeModel.ShowInPreview( profile.ScanHeadID, profile.Camera, profile.Laser ) )
          profilesToShow.Add( profile );

      ReceivedProfiles.Clear();

      Plot.ShowProfiles( profilesToShow );
      TreeModel.ShowStats( profilesToShow );
    }

    private void PreviewThread( CancellationToken token )
    {
      logger.Debug( "PreviewThread starting." );

      ScanSystem? pinchot = null;

      try
      {
        // Created anew for each run on the worker thread; StopPreview and the finally block cancel
        // it.
        scanTokenSource = new CancellationTokenSource();

        pinchot = manager.Model.CreatePinchot( Model.ScanHeads.Keys, ScanSystemBuilder.Dto.ScanSystemCreationFlags.All );

        pinchot.Connect( TimeSpan.FromSeconds( 1 ) );

        // Create all our plot series up front to avoid dynamically modifying them in the worker thread.
        Application.Current.Dispatcher.Invoke( () => Plot.CreateSeries( Model.ScanHeads.Values ) );

        var minScanPeriod = pinchot.GetMinScanPeriod();
        Logger.Debug( $"Min Scan Period is: {minScanPeriod}" );

        pinchot.StartScanning( minScanPeriod + 30, JoeScan.Pinchot.DataFormat.XYBrightnessFull, enableFrameScanningMode ? ScanningMode.Frame : ScanningMode.Profile );

        var ct             = scanTokenSource.Token;
        var receivedProfileCount = 0;
        totalFrameProfileCount = 0;
        frameSequenceNumber    = 0;

        while( true )
        {
          token.ThrowIfCancellationRequested();

          // The first pass after StartScanning clears the busy indicator that StartPreview set.
          if( IsBusy ) IsBusy = false;

          if( enableFrameScanningMode )
          {
            // Spin till we get a frame.
            var frame = pinchot.TakeFrame( ct );

            for( var i = 0; i < frame.Count; i++ )
            {
              var prof = frame[i];

              if( prof == null )
                continue;

              // Counts only non-null slots, so frame.Count minus this count is the number of empty
              // slots in the frame.
              receivedProfileCount++;

              ReceivedProfiles[new Tuple<uint, Camera, Laser>( prof.ScanHeadID, prof.Camera, prof.Laser )] = prof;
            }

            // A frame is in sequence when its number is exactly one more than the previous one.
            // After 5, a frame numbered 7 gives 6 ≠ 5 and counts as one break. Because the stored
            // number starts at zero, a first frame numbered 1 is not counted.
            if( frameSequenceNumber != frame.SequenceNumber - 1 )
            {
              brokenSequenceCount++;
              NotifyOfPropertyChange( () => BrokenSequenceText );
            }

            if( receivedProfileCount != frame.Count )
            {
              // Example: a frame of 4 slots with one null adds 4 − 3 = 1 to lostProfileCount.
              lostProfileCount += frame.Count - receivedProfileCount;
              NotifyOfPropertyChange( () => LostProfilesText );
            }

            frameSequenceNumber = frame.SequenceNumber;
            // Adds every slot, null or not, so this total includes the lost profiles.
            totalFrameProfileCount += frame.Count;

            NotifyOfPropertyChange( () => TotalFrameProfilesText );
            NotifyOfPropertyChange( () => FrameSequenceText );

            receivedProfileCount = 0;
          }
          else
          {
            // Spin till we can round all the profiles.
            foreach( var p in pinchot.ScanHeads )
              if( p.TryTakeNextProfile( out var profile, default, ct ) )
              {
                // A false return moves on to the next head. An existing key is overwritten, so
                // only the latest profile per head, camera and laser stays until the next tick.
                ReceivedProfiles[new Tuple<uint, Camera, Laser>( profile.ScanHeadID, profile.Camera, profile.Laser )] = profile;
              }
          }
        }
      }
      catch( OperationCanceledException ex )
      {
        // This is the normal end of a run stopped through StopPreview.
        logger.Debug( ex, "Preview thread cancelled." );
      }
      catch( Exception ex )
      {
        // Catch exceptions on this thread - can cancel the cancellation token source which kills the scan.
        logger.Debug( ex );
      }
      finally
      {
        // Cancelling here also covers runs that ended with an error rather than through
        // StopPreview.
        scanTokenSource.Cancel();
        if( pinchot != null )
        {
          // Scanning is stopped and the system disconnected only while it is still connected. The
          // system is disposed whenever it was created, and this is the shutdown a following
          // thread waits for through Join.
          if( pinchot.IsConnected )
          {
            if( pinchot.IsScanning )
              pinchot.StopScanning();

            pinchot.Disconnect();
          }

          pinchot.Dispose();
        }

        // Clearing keeps UpdatePlot from showing profiles left over from a finished run.
        ReceivedProfiles.Clear();
        IsBusy = false;

        logger.Debug( "PreviewThread ended." );
      }
    }

    private readonly IPreviewSettings settings;
    private readonly ILogger logger;
    private readonly DispatcherTimer dispatcherTimer;
    private CancellationTokenSource? cts;
    private CancellationTokenSource scanTokenSource;
    private Thread? thread;
    private Thread? stoppingThread;

    private bool isBusy, isLive, enableFrameScanningMode;

    /// <summary>
    /// Sequence number of the last frame seen, compared with the next frame to detect gaps.
    /// </summary>
    private uint frameSequenceNumber;
    private long totalFrameProfileCount;
    private int  brokenSequenceCount, lostProfileCount;

    // Debug
    private void db()
    {
      Plot.CreateSeries( Model.ScanHeads.Values );
    }
  }
}
