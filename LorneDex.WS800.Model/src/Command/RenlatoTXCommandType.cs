/*
 * Names the hub bytes 0x0A and 0x0B in a table of their own, apart from the receiver classes,
 * which name those bytes otherwise.
 */
namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// Dialog transmitter-hub command ids, numbered after TXCommandType's.
    /// </summary>
    public class RenlatoTXCommandType : CommandTypeBase<RenlatoTXCommandType>
    {
        public static readonly RenlatoTXCommandType FlashHub = new RenlatoTXCommandType(0x0A, nameof(FlashHub));
        public static readonly RenlatoTXCommandType GetID = new RenlatoTXCommandType(0x0B, nameof(GetID));

        public RenlatoTXCommandType(byte value) : base(value)
        {
        }

        private RenlatoTXCommandType(byte value, string name) : base(value, name)
        {
        }

        /// <summary>
        /// The same byte as GetValue.
        /// </summary>
        public byte Value => GetValue();
    }
}
