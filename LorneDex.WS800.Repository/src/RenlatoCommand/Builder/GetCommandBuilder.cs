/*
 * Builds six-byte frames for the listed read-style commands from a template: 0xFD, device, slot,
 * command value, 0x00, 0xFE.
 */
using System.Collections.Generic;
using System.Linq;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.RenlatoCommand.Builder
{
    public class GetCommandBuilder : GenericCommandBuilder, ICommandBuilder
    {
        private readonly byte[] _result;
        public GetCommandBuilder()
        {
            SupportCommands = new List<ICommandType>
            {
                RenlatoCommandType.ReadStatus,
                RenlatoCommandType.GetInit,
                RenlatoCommandType.FlashHub,
                RenlatoCommandType.GetNames,
                RenlatoCommandType.GetPresetNames,
                RenlatoCommandType.GetTXNames,
                RenlatoCommandType.GetRcvrName,
                RenlatoCommandType.ReadGPIOConfig,
                RenlatoCommandType.StopScan,
                RenlatoCommandType.GetStRev
            };

            // Bytes 1 to 3 are left zero here and filled per call by Build.
            _result = new byte[6];
            _result[0] = 0xFD;   //header
            _result[4] = 0x00;
            _result[5] = 0xFE;
        }
        public byte[] Build(LorneDex.WS800.Model.Command.Command command)
        {
            // ToArray copies the template, so filling bytes 1 to 3 never alters it or frames
            // returned earlier.
            var result = _result.ToArray();
            // The byte casts keep only the low eight bits. For example, Device 2, Slot 3 and a
            // command value 0x10 give FD 02 03 10 00 FE.
            result[1] = (byte)command.Device;
            result[2] = (byte)command.Slot;
            result[3] = command.Id.GetValue();
            return result;
        }
    }
}
