/*
 * Writes a volume level as one byte offset by 100, which reverses GetInitAdapter's subtraction:
 * -10 becomes 90. Levels must stay between -100 and 155 to fit in a byte.
 */
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Repository.Command.Adapter;

namespace LorneDex.WS800.Repository.Command.RenlatoCommand
{
    class SetVolumeAdapter : GenericCommandAdapter, ICommandAdapter
    {
        #region Implementation of ICommandAdapter
        public object ToCommandData(object model)
        {
            var volumeLevel = (int)model + 100;

            return new [] { (byte)volumeLevel };
        }
        #endregion
    }
}
