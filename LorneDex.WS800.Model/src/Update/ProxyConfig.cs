namespace LorneDex.WS800.Model.Update
{
    /// <summary>
    /// The HTTP proxy used for firmware downloads. PortString is the text typed by the user and
    /// Port the number taken from it.
    /// </summary>
    public class ProxyConfig
    {
        public bool Enabled { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }

        public string PortString { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
