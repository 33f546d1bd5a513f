namespace LorneDex.WS800.Model.Update
{
    /// <summary>
    /// The bootloader versions of the master and slave processors of a two-slot receiver.
    /// </summary>
    public class BootloaderVersion
    {
        public string Master { get; set; }

        public string Slave { get; set; }
    }
}
