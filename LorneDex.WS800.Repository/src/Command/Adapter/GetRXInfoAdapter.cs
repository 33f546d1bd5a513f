using System.Collections.Generic;
using System.Globalization;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.ModelVO;

namespace LorneDex.WS800.Repository.Command.Adapter;

/// <summary>
/// The SendRxInfo reply: one 13-byte record per receiver card, starting at the command's slot
/// (0 or 4). Per card: [0] RF firmware, [1] EEPROM, [2] PCC and [3] bootloader version (tenths,
/// see AdapterUtils.ByteToVersion); [4..6] serial MSB, MID, LS; [7..9] total hours MSB, MID, LS;
/// [10] date code (year since 2011 in the high nibble, month in the low one); [11] day;
/// [12] model code.
/// </summary>
public class GetRXInfoAdapter : GenericCommandAdapter, ICommandAdapter
{
    private const int BytesPerCard = 13;

    public object ToModel(object commandData)
    {
        var body = (commandData as Model.Command.Command).Body;
        var cards = new List<ReceiverCardVO>();
        for (var index = 0; index + BytesPerCard <= body.Length; index += BytesPerCard)
        {
            cards.Add(new ReceiverCardVO
            {
                FrFirmwareVersion = ToText(body[index]),
                EeVersion = ToText(body[index + 1]),
                PCCVersion = ToText(body[index + 2]),
                PCCVersionX = AdapterUtils.ByteToVersion(body[index + 2]),
                Bootloader = ToText(body[index + 3]),
                SerialNumberX = new SerialModel { MSB = body[index + 4], MID = body[index + 5], LS = body[index + 6] },
                TotalHoursX = new TotalHoursModel { MSB = body[index + 7], MID = body[index + 8], LS = body[index + 9] },
                DateCodeX = new DateCodeModel { Year = body[index + 10] >> 4, Month = body[index + 10] & 0x0F, Day = body[index + 11] },
                ModelX = new ModelCodeModel { Data = body[index + 12] }
            });
        }

        return cards;
    }

    private static string ToText(byte version)
    {
        return AdapterUtils.ByteToVersion(version).ToString("0.0", CultureInfo.InvariantCulture);
    }
}
