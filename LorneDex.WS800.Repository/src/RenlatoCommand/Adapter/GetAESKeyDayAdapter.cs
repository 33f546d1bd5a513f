/*
 * Two decode-only adapters, each of whose ToCommandData throws. One turns a command body into an
 * ASCII string with 0x10 characters removed; the other turns each body byte into a flag, where any
 * nonzero byte means true.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;
using System;
using System.Collections.Generic;
using System.Text;

namespace LorneDex.WS800.Repository.RenlatoCommand.Adapter
{
    public class GetAESKeyDayAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public object ToModel(object commandData)
        {
            // The as cast yields null for anything that is not a Command, and reading Body then
            // throws.
            var ret = (commandData as LorneDex.WS800.Model.Command.Command).Body;

            // For example, body bytes 0x41, 0x10, 0x42 give "AB". Bytes above 0x7F decode as '?'.
            return System.Text.Encoding.ASCII.GetString(ret).Replace("\u0010", ""); ;
        }
    }

    class GetTourModeDayAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public object ToModel(object commandData)
        {
            var ret = (commandData as LorneDex.WS800.Model.Command.Command).Body;
            var retList = new List<bool>();
            for (int i = 0; i < ret.Length; i++)
            {
                // For example, a body of 0x00, 0x05 gives false, true; an empty body gives an
                // empty list.
                bool tourMode = ret[i] != 0 ? true : false;
                retList.Add(tourMode);
            }

            return retList;
        }
    }

}
