/*
 * Holds a predicate over commands together with a ThreadingData progress reporter; nothing here
 * sets or checks them.
 */
using System;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Threading;

namespace LorneDex.WS800.Repository.Threading
{
  using Command = LorneDex.WS800.Model.Command.Command;

  public class ThreadingFilter
  {
    public Predicate<Command> Condition { get; set; }

    public IProgress<ThreadingData> Reporter { get; set; }
  }
}
