using System.Collections.Generic;

namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// What the command id classes share: the byte, equality by class and byte (a parsed id equals
    /// the declared one), and the name a declared id is logged under; other bytes show as hex.
    /// </summary>
    public abstract class CommandTypeBase<T> : ICommandType where T : CommandTypeBase<T>
    {
        private static readonly Dictionary<byte, string> Names = new Dictionary<byte, string>();

        private readonly byte _value;

        protected CommandTypeBase(byte value)
        {
            _value = value;
        }

        protected CommandTypeBase(byte value, string name) : this(value)
        {
            Names[value] = name;
        }

        public byte GetValue()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && ((CommandTypeBase<T>)obj)._value == _value;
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
