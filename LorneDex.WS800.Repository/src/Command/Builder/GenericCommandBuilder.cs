/*
 * Holds the default frame layout: Build writes start marker 0xFD, device, slot, command ID, a
 * body-length byte, the body and end marker 0xFE. Parse reverses this for received bytes into a
 * Command, and Validate checks whether a buffer holds exactly one complete frame. IsSupport works
 * only after a subclass fills SupportCommands; the factory uses this class directly as its
 * fallback builder and never calls IsSupport on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LorneDex.WS800.Common.Exceptions;
using LorneDex.WS800.Common.Helper;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using log4net;

namespace LorneDex.WS800.Repository.Command.Builder;

public class GenericCommandBuilder : ICommandBuilder
{
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Null until a subclass constructor assigns it, so IsSupport on a plain GenericCommandBuilder
    /// throws.
    /// </summary>
    protected List<ICommandType> SupportCommands;

    public bool IsSupport(ICommandType type)
    {
        return SupportCommands.Contains(type);
    }

    /// <summary>
    /// Example: Device 1, Slot 2, ID value 0x10 and Body {0x05} give FD 01 02 10 01 05 FE; a null
    /// Body gives length 0 and a six-byte frame.
    /// </summary>
    public byte[] Build(Model.Command.Command command)
    {
        var result = new List<byte>();
        result.Add(0xFD);
        // COMMAND HEADER
        result.Add((byte)command.Device);
        result.Add((byte)command.Slot);
        result.Add(command.Id.GetValue());
        result.Add((byte)(command.Body?.Length ?? 0));
        // COMMAND DATA
        if (command.Body != null) result.AddRange(command.Body);
        // END OF COMMAND
        result.Add(0xFE);
        return result.ToArray();
    }

    public static Model.Command.Command Parse(byte[] commandAsByte, ReceiverMode mode = ReceiverMode.Undefined,
        bool isTX = false)
    {
        byte device, slot, id, len;
        byte[] data;
        byte isEOC;

        // Six bytes is the smallest frame, an empty body between five header bytes and the end
        // marker; shorter or null input is logged byte by byte and rejected.
        if (commandAsByte is not { Length: >= 6 })
        {
            var exceptionMessage = ConverterHelper.GetUIString("CMDFORMAT_EXCEPTION_BYTEARRAY");
            var parameters = new System.Text.StringBuilder();
            if (commandAsByte != null)
            {
                parameters.Append("[");
                foreach (var b in commandAsByte)
                    parameters.Append(b + " ");
                parameters.Append("]");
            }
            else
            {
                parameters.Append(" null");
            }

            logger.Debug(exceptionMessage + parameters);
            throw new CommandFormatException(exceptionMessage);
        }

        var soc = commandAsByte[0];
        device = commandAsByte[1];
        slot = commandAsByte[2];
        id = commandAsByte[3];
        len = commandAsByte[4];
        // Parse copies len bytes from offset 5 as the frame states and does not check that the end
        // marker follows them directly; Validate is where len is matched against the total size.
        data = new byte[len];
        Array.Copy(commandAsByte, 5, data, 0, len);
        isEOC = commandAsByte[commandAsByte.Length - 1];

        if (soc != 0xFD || isEOC != 0xFE)
            throw new CommandFormatException(ConverterHelper.GetUIString("CMDFORMAT_EXCEPTION_INVALID"));

        // Renlato mode picks the Renlato type classes and any other mode the standard ones, and
        // isTX chooses the TX variant within each.
        return new Model.Command.Command
        {
            Device = device,
            Slot = slot,
            Id = mode is not ReceiverMode.Renlato ?
                isTX ? new TXCommandType(id) : new CommandType(id) : isTX ? new RenlatoTXCommandType(id) : new RenlatoCommandType(id),
            Body = data
        };
    }

    public static bool Validate(List<byte> commandAsByte, ReceiverMode mode = ReceiverMode.Undefined,
        bool isTX = false)
    {
        try
        {
            // A frame is complete when it has at least six bytes, both markers, and a total size
            // of the length byte plus six, so a length of 2 needs 8 bytes. The count check runs
            // first, so index 4 always exists; a null list throws inside the try and yields false.
            return 
                commandAsByte.Count > 5 &&
                commandAsByte.First() == 0xFD &&
                commandAsByte.Last() == 0xFE &&
                commandAsByte[4] + 6 == commandAsByte.Count;
        }
        catch
        {
        }

        return false;
    }
}
