namespace LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10.UpdateFirmware
{
    /// <summary>
    /// The type D10UpgradeHubVM takes: 0 sends the DRXM10 image to the master radio, 1 programs the
    /// ST USB controller (STUSB) through DFU.
    /// </summary>
    public enum D10FirmwareType
    {
        D10RXMSTER_FIRMWARE_TYPE = 0,
        D10CONTROLLER_FIRMWARE_TYPE = 1
    }
}
