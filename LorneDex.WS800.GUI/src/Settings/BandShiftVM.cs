/*
 * Lets the user pick a band shift for a receiver whose PLLMode packs a base-frequency index and a
 * shift mode as index * 3 + mode. The constructor unpacks it. ApplyCommand packs it again, queues
 * SetBand, updates the model and closes the window captured by WindowLoaded.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.RF;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
	public class BandShiftVM : ViewModelBase
	{
		private static readonly List<int> _freq;

		private readonly int _index;

		private int _baseFreq;

		private BandShiftEnum _bandShiftMode;

		private Window _currentWindow;

		private readonly Receiver _currentRX;

		public int Freq
		{
			get
			{
				return _baseFreq;
			}
			set
			{
				_baseFreq = value;
				OnPropertyChanged("Freq");
			}
		}

		public BandShiftEnum BandShiftMode
		{
			get
			{
				return _bandShiftMode;
			}
			set
			{
				_bandShiftMode = value;
				OnPropertyChanged("BandShiftMode");
			}
		}

		public BandShiftVM(Receiver receiver)
		{
			_currentRX = receiver;
			// E.g. PLLMode 7 gives mode 1 and index 2, so Freq shows 618; an index of 8 or more
			// leaves Freq at 0.
			BandShiftMode = (BandShiftEnum)(receiver.PLLMode % 3);
			_index = receiver.PLLMode / 3;
			if (_index < _freq.Count)
			{
				Freq = _freq[_index];
			}
		}

		public ICommand ApplyCommand => new RelayCommand(delegate(object _)
		{
			int num = _index * 3 + (int)BandShiftMode;
			Command command = new Command
			{
				Id = CommandType.SetBand
			}.ToCommand(num);
			BackgroundWriteThread.Instance.Queue(_currentRX.Address, command);
			_currentRX.PLLMode = num;
			ChannelFrequencyTable channelFrequencyTable = ChannelFrequencyTable.Init((int)_currentRX.ChannelCount, num, verbose: false);
			foreach (LorneDex.WS800.Model.Slot.Slot slot in _currentRX.Slots)
			{
				// Writes each channel number back to itself so its setter runs again after PLLMode
				// changed.
				slot.RfChannel.ChannelNumber = slot.RfChannel.ChannelNumber;
			}
			// Closes the window; CancelCommand's delegate does not read the table passed in.
			CancelCommand.Execute(channelFrequencyTable);
		});

		public ICommand CancelCommand => new RelayCommand(delegate
		{
			// Does nothing if WindowLoaded never supplied a window.
			_currentWindow?.Close();
		});

		public ICommand WindowLoaded => new RelayCommand(delegate(object param)
		{
			_currentWindow = param as Window;
		});

		static BandShiftVM()
		{
			_freq = new List<int> { 915, 725, 618, 499, 930, 806, 586, 576 };
		}
	}
}
