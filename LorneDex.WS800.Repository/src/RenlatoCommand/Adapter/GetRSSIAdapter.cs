/*
 * Splits an RF reading body into per-channel models. Byte 0 is a status copied into every channel,
 * and each later byte becomes one channel's level. For example, body 0x01, 20, 35 gives channel 0
 * with level 20 and channel 1 with level 35, both with status 1.
 */
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Repository.Command.Adapter;
using System.Collections.Generic;

namespace LorneDex.WS800.Repository.RenlatoCommand.Adapter
{
    class GetRSSIAdapter : GenericRenlatoCommandAdapter, ICommandAdapter
    {

        /// <summary>
        /// No new or override keyword, so this hides the base method. Because the class re-lists
        /// ICommandAdapter, interface calls land here, while calls through a
        /// GenericRenlatoCommandAdapter reference still throw.
        /// </summary>
        public object ToModel(object commandData)
        {
            var rssiData = new  List<RFDataModel>();

            var responseBodyBytes = (commandData as LorneDex.WS800.Model.Command.Command).Body;

            // An empty body throws here; a body of only the status byte yields an empty list.
            var status = responseBodyBytes[0];

            for (var i = 1; i < responseBodyBytes.Length; i++)
            {
                rssiData.Add(new RFDataModel
                {
                    AGCA = responseBodyBytes[i],
                    AGCB = responseBodyBytes[i],
                    ChannelStatus = status,
                    ChannelNumber = i - 1
                });
            }

            return rssiData;
        }
    }
}
