namespace LorneDex.WS800.GUI.Utilities
{
    /// <summary>
    /// A number shown as a label in a list (the 1-based slot numbers of the receiver update
    /// wizard); it shows as its value.
    /// </summary>
    public class F_UInt<T>
    {
        public F_UInt(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
