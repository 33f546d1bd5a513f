
/*
 * Base for WS800 updaters. It adds only a firmware root path that ends with a directory separator.
 */
namespace LorneDex.WS800.UpdateFirmware.WS800
{
	public abstract class UpdateWS800Firmware : UpdateFirmwareService
	{
		public string WS800_FW_ROOT = CommonApplicationData;
	}
}
