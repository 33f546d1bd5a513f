using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.RenlatoCommand.Adapter
{
    /// <summary>
    /// The inverse of GetAESKeyDayAdapter: the key as ASCII in a 16-byte block, cut at 16
    /// characters and padded with 0x10 bytes, which the reader strips.
    /// </summary>
    public class SetAESKeyDayAdapter : GenericRenlatoCommandAdapter, ICommandAdapter
    {
        private const int KeyLength = 16;
        private const byte Padding = 0x10;

        public new object ToCommandData(object model)
        {
            var key = System.Text.Encoding.ASCII.GetBytes((string)model);
            var data = new byte[KeyLength];
            for (var i = 0; i < KeyLength; i++)
                data[i] = i < key.Length ? key[i] : Padding;
            return data;
        }
    }
}
