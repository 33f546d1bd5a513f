/*
 * Keeps one shared instance whose Start launches two background loops that queue poll commands for
 * the current receiver onto BackgroundWriteThread.Instance, without checking how full that queue
 * is. The status loop queues ReadStatus for slots 0 and 4 every 200 ms. The name loop queues
 * GetTxNames for the same slots every 500 ms, so in one second roughly 10 status and 4 name
 * commands go out. Start and Stop share one cancellation source with the loops, and
 * CurrentReceiver must be set before Start, since each pass reads its Address.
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

  public class SynchronizeThread
  {
    // For syncing with hardware receiver
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private volatile CancellationTokenSource _cts;
    public static SynchronizeThread Instance { get; } = new SynchronizeThread();

    public Receiver CurrentReceiver { get; set; }

    /// <summary>
    /// The progress reporter to use when reporting actual progress.
    /// </summary>
    public IProgress<ThreadingData> ProgressReporter { get; set; }
    
    private SynchronizeThread()
    {
      logger.Info("SynchronizeThread initiated");
    }

    /// <summary>
    /// Starts the background thread for all worker tasks
    /// </summary>
    public void Start()
    {
      if (_cts != null)
        if (!_cts.Token.IsCancellationRequested)
        {
          logger.Warn("SynchronizeThread is already started, do nothing...");
          return;
        }

      _cts = new CancellationTokenSource();
      Task.Factory.StartNew(SyncStatusWorker, _cts.Token);
      Task.Factory.StartNew(SyncTxNameWorker, _cts.Token);
    }

    /// <summary>
    /// Stops and terminates the background thread
    /// </summary>
    public void Stop()
    {
      // Each loop leaves only at its next token check, after its current delay finishes, because
      // Task.Delay is not given the token.
      _cts?.Cancel();
    }

    /// <summary>
    /// Reports CommLink.LinkOk or CommLink.LinkError for the current receiver's connection about
    /// every 10 ms. The try sits inside the loop, so an exception ends only that pass and polling
    /// continues.
    /// </summary>
    private async void SyncWorker()
    {
      logger.Info("SyncWorker starting");
      // Unlike the other loops, this one reads _cts on each pass, so if Start replaces a cancelled
      // source before the check, the loop follows the new source.
      while (!_cts.Token.IsCancellationRequested)
      {
        try
        {
          await Task.Delay(TimeSpan.FromMilliseconds(10));

          var _connAddress = CurrentReceiver.Address;
          var _connMode = CurrentReceiver.Mode;

          var _con = Connection.ConnectionManager.Instance.Get(_connAddress);

          // An unreachable connection reports LinkError and skips the LinkOk report below, so each
          // pass sends exactly one of the two.
          if (!_con.Connectable())
          {
            ProgressReporter.Report(new ThreadingData
            {
              Data = CommLink.LinkError,
              ConAddress = _connAddress
            });

            continue;
          }

          ProgressReporter.Report(new ThreadingData
          {
            Data = CommLink.LinkOk,
            ConAddress = _connAddress
          });
        }
        catch (NullReferenceException ex)
        {
          logger.Error("CurrentReceiver can not be null", ex);
        }
        catch (Exception ex)
        {
          logger.Error(ex);
        }
      }

      if (_cts.Token.IsCancellationRequested) logger.Debug("SyncWorker cancelled");
      logger.Info("SyncWorker exiting");
    }

    private async void SyncStatusWorker()
    {
      logger.Info("SyncStatusWorker starting");
      // Captured once, so this loop ends on its own source even after a later Start installs
      // another.
      var token = _cts.Token;
      try
      {
        while (!token.IsCancellationRequested)
        {
          await Task.Delay(TimeSpan.FromMilliseconds(200));

          // Slot 0 then slot 4 on every pass; a null CurrentReceiver throws here, and since the
          // try wraps the whole loop, the catch below ends it.
          BackgroundWriteThread.Instance.Queue(new ThreadingData
          {
            Command = new Command
            {
              Id = CommandType.ReadStatus, Slot = 0
            },
            ConAddress = CurrentReceiver.Address,
          });

          BackgroundWriteThread.Instance.Queue(new ThreadingData
          {
            Command = new Command
            {
              Id = CommandType.ReadStatus, Slot = 4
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
          // Polls the same two slots with GetTxNames at a slower interval than the status loop.
          await Task.Delay(TimeSpan.FromMilliseconds(500));

          BackgroundWriteThread.Instance.Queue(new ThreadingData
          {
            Command = new Command
            {
              Id = CommandType.GetTxNames, Slot = 0
            },
            ConAddress = CurrentReceiver.Address,
          });

          BackgroundWriteThread.Instance.Queue(new ThreadingData
          {
            Command = new Command
            {
              Id = CommandType.GetTxNames, Slot = 4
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
