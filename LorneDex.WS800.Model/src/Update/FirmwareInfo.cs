using System.Collections.Generic;

namespace LorneDex.WS800.Model.Update
{
    /// <summary>
    /// A firmware image loaded for an update. Setting ByteDatos sets FileSize to the image length;
    /// bytes added to the list afterwards (padding) leave FileSize as it was.
    /// </summary>
    public class FirmwareInfo
    {
        private List<byte> _byteDatos;

        public List<byte> ByteDatos
        {
            get { return _byteDatos; }
            set
            {
                _byteDatos = value;
                FileSize = _byteDatos?.Count ?? 0;
            }
        }

        public long FileCRC { get; set; }

        public long FileSize { get; set; }
    }
}
