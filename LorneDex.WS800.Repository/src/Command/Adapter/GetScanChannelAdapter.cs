/*
 * Decodes one scanned channel: the channel number, two RSSI/AGC pairs, a status byte and four
 * attenuator flags. Each RSSI is then worked out again from its AGC byte and clamped to 0 through
 * 100.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.RF;

namespace LorneDex.WS800.Repository.Command.Adapter
{
    public class GetScanChannelAdapter : GenericCommandAdapter,ICommandAdapter
    {
        public object ToModel(object commandData)
        {
            var body = (commandData as Model.Command.Command).Body;
            var channel = new RFDataModel
            {
                ChannelNumber = body[0],
                RSSIA = body[1],
                RSSIB = body[2],
                AGCA = body[3]
            };
            // When AGC is 255, the raw RSSI minus 85 is used; otherwise the value is 230 minus
            // AGC. For example, AGC 200 gives 30, and AGC 255 with raw 120 gives 35.
            if (channel.AGCA == 255)
                channel.RSSIA -= 85;
            else
                channel.RSSIA = 255 - (int)channel.AGCA - 25;
           
            channel.RSSIA = channel.RSSIA < 0 ? 0 : channel.RSSIA > 100 ? 100 : channel.RSSIA;
            channel.AGCB = body[4];
            if (channel.AGCB == 255)
                channel.RSSIB -= 85;
            else
                channel.RSSIB = 255 - (int)channel.AGCB - 25;
            channel.RSSIB = channel.RSSIB < 0 ? 0 : channel.RSSIB > 100 ? 100 : channel.RSSIB;
            channel.ChannelStatus = body[5];
            var attStates = body[6];
            // Byte 6 holds the attenuator flags in bits 0 to 3: A, B, then 2A and 2B. Each shift
            // brings the next bit into place.
            channel.AttenuatorA = ((attStates) & 1) == 1;
            attStates >>= 1;
            channel.AttenuatorB = ((attStates) & 1) == 1;
            attStates >>= 1;
            channel.Attenuator2A = ((attStates) & 1) == 1;
            attStates >>= 1;
            channel.Attenuator2B = ((attStates) & 1) == 1;
            return channel;
        }
    }
}
