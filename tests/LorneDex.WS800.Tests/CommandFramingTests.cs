/*
 * Checks command frames in both directions. Frames feeds a table of id, slot and body, with the
 * exact bytes Command.Build must give for device 3, to the build theory. A second test builds set
 * frames twice in a row and checks that the first frame keeps its own bytes. The last three tests
 * feed raw bytes to GenericCommandBuilder.Parse and Validate: one reads the header and body and
 * picks the id family from the receiver mode and TX flag, and the other two check that malformed
 * frames are rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorneDex.WS800.Common.Exceptions;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Builder;
using LorneDex.WS800.Repository.Command.Extension;
using Xunit;
using Command = LorneDex.WS800.Model.Command.Command;

namespace LorneDex.WS800.Tests
{
    /// <summary>
    /// Frames as CommandUtils.Build and GenericCommandBuilder.Parse/Validate make and read them:
    /// FD device slot id len body FE, with the fixed get/set frames and the TX forms.
    /// </summary>
    public class CommandFramingTests
    {
        /// <summary>
        /// Device is written at index 1 of every length-prefixed frame, so changing it changes
        /// every expected row below.
        /// </summary>
        private const byte Device = 3;

        /// <summary>
        /// Expected rows take each id's wire byte from the id itself rather than a literal, so they
        /// stay tied to the enum values.
        /// </summary>
        private static byte V(ICommandType id) => id.GetValue();

        public static IEnumerable<object[]> Frames()
        {
            // Builds one theory row; expected is params so a row can list its frame bytes inline
            // after the body.
            object[] Row(ICommandType id, int slot, byte[] body, params byte[] expected) =>
                new object[] { id, slot, body, expected };

            // WS800: gets drop any body, sets carry exactly body[0], everything else is length-prefixed.
            yield return Row(CommandType.ReadStatus, 4, new byte[] { 9 }, 0xFD, Device, 4, V(CommandType.ReadStatus), 0, 0xFE);
            // A set with body {7, 8} sends only body[0]: the length byte is 1, and 8 never reaches
            // the frame.
            yield return Row(CommandType.SetChannel, 2, new byte[] { 7, 8 }, 0xFD, Device, 2, V(CommandType.SetChannel), 1, 7, 0xFE);
            // SetAtten is neither a get nor a fixed set, so both body bytes follow a length of 2.
            yield return Row(CommandType.SetAtten, 0, new byte[] { 1, 0 }, 0xFD, Device, 0, V(CommandType.SetAtten), 2, 1, 0, 0xFE);
            // Dialog (Renlato) family.
            yield return Row(RenlatoCommandType.GetInit, 0, new byte[] { 5 }, 0xFD, Device, 0, V(RenlatoCommandType.GetInit), 0, 0xFE);
            // The Dialog sets keep the same one-byte rule, so body {90, 91} gives length 1 and
            // carries 90 alone.
            yield return Row(RenlatoCommandType.SetVolume, 1, new byte[] { 90, 91 }, 0xFD, Device, 1, V(RenlatoCommandType.SetVolume), 1, 90, 0xFE);
            // SetSN is length-prefixed, so all three serial bytes go out after a length of 3.
            yield return Row(RenlatoCommandType.SetSN, 0, new byte[] { 1, 2, 3 }, 0xFD, Device, 0, V(RenlatoCommandType.SetSN), 3, 1, 2, 3, 0xFE);
            // Transmitter and hub forms, which do not follow the len + 6 rule.
            yield return Row(TXCommandType.ReadAll, 0, new byte[0], 0xFD, V(TXCommandType.ReadAll), 0, 0xFE);
            // TxPing and EEProgInit have no length byte at all, only the start marker, the id and
            // the end marker.
            yield return Row(TXCommandType.TxPing, 0, new byte[0], 0xFD, V(TXCommandType.TxPing), 0xFE);
            yield return Row(TXCommandType.EEProgInit, 0, new byte[0], 0xFD, V(TXCommandType.EEProgInit), 0xFE);
            // EEProg splits the slot 0x1234 into 0x12 then 0x34 after the id, appends the body and
            // closes with 0x00 rather than 0xFE.
            yield return Row(TXCommandType.EEProg, 0x1234, new byte[] { 0xAA, 0xBB }, 0xFD, V(TXCommandType.EEProg), 0x12, 0x34, 0xAA, 0xBB, 0x00);
            // FlashTRX places two zero bytes on each side of the id and keeps no device or slot.
            yield return Row(TXCommandType.FlashTRX, 0, new byte[0], 0xFD, 0, 0, V(TXCommandType.FlashTRX), 0, 0, 0xFE);
            yield return Row(RenlatoTXCommandType.GetID, 0, new byte[0], 0xFD, V(RenlatoTXCommandType.GetID), 0, 0xFE);
            yield return Row(RenlatoTXCommandType.FlashHub, 0, new byte[0], 0xFD, V(RenlatoTXCommandType.FlashHub), 0, 0xFE);
        }

        /// <summary>
        /// Every row builds with Device, and a failing row points at the builder for that id's
        /// family.
        /// </summary>
        [Theory]
        [MemberData(nameof(Frames))]
        public void BuildFramesEachFamilyWithItsBuilder(ICommandType id, int slot, byte[] body, byte[] expected)
        {
            // Build picks the frame layout from the id's type and value, so this one call covers
            // all the families in Frames.
            var frame = new Command { Id = id, Slot = slot, Body = body }.Build(Device);

            Assert.Equal(expected, frame);
        }

        /// <summary>
        /// Builds the same set id twice with a different slot, body and device, then checks that
        /// the first frame still holds its own bytes.
        /// </summary>
        [Fact]
        public void SetFramesBuiltInARowKeepTheirOwnBytes()
        {
            foreach (var id in new ICommandType[] { CommandType.SetChannel, RenlatoCommandType.SetVolume })
            {
                var first = new Command { Id = id, Slot = 1, Body = new byte[] { 7 } }.Build(Device);
                // The result is dropped; only what this second build could do to the first frame
                // matters.
                new Command { Id = id, Slot = 2, Body = new byte[] { 9 } }.Build(Device + 1);

                // For body {7} on slot 1 the frame is FD, 3, 1, id, length 1, 7, FE.
                Assert.Equal(new byte[] { 0xFD, Device, 1, V(id), 1, 7, 0xFE }, first);
            }
        }

        [Theory]
        [InlineData(ReceiverMode.Undefined, false, typeof(CommandType))]
        [InlineData(ReceiverMode.Undefined, true, typeof(TXCommandType))]
        [InlineData(ReceiverMode.Renlato, false, typeof(RenlatoCommandType))]
        [InlineData(ReceiverMode.Renlato, true, typeof(RenlatoTXCommandType))]
        public void ParseReadsHeaderAndBodyAndPicksTheIdFamily(ReceiverMode mode, bool isTX, Type idType)
        {
            // Device 2, slot 5, id 0x21, length 3 and three body bytes make 9 bytes, which is
            // length + 6.
            var frame = new byte[] { 0xFD, 2, 5, 0x21, 3, 0xAA, 0xBB, 0xCC, 0xFE };

            // The mode and isTX only choose which id enum 0x21 becomes; the header is read the
            // same way in all four cases.
            var command = GenericCommandBuilder.Parse(frame, mode, isTX);

            Assert.IsType(idType, command.Id);
            Assert.Equal(0x21, command.Id.GetValue());
            Assert.Equal((2, 5), (command.Device, command.Slot));
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, command.Body);
            // Length is the whole frame, 9 here, not the body length.
            Assert.Equal(frame.Length, command.Length);
        }

        [Fact]
        public void ParseRejectsShortFramesBadMarkersAndALengthPastTheEnd()
        {
            // Null input and a 5-byte frame are both too short for any frame, and a first byte
            // other than 0xFD is a bad marker; all three throw CommandFormatException.
            Assert.Throws<CommandFormatException>(() => GenericCommandBuilder.Parse(null));
            Assert.Throws<CommandFormatException>(() => GenericCommandBuilder.Parse(new byte[] { 0xFD, 0, 0, 1, 0 }));
            Assert.Throws<CommandFormatException>(() => GenericCommandBuilder.Parse(new byte[] { 0xFC, 0, 0, 1, 0, 0xFE }));
            // A length of 5 with no body bytes after it throws ArgumentException rather than
            // CommandFormatException.
            Assert.Throws<ArgumentException>(() => GenericCommandBuilder.Parse(new byte[] { 0xFD, 0, 0, 1, 5, 0xFE }));
        }

        /// <summary>
        /// Validate holds only when the first byte is 0xFD, the last is 0xFE and the count is
        /// exactly length + 6. The first row is 8 bytes with length 2; the second is one byte over,
        /// and the last is shorter than any frame.
        /// </summary>
        [Theory]
        [InlineData(true, 0xFD, 0, 0, 1, 2, 7, 8, 0xFE)]
        [InlineData(false, 0xFD, 0, 0, 1, 2, 7, 8, 0xFE, 0xFE)] // a byte more than the length says
        [InlineData(false, 0xFC, 0, 0, 1, 2, 7, 8, 0xFE)]
        [InlineData(false, 0xFD, 0, 0, 1, 2, 7, 8, 0xFD)]
        [InlineData(false, 0xFD, 0, 0, 1, 0)]
        public void ValidateAcceptsOnlyExactlyOneFrame(bool valid, params int[] bytes)
        {
            // The rows come in as ints and are narrowed to bytes; every value fits in a byte.
            Assert.Equal(valid, GenericCommandBuilder.Validate(bytes.Select(b => (byte)b).ToList()));
        }
    }
}
