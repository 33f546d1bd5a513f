/*
 * Keeps one shared instance whose Start runs two background loops that queue poll commands for the
 * current receiver onto BackgroundWriteThread.Instance. One loop queues ReadStatus for slot 0
 * about every 100 ms. The other queues GetNames for slots 0 and 1 about every 2 s. Both loops hold
 * back while that queue holds more than 10 items. Start and Stop share one cancellation source
 * with both loops, and CurrentReceiver must be set before Start, since each pass reads its
 * Address.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Connection;

namespace LorneDex.WS800.Repository.Threading
{
  using Command = LorneDex.WS800.Model.Command.Command;

  public class RenlatoSynchronizeThread
  {
    // For syncing with hardware receiver
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Null until the first Start; once cancelled, it lets Start make a fresh source. Volatile so
    /// the worker threads see the latest source that Start wrote.
    /// </summary>
    private volatile CancellationTokenSource _cts;
    public static RenlatoSynchronizeThread Instance { get; } = new RenlatoSynchronizeThread();

    public Receiver CurrentReceiver { get; set; }

    /// <summary>
    /// The progress reporter to use when reporting actual progress.
    /// </summary>
    public IProgress<ThreadingData> ProgressReporter { get; set; }

    public int CurrentReceiverDeviceID { get; set; }

    private RenlatoSynchronizeThread()
    {
      logger.Info("RenlatoSynchronizeThread initiated");
    }

    /// <summary>
    /// Starts the background thread for all worker tasks
    /// </summary>
    public void Start()
    {
      // This is a no-op only while an uncancelled source exists; after Stop, a new source is made
      // and two new loops start.
      if (_cts != null)
        if (!_cts.Token.IsCancellationRequested)
        {
          logger.Warn("RenlatoSynchronizeThread is already started, do nothing...");
          return;
        }

      _cts = new CancellationTokenSource();
      // The token only keeps a task from starting if it is already cancelled. The loops check the
      // token of the source they started with on each pass.
      Task.Factory.StartNew(SyncStatusWorker, _cts.Token);
      Task.Factory.StartNew(SyncTxNameWorker, _cts.Token);
    }

    /// <summary>
    /// Stops and terminates the background thread
    /// </summary>
    public void Stop()
    {
      _cts?.Cancel();
    }

    private async void SyncStatusWorker()
    {
      logger.Info("SyncStatusWorker starting");
      // Read once when the loop first runs, so a later Start that installs a new source does not
      // keep this loop alive.
      var token = _cts.Token;
      try
      {
        while (!token.IsCancellationRequested)
        {
          // With, say, 11 queued items, this pass waits 100 ms and queues nothing; the count is
          // checked again on the next pass.
          if (BackgroundWriteThread.Instance.QueueCount > 10)
          {
            logger.Debug("skipping due to queue count");
            await Task.Delay(TimeSpan.FromMilliseconds(100));
            continue;
          }

          await Task.Delay(TimeSpan.FromMilliseconds(100));

          // A null CurrentReceiver throws here, and because the try wraps the whole loop, the
          // catch below ends it for good.
          BackgroundWriteThread.Instance.Queue(new ThreadingData
          {
            Command = new Command
            {
              Id = CommandType.ReadStatus,
              Slot = 0
            },
            ConAddress = CurrentReceiver.Address,
          });
        }
      }
      catch (Exception e)
      {
        logger.Error("UNEXPECTED EXCEPTION!!", e);
      }

      if (token.IsCancellationRequested) logger.Debug("SyncStatusWorker cancelled");
      logger.Info("SyncStatusWorker exiting");
    }

    private async void SyncTxNameWorker()
    {
      logger.Info("SyncTxNameWorker starting");
      var token = _cts.Token;
      try
      {
        while (!token.IsCancellationRequested)
        {
          if(BackgroundWriteThread.Instance.QueueCount > 10)
          {
            logger.Debug("skipping due to queue count");
            await Task.Delay(TimeSpan.FromMilliseconds(2000));
            continue;
          }

          await Task.Delay(TimeSpan.FromMilliseconds(2000));

          // Each pass adds two commands, so a queue at exactly 10 passes the check and reaches 12.
          BackgroundWriteThread.Instance.Queue(new ThreadingData
          {
            Command = new Command
            {
              Id = RenlatoCommandType.GetNames,
              Slot = 0
            },
            ConAddress = CurrentReceiver.Address,
          });

          BackgroundWriteThread.Instance.Queue(new ThreadingData
          {
            Command = new Command
            {
              Id = RenlatoCommandType.GetNames,
              Slot = 1
            },
            ConAddress = CurrentReceiver.Address,
          });
        }
      }
      catch (Exception e)
      {
        logger.Error("UNEXPECTED EXCEPTION!!", e);
      }

      if (token.IsCancellationRequested) logger.Debug("SyncTxNameWorker cancelled");
      logger.Info("SyncTxNameWorker exiting");
    }
  }
}
