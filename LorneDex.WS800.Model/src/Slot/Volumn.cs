namespace LorneDex.WS800.Model.Slot
{
    /// <summary>
    /// An output level with its mute flag. Mute is 1 for muted and 0 for not muted.
    /// </summary>
    public class Volumn
    {
        public Volumn()
        {
        }

        public Volumn(int level)
        {
            Level = level;
        }

        public Volumn(int level, int mute)
        {
            Level = level;
            Mute = mute;
        }

        public int Level { get; set; }

        public int Mute { get; set; }
    }
}
