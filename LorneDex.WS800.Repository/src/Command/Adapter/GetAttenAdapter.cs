/*
 * Converts an attenuation reply into a Receiver whose AnttenA and AnttenB both get the same level,
 * read from the first body byte alone. A descending ladder of thresholds maps the byte to levels
 * from 0 down to -20 in whole steps, and a zero byte maps to +1. ToCommandData is the throwing
 * base method, so this adapter only reads replies.
 */
using LorneDex.WS800.Model;

namespace LorneDex.WS800.Repository.Command.Adapter;

public class GetAttenAdapter : GenericCommandAdapter, ICommandAdapter
{
    public object ToModel(object commandData)
    {
        // A non-Command argument makes command null and the next property access throws; an empty
        // body throws at the first index.
        var command = commandData as Model.Command.Command;
        var receiver = new Receiver();
        var data = command.Body;
        // Branches run from the highest threshold down and the first match wins, so each level
        // covers the range from its threshold up to the next one. Example: 150 fails 153 and meets
        // 148, giving -5; 229 to 255 give 0.
        if (data[0] >= 229)
        {
            receiver.AnttenA = 0;
            receiver.AnttenB = 0;
        }
        else if (data[0] >= 180)
        {
            receiver.AnttenA = -1;
            receiver.AnttenB = -1;
        }
        else if (data[0] >= 170)
        {
            receiver.AnttenA = -2;
            receiver.AnttenB = -2;
        }
        else if (data[0] >= 160)
        {
            receiver.AnttenA = -3;
            receiver.AnttenB = -3;
        }
        else if (data[0] >= 153)
        {
            receiver.AnttenA = -4;
            receiver.AnttenB = -4;
        }
        else if (data[0] >= 148)
        {
            receiver.AnttenA = -5;
            receiver.AnttenB = -5;
        }
        else if (data[0] >= 143)
        {
            receiver.AnttenA = -6;
            receiver.AnttenB = -6;
        }
        else if (data[0] >= 138)
        {
            receiver.AnttenA = -7;
            receiver.AnttenB = -7;
        }
        else if (data[0] >= 132)
        {
            receiver.AnttenA = -8;
            receiver.AnttenB = -8;
        }
        else if (data[0] >= 123)
        {
            receiver.AnttenA = -9;
            receiver.AnttenB = -9;
        }
        else if (data[0] >= 118)
        {
            receiver.AnttenA = -10;
            receiver.AnttenB = -10;
        }
        else if (data[0] >= 112)
        {
            receiver.AnttenA = -11;
            receiver.AnttenB = -11;
        }
        else if (data[0] >= 100)
        {
            receiver.AnttenA = -12;
            receiver.AnttenB = -12;
        }
        else if (data[0] >= 90)
        {
            receiver.AnttenA = -13;
            receiver.AnttenB = -13;
        }
        else if (data[0] >= 83)
        {
            receiver.AnttenA = -14;
            receiver.AnttenB = -14;
        }
        else if (data[0] >= 60)
        {
            receiver.AnttenA = -15;
            receiver.AnttenB = -15;
        }
        else if (data[0] >= 45)
        {
            receiver.AnttenA = -16;
            receiver.AnttenB = -16;
        }
        else if (data[0] >= 40)
        {
            receiver.AnttenA = -17;
            receiver.AnttenB = -17;
        }
        else if (data[0] >= 30)
        {
            receiver.AnttenA = -18;
            receiver.AnttenB = -18;
        }
        else if (data[0] >= 20)
        {
            receiver.AnttenA = -19;
            receiver.AnttenB = -19;
        }
        else if (data[0] >= 10)
        {
            receiver.AnttenA = -20;
            receiver.AnttenB = -20;
        }
        else if (data[0] == 0)
        {
            receiver.AnttenA = +1;
            receiver.AnttenB = +1;
        }

        return receiver;
    }
}
