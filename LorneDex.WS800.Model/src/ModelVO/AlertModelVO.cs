namespace LorneDex.WS800.Model.ModelVO
{
    /// <summary>
    /// Where one kind of alert is reported: to each of the three e-mail addresses and on screen.
    /// </summary>
    public class AlertModelVO
    {
        public string AlertSource { get; set; }

        public bool EnableEmail1 { get; set; }

        public bool EnableEmail2 { get; set; }

        public bool EnableEmail3 { get; set; }

        public bool EnableGUI { get; set; }
    }
}
