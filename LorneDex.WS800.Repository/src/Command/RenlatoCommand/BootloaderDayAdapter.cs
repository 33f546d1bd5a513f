/*
 * Decodes a bootloader-version reply: the first two body bytes become the Master and Slave version
 * strings, and encoding a request throws NotSupportedException.
 */
using System;
using System.Globalization;

using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Update;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    internal class BootloaderDayAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public object ToModel(object commandData)
        {
            Byte[] data = (commandData as LorneDex.WS800.Model.Command.Command).Body;

            BootloaderVersion bootloaderVersion = new BootloaderVersion();

            // v1.3 issue. Bootloader not updated so it sends a 0xFF as version
            bootloaderVersion.Master = (data[0] == 0xFF) ? "0.0" : AdapterUtils.ByteToVersion(data[0]).ToString("0.0", CultureInfo.InvariantCulture);
            // Uses the same rule as Master. 0xFF maps to "0.0". Any other byte goes through
            // ByteToVersion and is printed with one decimal under InvariantCulture, so the
            // separator is always '.'.
            bootloaderVersion.Slave = (data[1] == 0xFF) ? "0.0" : AdapterUtils.ByteToVersion(data[1]).ToString("0.0", CultureInfo.InvariantCulture);

            return bootloaderVersion;
        }
    }
}
