/*
 * Holds a firmware image and its expected CRC; assigning the bytes also sets FileSize to their
 * length.
 */
namespace LorneDex.WS800.GUI.ViewModel.UpdateWizardRenlato
{
    public class FirmwareInfo
    {
        private byte[] _byteDatos;
        public byte[] ByteDatos
        {
            get => _byteDatos;
            set
            {
                _byteDatos = value;
                FileSize = _byteDatos.Length;
            }
        }
        public long FileCRC { get; set; }
        public long FileSize { get; set; }
    }
}
