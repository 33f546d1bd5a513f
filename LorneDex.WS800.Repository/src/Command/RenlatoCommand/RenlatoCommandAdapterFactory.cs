/*
 * Maps each Renlato command type to the adapter that turns its model into a command body and its
 * reply body back into a model. Lookups go through one static dictionary built with
 * CommandComparer, so key equality is whatever that comparer decides. Each adapter is a single
 * instance created with the type and reused for every command of its kind, so adapters must keep
 * no per-call state. Types without an entry get the shared GenericRenlatoCommandAdapter.
 */
using System.Collections.Generic;

using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using LorneDex.WS800.Repository.RenlatoCommand.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    public class RenlatoCommandAdapterFactory
    {
        public static RenlatoCommandAdapterFactory Instance { get; } = new RenlatoCommandAdapterFactory();

        private static readonly ICommandAdapter GenericCommandAdapter = new GenericRenlatoCommandAdapter();

        /// <summary>
        /// The collection initializer calls Add for each entry. Listing the same command type twice
        /// therefore throws while the type initializes, and every later use of the class fails.
        /// Reply decoders are listed first and request encoders after the blank line.
        /// </summary>
        private static readonly Dictionary<ICommandType, ICommandAdapter> Adapters = new Dictionary<ICommandType, ICommandAdapter>(new CommandComparer())
        {
            { RenlatoCommandType.ReadStatus, new GetStatusAdapter () },
            { RenlatoCommandType.GetNames, new GetSlotNamesAdapter () },
            { RenlatoCommandType.GetPresetNames, new GetPresetNamesAdapter () },
            { RenlatoCommandType.GetRcvrName, new GetReceiverNameAdapter () },
            { RenlatoCommandType.GetSync, new GetSyncAdapter() },
            { RenlatoCommandType.GetInit, new GetInitAdapter() },
            { RenlatoCommandType.GetTemp, new GetTempAdapter() },
            { RenlatoCommandType.LoadPreset, new LoadPresetAdapter () },
            { RenlatoCommandType.ReadGPIOConfig, new ReadGPIOConfigAdapter() },
            { RenlatoCommandType.GetTXInfo, new GetTXInfoAdapter() },
            { RenlatoCommandType.GetTXNames, new GetTXNamesAdapter() },
            { RenlatoCommandType.ScanChannel, new ScanChannelAdapter() },
            { RenlatoCommandType.GetRSSI, new GetRSSIAdapter() },
            { RenlatoCommandType.GetFlashBlock, new GetFlashBlockAdapter() },
            { RenlatoCommandType.GetTourMode, new GetTourModeDayAdapter () },
            { RenlatoCommandType.GetAESKey, new GetAESKeyDayAdapter() },
            { RenlatoCommandType.OLEDTest, new OLEDTestDayAdapter() },
            { RenlatoCommandType.GPIOTest, new GPIOTestDayAdapter() },
            { RenlatoCommandType.GetRedundancy, new GetRedundancyDayAdapter() },
            { RenlatoCommandType.BootloaderVersion, new BootloaderDayAdapter() },
            { RenlatoCommandType.GetRXCount, new GetRXCountAdapter() },
            { RenlatoCommandType.GetMondoVersion, new GetMondoAdapter() },

            { RenlatoCommandType.SetRcvrName, new SetReceiverNameAdapter () },
            { RenlatoCommandType.SetSN, new SetReceiverSNAdapter () },
            { RenlatoCommandType.SetVolume, new SetVolumeAdapter() },
            { RenlatoCommandType.SetTXName, new SetTXNameAdapter() },
            { RenlatoCommandType.SetTXParams, new SetTXParamsAdapter() },
            { RenlatoCommandType.SetGPIOConfig, new SetGPIOConfigAdapter() },
            { RenlatoCommandType.Mute, new SetMuteAdapter() },
            { RenlatoCommandType.FlashData, new FlashDataAdapter() },
            { RenlatoCommandType.FlashHub, new FlashHubAdapter() },
            { RenlatoCommandType.SetOLEDTimer, new SetOLEDTimerAdapter() },
            { RenlatoCommandType.SetTourMode, new SetTourModeAdapter() },
            { RenlatoCommandType.SetPLinkAddress, new SetPLinkAddressAdapter() },
            { RenlatoCommandType.SendCS, new SendCSAdapter() },
            { RenlatoCommandType.FLASHFPGA, new FLASHFPGAAdapter() },
            { RenlatoCommandType.SetAESKey, new SetAESKeyDayAdapter() },
            { RenlatoCommandType.SavePreset, new SavePresetDayAdapter() },
            { RenlatoCommandType.StopScan, new StopScanDayAdapter() },
            { RenlatoCommandType.SetRedundancy, new SetRedundancyDayAdapter() },
            { RenlatoCommandType.FactoryReset, new FactoryResetAdapter() },
        };

        /// <summary>
        /// Returns the mapped adapter, or the generic one when the type has no entry or maps to
        /// null. An entry always wins over the fallback, even one like GetFlashBlock whose adapter
        /// throws NotSupportedException on every call, so adding or removing an entry changes which
        /// conversion runs.
        /// </summary>
        public static ICommandAdapter GetAdapter (ICommandType type)
        {
            ICommandAdapter adapter;
            return Adapters.TryGetValue(type, out adapter) && adapter != null ? adapter : GenericCommandAdapter;
        }
    }
}
