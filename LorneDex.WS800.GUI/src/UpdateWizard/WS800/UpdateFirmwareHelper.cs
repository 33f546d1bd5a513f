/*
 * Checks whether a device on a COM port answers: PingDevice sends a synchronous ReadStatus command
 * to device 0 with a 500-millisecond timeout and returns whether it succeeded.
 */
using System;
using System.Threading;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.SystemStatus;
using LorneDex.WS800.Repository.Threading;

namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.WS800
{
    internal class UpdateFirmwareHelper
    {
        public static bool PingDevice(string port, CancellationTokenSource cts)
        {
            //// Check Device status
            var pingResult = CommandExecutor.ExecuteSync(new Command
            {
                Id = CommandType.ReadStatus,
                Device = 0
            }, port, ConnectionType.Com, TimeSpan.FromMilliseconds(500), cts);

            return pingResult.IsSucceed;
        }
    }
}
