/*
 * Prepares a transmitter name before and after SetNameAdapter, which is constructed with 17.
 * Because ICommandAdapter is listed again, interface calls reach this new ToCommandData.
 */
using System;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class SetTXNameAdapter : SetNameAdapter, ICommandAdapter
    {
        public SetTXNameAdapter() : base(17)
        {
        }

        public new object ToCommandData(object model)
        {
            var name = model as string;
            var commandData = new byte[12];
            var spaceToInsert = 10 - name.Length;
            // Names under 10 characters are uppercased and inserted into ten spaces at (10 -
            // length) / 2, so "MIC" gets 3 leading and 7 trailing spaces. Names of 10 or more
            // characters pass through unchanged.
            var data = spaceToInsert > 0 ? (byte[])base.ToCommandData("          ".Insert(spaceToInsert / 2, name).ToUpper()) : (byte[])base.ToCommandData(name);
            var k = 0;

            foreach (var d in data)
            {
                // Bytes 0x30 to 0x39 returned by the base are shifted up by 0x2C, which puts them
                // in the range 0x5C to 0x65.
                if (0x30 <= data[k] && data[k] <= 0x39)
                {
                    data[k] = (byte)(d + 0x2C);
                }
                k++;
            }

            return data;
        }
    }
}
