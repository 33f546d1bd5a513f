/*
 * Edits a receiver's phantom power mode in a dialog. The constructor copies the receiver's mode
 * and online flag into bindable properties. Saving sends the chosen mode to the device through
 * BackgroundWriteThread and then queues a GetInit request. Both save and cancel end in
 * ClickCancelFunction, which brings the main window forward and raises ClosingRequest so the view
 * can close the dialog.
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
	public class AntenaPhantomPowerVM : ViewModelBase
	{
		private Receiver _currentReceiver;

		private ICommand _clickSavePhantomPower;

		private bool _isOnline;

		private PhantomPowerModeEnum _phantomMode;

		public ICommand ClickCancel { get; set; }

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

		public ICommand ClickSavePhantomPower
		{
			get
			{
				if (_clickSavePhantomPower == null)
				{
					// Created on first read and cached, so every binding gets the same command;
					// canSavePhantomPower keeps it enabled at all times.
					_clickSavePhantomPower = new RelayCommand(doSavePhantomPower, canSavePhantomPower);
				}
				return _clickSavePhantomPower;
			}
			set
			{
				_clickSavePhantomPower = value;
			}
		}

		public ICommand ShowHelp { get; set; }

		public PhantomPowerModeEnum PhantomMode
		{
			get
			{
				return _phantomMode;
			}
			set
			{
				_phantomMode = value;
				OnPropertyChanged("PhantomMode");
			}
		}

		public event EventHandler ClosingRequest;

		public AntenaPhantomPowerVM(Receiver receiver)
		{
			CurrentReceiver = receiver;
			// Assigned to the field rather than the property, so no change notification is raised
			// before the view binds.
			_phantomMode = receiver.PhantomMode;
			IsOnline = receiver.IsOnline;
			ClickCancel = new RelayCommand(delegate
			{
				ClickCancelFunction();
			});
			ShowHelp = new RelayCommand(delegate(object param)
			{
				Help.ShowHelp((Window)param, "HELP_TITLE_ANTENNA_PW", "HELP_CONTENT_ANTENNA_PW");
			});
		}

		private void doSavePhantomPower(object obj)
		{
			// A CommLink of 0 skips the whole send, and the receiver model keeps its old mode; the
			// dialog still closes.
			if (_currentReceiver.SystemStatus.CommLink != 0)
			{
				Command command = new Command
				{
					Id = CommandType.SetPhantom,
					Device = CurrentReceiver.Id,
					Slot = 0
				}.ToCommand(PhantomMode);
				BackgroundWriteThread.Instance.Queue(new ThreadingData
				{
					ConAddress = CurrentReceiver.Address,
					Command = command
				});
				// The local model is updated right after the write is queued, without waiting for
				// the device to confirm.
				CurrentReceiver.PhantomMode = PhantomMode;
				// Queued after SetPhantom to request the receiver's state again.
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

		private bool canSavePhantomPower(object obj)
		{
			return true;
		}

		private void ClickCancelFunction()
		{
			// The receiver's mode picks which main window to activate; First needs such a window
			// to be open.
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
