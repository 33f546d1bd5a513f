/*
 * Looks up the adapter for a command ID in one static table built when the class is first used.
 * Each entry pairs an ID with an adapter instance, so all callers share the same adapter objects.
 * Keys are matched through CommandComparer rather than the default equality of ICommandType.
 * Callers go through the Instance singleton and GetAdapter.
 */
using System.Collections.Generic;
using LorneDex.WS800.Model.Command;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// Maps each command ID to the adapter that converts between body bytes and model objects.
/// </summary>
public class CommandAdapterFactory
{
    /// <summary>
    /// Shared fallback, returned by GetAdapter only when a table entry holds null; every entry
    /// written below is a new instance.
    /// </summary>
    private static readonly ICommandAdapter GenericCommandAdapter = new GenericCommandAdapter();

    /// <summary>
    /// The collection initializer calls Add, so listing an ID twice throws ArgumentException while
    /// the class initializes, and every later use of the class then fails with
    /// TypeInitializationException. SetMainVolume and SetHpVolume each get their own
    /// SetVolumeAdapter instance.
    /// </summary>
    private static readonly Dictionary<ICommandType, ICommandAdapter> Adapters =
        new Dictionary<ICommandType, ICommandAdapter>(new CommandComparer())
        {
            { CommandType.ReadStatus, new GetStatusAdapter() },
            { CommandType.GetNames, new GetSlotNamesAdapter() },
            { CommandType.GetPresetNames, new GetPresetNamesAdapter() },
            { CommandType.GetTxNames, new RenlatoCommand.GetTXNamesAdapter() },
            { CommandType.GetRcvrName, new GetReceiverNameAdapter() },
            { CommandType.GetSync, new GetSyncAdapter() },
            { CommandType.GetInit, new GetInitAdapter() },
            { CommandType.GetEnet, new GetEnetAdapter() },
            { CommandType.ReadGpioConfig, new GetGPIOConfigAdapter() },
            { CommandType.GetAesKey, new GetAESKeyAdapter() },
            { CommandType.GetTourMode, new GetTourModeAdapter() },
            { CommandType.GetAtten, new GetAttenAdapter() },
            { CommandType.ScanChannel, new RenlatoCommand.ScanChannelAdapter() },
            { CommandType.LoadGpioConfig, new LoadGPIOConfigAdapter() },
            { CommandType.SendRxInfo, new GetRXInfoAdapter() },
            { CommandType.SendTxInfo, new GetTXInfoAdapter() },
            { CommandType.GetTemp, new GetTempAdapter() },
            { CommandType.FlashReceiver, new FlashReceiverAdapter() },
            { CommandType.DecoderCheckSum, new GetDecoderCheckSumAdapter() },
            { CommandType.SetChannel, new SetChannelAdapter() },
            { CommandType.SetName, new SetSlotNameAdapter() },
            { CommandType.SetRcvrName, new RenlatoCommand.SetReceiverNameAdapter() },
            { CommandType.SetMainVolume, new RenlatoCommand.SetVolumeAdapter() },
            { CommandType.SetMainMute, new SetMainMuteAdapter() },
            { CommandType.HpMute, new SetHPMuteApdater() },
            { CommandType.SetHpVolume, new RenlatoCommand.SetVolumeAdapter() },
            { CommandType.SavePreset, new RenlatoCommand.SavePresetDayAdapter() },
            { CommandType.SetOledTimer, new RenlatoCommand.SetOLEDTimerAdapter() },
            { CommandType.SetPhantom, new SetPhantomPowerAdapter() },
            { CommandType.SetTxGain, new SetTxGainAdapter() },
            { CommandType.SetTelem, new SetTelemAdapter() },
            { CommandType.SetI2Mode, new SetI2ModeAdapter() },
            { CommandType.HpMode, new SetHPModeAdapter() },
            { CommandType.SetEnet, new SetEnetAdapter() },
            { CommandType.SetGpioConfig, new SetGPIOConfigAdapter() },
            { CommandType.SetTourMode, new SetTourModeAdapter() },
            { CommandType.SetAesKey, new SetAESKeyAdapter() },
            { CommandType.SetAtten, new SetAttenAdapter() },
            { CommandType.GetScanChannel, new GetScanChannelAdapter() },
            { CommandType.SaveGPIOPreset, new SaveGPIOConfigAdapter() },
            { CommandType.SetBand, new SetBandAdapter() },
            { CommandType.FactoryReset, new FactoryResetAdapter() },
            { CommandType.TestData, new TestDataAdapter() }
        };

    /// <summary>
    /// The table is static, so this singleton and any other instance read the same adapters.
    /// </summary>
    public static CommandAdapterFactory Instance { get; } = new CommandAdapterFactory();

    /// <summary>
    /// CommandUtils calls this when the ID's runtime type is CommandType: through ToModel to decode
    /// a reply body, and through ToCommand to encode a model object into the body.
    /// </summary>
    public ICommandAdapter GetAdapter(ICommandType type)
    {
        // A missing key throws KeyNotFoundException from the indexer; the fallback only applies to
        // a stored null value.
        return Adapters[type] ?? GenericCommandAdapter;
    }
}
