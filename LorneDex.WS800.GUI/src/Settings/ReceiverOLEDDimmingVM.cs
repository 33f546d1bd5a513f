/*
 * Edits a receiver's display dimming: the mode and the minutes after which it dims. Values are
 * read from the receiver's OLEDTimeout at construction. Saving sends them to the device with
 * SetOledTimer plus a GetInit request, or, when CommLink is 0, writes them only into the local
 * model. Closing goes through the virtual SetCurrentReceiver, which activates the main window, and
 * then raises ClosingRequest.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
	public class ReceiverOLEDDimmingVM : ViewModelBase
	{
		private readonly Receiver _currentReceiver;

		private ICommand _clickSaveOLEDName;

		private OLEDModeEnum _oledMode;

		private int _dimAfter;

		public ICommand ClickCancel { get; set; }

		public ObservableCollection<int> Minutes { get; set; }

		public ICommand ClickSaveOLEDName
		{
			get
			{
				if (_clickSaveOLEDName == null)
				{
					_clickSaveOLEDName = new RelayCommand(doSaveOLEDCommand, canSaveOLEDCommand);
				}
				return _clickSaveOLEDName;
			}
			set
			{
				_clickSaveOLEDName = value;
			}
		}

		public OLEDModeEnum OledMode
		{
			get
			{
				return _oledMode;
			}
			set
			{
				_oledMode = value;
				OnPropertyChanged("OledMode");
			}
		}

		public int DimAfter
		{
			get
			{
				return _dimAfter;
			}
			set
			{
				_dimAfter = value;
				OnPropertyChanged("DimAfter");
			}
		}

		public event EventHandler ClosingRequest;

		public ReceiverOLEDDimmingVM(Receiver receiver)
		{
			Minutes = new ObservableCollection<int>();
			_currentReceiver = receiver;
			ClickCancel = new RelayCommand(delegate
			{
				ClickCancelFunction();
			});
			// Choices run from 1 to 60 minutes.
			for (int i = 1; i <= 60; i++)
			{
				Minutes.Add(i);
			}
			// Fields are set directly, so no change notification is raised here.
			_oledMode = _currentReceiver.OLEDTimeout.OledMode;
			_dimAfter = _currentReceiver.OLEDTimeout.DimAfter;
		}

		private void doSaveOLEDCommand(object obj)
		{
			if (_currentReceiver.SystemStatus.CommLink != 0)
			{
				// Built from the fields, so it carries whatever the bindings last set through
				// OledMode and DimAfter.
				Command command = new Command
				{
					Id = CommandType.SetOledTimer,
					Device = _currentReceiver.Id,
					Slot = 0
				}.ToCommand(new OLEDModel
				{
					OledMode = _oledMode,
					DimAfter = _dimAfter
				});
				BackgroundWriteThread.Instance.Queue(new ThreadingData
				{
					ConAddress = _currentReceiver.Address,
					Command = command
				});
				// Uses RenlatoCommandType.GetInit for every receiver mode, after SetOledTimer; the
				// local OLEDTimeout is not changed on this path.
				BackgroundWriteThread.Instance.Queue(new ThreadingData
				{
					ConAddress = _currentReceiver.Address,
					Command = new Command
					{
						Id = RenlatoCommandType.GetInit,
						Slot = 0,
						Device = _currentReceiver.Id
					}
				});
			}
			else
			{
				// With no comm link only the model is updated and nothing is sent.
				_currentReceiver.OLEDTimeout.OledMode = OledMode;
				_currentReceiver.OLEDTimeout.DimAfter = DimAfter;
			}
			ClickCancelFunction();
		}

		private bool canSaveOLEDCommand(object obj)
		{
			return true;
		}

		private void ClickCancelFunction()
		{
			SetCurrentReceiver(_currentReceiver);
			this.ClosingRequest?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Virtual, so a subclass can change which window is activated when the dialog closes.
		/// </summary>
		public virtual void SetCurrentReceiver(Receiver receiver)
		{
			if (receiver.Mode == ReceiverMode.Renlato)
			{
				Application.Current.Windows.OfType<RenlatoWindow>().First().Activate();
			}
			else
			{
				Application.Current.Windows.OfType<WS800Window>().First().Activate();
			}
		}
	}
}
