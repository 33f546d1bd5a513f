using System;
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.CommandVersioning
{
    /// <summary>
    /// Which optional Dialog20/Dialog10 reads the receiver's firmware answers. Such a read is sent
    /// only when both RX cards run at least the firmware that brought it; any other command is
    /// answered by every firmware.
    /// </summary>
    public static class VersioningHelper
    {
        /// <summary>
        /// Master (card 0) and slave (card 1) firmware that first answer the command. The bootloader
        /// read came with 1.7.1 on the master and 1.4.3 on the slave (the About window and the
        /// second receiver's read are gated on the same pair); the Mondo and receiver-count reads
        /// belong to the same firmware.
        /// </summary>
        private static readonly Dictionary<RenlatoCommandType, (Version Master, Version Slave)> FirstFirmware =
            new Dictionary<RenlatoCommandType, (Version Master, Version Slave)>
            {
                { RenlatoCommandType.BootloaderVersion, (new Version(1, 7, 1), new Version(1, 4, 3)) },
                { RenlatoCommandType.GetMondoVersion, (new Version(1, 7, 1), new Version(1, 4, 3)) },
                { RenlatoCommandType.GetRXCount, (new Version(1, 7, 1), new Version(1, 4, 3)) }
            };

        /// <summary>
        /// True when firmware masterVersion and slaveVersion (as the cards report them, e.g. "1.7.9")
        /// both answer the command. Versions compare numerically, so "1.10.0" is newer than "1.7.1";
        /// a missing or unreadable version of a gated command gives false.
        /// </summary>
        public static bool IsSupport(RenlatoCommandType command, string masterVersion, string slaveVersion)
        {
            if (!FirstFirmware.TryGetValue(command, out var first))
                return true;

            return Version.TryParse(masterVersion, out var master) && master >= first.Master
                && Version.TryParse(slaveVersion, out var slave) && slave >= first.Slave;
        }
    }
}
