using System.Collections.Generic;

namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// Dialog transmitter-hub command ids, numbered after TXCommandType's.
    /// </summary>
    public class RenlatoTXCommandType : ICommandType
    {
        private static readonly Dictionary<byte, string> Names = new Dictionary<byte, string>();

        public static readonly RenlatoTXCommandType FlashHub = new RenlatoTXCommandType(0x0A, nameof(FlashHub));
        public static readonly RenlatoTXCommandType GetID = new RenlatoTXCommandType(0x0B, nameof(GetID));

        private readonly byte _value;

        public RenlatoTXCommandType(byte value)
        {
            _value = value;
        }

        private RenlatoTXCommandType(byte value, string name) : this(value)
        {
            Names[value] = name;
        }

        public byte Value => GetValue();

        public byte GetValue()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && ((RenlatoTXCommandType)obj)._value == _value;
        }

        public override int GetHashCode()
        {
            return _value;
        }

        public override string ToString()
        {
            return Names.TryGetValue(_value, out var name) ? name : $"0x{_value:X2}";
        }
    }
}
