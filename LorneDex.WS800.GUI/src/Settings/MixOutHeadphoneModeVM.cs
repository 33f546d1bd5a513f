/*
 * Edits a receiver's mix-out headphone jack mode in a dialog. The constructor loads the mode to
 * show. Saving updates the model and queues an HpMode command followed by GetInit through
 * BackgroundWriteThread. Both save and cancel finish in ClickCancelFunction, which activates the
 * main window and raises ClosingRequest.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
	public class MixOutHeadphoneModeVM : ViewModelBase
	{
		private Receiver _currentReceiver;

		private ICommand _clickSaveMixOutHeadphoneMode;

		private HeadphoneModeEnum _outputMode;

		private bool _isOnline;

		public ICommand ClickCancel { get; set; }

		public ICommand ShowHelp { get; set; }

		public bool IsOnline
		{
			get
			{
				return _isOnline;
			}
			set
			{
				_isOnline = value;
				OnPropertyChanged("IsOnline");
			}
		}

		public Receiver CurrentReceiver
		{
			get
			{
				return _currentReceiver;
			}
			set
			{
				_currentReceiver = value;
				OnPropertyChanged("CurrentReceiver");
			}
		}

		public HeadphoneModeEnum OutputMode
		{
			get
			{
				return _outputMode;
			}
			set
			{
				_outputMode = value;
				OnPropertyChanged("OutputMode");
			}
		}

		public ICommand ClickSaveMixOutHeadphoneMode
		{
			get
			{
				if (_clickSaveMixOutHeadphoneMode == null)
				{
					// Built once on first access; canSaveMixOutHeadphoneMode keeps it enabled at
					// all times.
					_clickSaveMixOutHeadphoneMode = new RelayCommand(doSaveMixOutHeadphoneMode, canSaveMixOutHeadphoneMode);
				}
				return _clickSaveMixOutHeadphoneMode;
			}
			set
			{
				_clickSaveMixOutHeadphoneMode = value;
			}
		}

		public event EventHandler ClosingRequest;

		public MixOutHeadphoneModeVM(Receiver receiver)
		{
			CurrentReceiver = receiver;
			// An offline receiver shows HeadphoneMode instead of its stored value.
			_outputMode = (receiver.IsOnline ? receiver.HeadphoneJackMode : HeadphoneModeEnum.HeadphoneMode);
			IsOnline = receiver.IsOnline;
			ClickCancel = new RelayCommand(delegate
			{
				ClickCancelFunction();
			});
			ShowHelp = new RelayCommand(delegate(object param)
			{
				string key = "HELP_TITLE_AUDIO_MIX";
				string itemKey = "HELP_CONTENT_MIX_MODE";
				Help.ShowHelp((Window)param, key, itemKey);
			});
		}

		private void doSaveMixOutHeadphoneMode(object obj)
		{
			// Offline, nothing is changed or sent; the dialog just closes.
			if (!CurrentReceiver.IsOnline)
			{
				ClickCancelFunction();
				return;
			}
			// Online with a CommLink of 0 also skips the save, leaving HeadphoneJackMode
			// unchanged.
			if (_currentReceiver.SystemStatus.CommLink != 0)
			{
				// The model takes the new mode before any command is queued.
				CurrentReceiver.HeadphoneJackMode = OutputMode;
				Command command = new Command
				{
					Id = CommandType.HpMode,
					Device = CurrentReceiver.Id,
					Slot = 0
				}.ToCommand(OutputMode);
				BackgroundWriteThread.Instance.Queue(new ThreadingData
				{
					ConAddress = CurrentReceiver.Address,
					Command = command
				});
				// Queued after HpMode to request the receiver's state again.
				Command command2 = new Command
				{
					Id = CommandType.GetInit,
					Device = CurrentReceiver.Id
				};
				BackgroundWriteThread.Instance.Queue(new ThreadingData
				{
					ConAddress = CurrentReceiver.Address,
					Command = command2
				});
			}
			ClickCancelFunction();
		}

		private bool canSaveMixOutHeadphoneMode(object obj)
		{
			return true;
		}

		private void ClickCancelFunction()
		{
			// The receiver's mode picks the main window to bring forward; First needs one such
			// window to be open.
			if (CurrentReceiver.Mode == ReceiverMode.Renlato)
			{
				Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
				this.ClosingRequest?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				Application.Current.Windows.OfType<WS800Window>().First().Activate();
				this.ClosingRequest?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
