namespace LorneDex.WS800.Repository.Command.Adapter;

// WS800 commands whose body is one byte. The receiver reports the value back in ReadStatus or
// GetInit: the channel at status byte 3, the TX gain at status byte 13, the mute flags in the
// status mute bitmap, I2S mode at GetInit byte 12 + slot, phantom power and headphone mode at
// GetInit byte 24 bits 0 and 1, and the band (PLL mode) at GetInit byte 26.

/// <summary>Channel number for the command's slot.</summary>
internal class SetChannelAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>Main output mute for the command's slot: 1 muted, 0 not muted.</summary>
internal class SetMainMuteAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>Headphone mute for the command's slot: 1 muted, 0 not muted.</summary>
internal class SetHPMuteApdater : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>Transmitter preamp gain (0 to 63) for the command's slot.</summary>
internal class SetTxGainAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>I2S mode code for the command's slot (RedundancyVM sends 1 to 4).</summary>
internal class SetI2ModeAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>PhantomPowerModeEnum value.</summary>
internal class SetPhantomPowerAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>HeadphoneModeEnum value.</summary>
internal class SetHPModeAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>PLL mode (band shift index * 3 + mode).</summary>
internal class SetBandAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>Number of the GPIO preset to save.</summary>
internal class SaveGPIOConfigAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>Number of the GPIO preset to load; the reply is read back as body byte 0.</summary>
internal class LoadGPIOConfigAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>Card (slot) to flash.</summary>
internal class FlashReceiverAdapter : SetOneByteAdapter, ICommandAdapter
{
}

/// <summary>One test byte.</summary>
internal class TestDataAdapter : SetOneByteAdapter, ICommandAdapter
{
}
