/*
 * Handles tour mode settings for a Dialog10 receiver, which has a single tour mode entry. Loading
 * creates one entry for slot 1. Device data sets that entry from the first flag and fetches its
 * AES key only when it is enabled. Saving appends that entry's flag as 1 or 0.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace LorneDex.WS800.GUI.ViewModel.Settings.TourMode
{
    public class TourModeDialog10VM : TourModeRenlatoVM
    {
        public TourModeDialog10VM
        (LorneDex.WS800.Model.Receiver current, Window window)
        : base(current, window)
        {
        }

        protected override void SaveTourModeData(List<int> tourModes)
        {
            //only last container of tour modes is used to store data for dialog10,
            //rest is used to save data to renlato.
            tourModes.Add(TourModes[0].IsEnable ? 1 : 0);
        }

        protected override void LoadTourMode()
        {
            TourModes = new ObservableCollection<TourModeRenlatoVM.TourModeModelRenlatoVO>
            {
                new TourModeModelRenlatoVO{Slot=1}
            };
        }

        protected override async Task TourModeTypeReceiver
        (List<bool> tourModeData, System.Threading.CancellationTokenSource _cts, System.TimeSpan timeout)
        {
            // Only element 0 of tourModeData is read, so the list must hold at least one value.
            TourModes[0].IsEnable = tourModeData[0];

            if (TourModes[0].IsEnable)
            {
                //get the key
                var cmdResult2 = await ThreadingUtils.ExecuteAsync(
                    new Model.Command.Command
                    {
                        Id = Model.Command.RenlatoCommandType.GetAESKey,
                        Slot = 0
                    },
                    _currentReceiver.Address,
                    _currentReceiver.ConType,
                    timeout,
                    _cts);
                // Trim strips surrounding whitespace from the returned key before it is bound to
                // the view.
                var key3 = cmdResult2.ToModel<string>().Trim();

                TourModes[0].Key = key3;
            }
        } //TourModeTypeReceiver
    }
}
