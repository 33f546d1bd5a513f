/*
 * Builds seven-byte frames for the listed set-style commands from a template: 0xFD, device, slot,
 * command value, 0x01, one data byte, 0xFE.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;

namespace LorneDex.WS800.Repository.RenlatoCommand.Builder
{
    public class SetCommandBuilder : GenericCommandBuilder, ICommandBuilder
    {
        private readonly byte[] _result;
        public SetCommandBuilder()
        {
            SupportCommands = new List<ICommandType>
            {
                RenlatoCommandType.SetVolume,
                RenlatoCommandType.Mute,
                RenlatoCommandType.FLASHFPGA,
                RenlatoCommandType.ScanChannel,
                RenlatoCommandType.LoadPreset,
                RenlatoCommandType.FactoryReset

            };

            // Bytes 1, 2, 3 and 5 stay zero in the template and are filled per call.
            _result = new byte[7];
            _result[0] = 0xFD;   //header
            _result[4] = 0x01;
            _result[6] = 0xFE;

        }

        public byte[] Build(LorneDex.WS800.Model.Command.Command command)
        {
            var result = (byte[])_result.Clone();
            result[1] = (byte)command.Device;
            result[2] = (byte)command.Slot;
            result[3] = command.Id.GetValue();
            // Only the first body byte is sent, and Body must hold at least one. For example,
            // Device 1, Slot 4, command value 0x20 and body 0x0A give FD 01 04 20 01 0A FE.
            result[5] = command.Body[0];
            // Each call fills its own copy of the template frame, so frames returned earlier stay.
            return result;
        }
    }
}
