using System.Collections.Generic;

namespace LorneDex.WS800.Model.Command
{
    /// <summary>
    /// Two command types are equal when they are of the same class and carry the same byte, so a
    /// parsed id finds the adapter registered for the static instance.
    /// </summary>
    public class CommandComparer : IEqualityComparer<ICommandType>
    {
        public bool Equals(ICommandType x, ICommandType y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.GetType() == y.GetType() && x.GetValue() == y.GetValue();
        }

        public int GetHashCode(ICommandType obj)
        {
            return obj == null ? 0 : obj.GetType().GetHashCode() ^ obj.GetValue();
        }
    }
}
