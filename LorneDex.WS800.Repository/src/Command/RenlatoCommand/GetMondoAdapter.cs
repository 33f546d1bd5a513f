using System;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.ModelVO;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    /// <summary>
    /// Builds a dotted four-part version string from the first four body bytes. The body must hold
    /// at least four bytes.
    /// </summary>
    internal class GetMondoAdapter : ICommandAdapter
    {
        public object ToCommandData(object model)
        {
            throw new NotSupportedException();
        }

        public object ToModel(object commandData)
        {
            Byte[] data = (commandData as LorneDex.WS800.Model.Command.Command).Body;
            string sMondo = string.Format("{0}.{1}.{2}.{3}", data[0], data[1], data[2], data[3]);
            System.Version mondoVersion;
            System.Version.TryParse(sMondo, out mondoVersion);
            int maxValue = 30;
            
                if (mondoVersion != null)
                {
                    if (mondoVersion.Major <= maxValue || mondoVersion.Minor <= maxValue || mondoVersion.Revision <= maxValue || mondoVersion.Build <= maxValue)
                        return sMondo;
                    else
                        return "0.0.0.0";
                }
                else
                    return "0.0.0.0";       
        }
    }
}
