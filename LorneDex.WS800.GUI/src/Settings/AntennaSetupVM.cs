/*
 * Configures a receiver's antenna attenuation, choosing between an RF limiter and a fixed value.
 * On window load it reads the current setting from the device with GetAtten and derives the two
 * radio flags and AntennaValue from it. Saving stores the choice in the model and queues SetAtten,
 * then polls GetAtten until the device reports the value or the tries run out. The
 * CancellationTokenSource created on load is shared with the save loop and cancelled when the
 * window closes. Both paths end in ClickCancelFunction, which activates the main window and raises
 * ClosingRequest.
 */
using CommonServiceLocator;
using log4net;
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.GUI.Utilities;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.Command;
using LorneDex.WS800.Model.Threading;
using LorneDex.WS800.Repository.Command.Extension;
using LorneDex.WS800.Repository.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
	public class AntennaSetupVM : ViewModelBase
	{
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ICommand _clickSave;

		private bool _isUseRF;

		private bool _isUseFixed;

		private int _antennaValue;

		private CancellationTokenSource cts;

		public ICommand ClickCancel { get; set; }

		public ICommand WindowLoaded { get; set; }

		public bool IsRFLimmeterEnable { get; set; }

		public int AntennaValue
		{
			get
			{
				return _antennaValue;
			}
			set
			{
				_antennaValue = value;
				OnPropertyChanged("AntennaValue");
			}
		}

		public Receiver CurrentReceiver { get; set; }

		public ICommand ClickSave
		{
			get
			{
				if (_clickSave == null)
				{
					_clickSave = new RelayCommand(doSave, canSave);
				}
				return _clickSave;
			}
			set
			{
				_clickSave = value;
			}
		}

		public ICommand ShowHelp { get; set; }

		public bool IsUseRF
		{
			get
			{
				return _isUseRF;
			}
			set
			{
				_isUseRF = value;
				OnPropertyChanged("IsUseRF");
			}
		}

		public bool IsUseFixed
		{
			get
			{
				return _isUseFixed;
			}
			set
			{
				_isUseFixed = value;
				OnPropertyChanged("IsUseFixed");
			}
		}

		public event EventHandler ClosingRequest;

		public AntennaSetupVM(Receiver receiver)
		{
			CurrentReceiver = receiver;
			// An AnttenA of 1 marks RF limiter mode; any other value means fixed attenuation.
			IsRFLimmeterEnable = CurrentReceiver.AnttenA == 1;
			_isUseRF = IsRFLimmeterEnable;
			_isUseFixed = !IsRFLimmeterEnable;
			ClickCancel = new RelayCommand(delegate
			{
				ClickCancelFunction();
			});
			WindowLoaded = new RelayCommand(delegate(object param)
			{
				Window_Loaded(param as Window);
			});
			ShowHelp = new RelayCommand(delegate(object param)
			{
				string key = "HELP_TITLE_ANTENNA_SETUP";
				string itemKey = "HELP_CONTENT_ANTENNA_SETUP";
				Help.ShowHelp((Window)param, key, itemKey);
			});
		}

		private async void Window_Loaded(Window current)
		{
			// Cancelling on close stops a pending GetAtten read or the save polling loop.
			current.Closing += delegate
			{
				cts?.Cancel();
			};
			if (CurrentReceiver.IsOnline)
			{
				try
				{
					// Ethernet links get a 3 s timeout, other connection types 1 s.
					TimeSpan timeout = ((CurrentReceiver.ConType == Model.SystemStatus.ConnectionType.Ethernet) ? TimeSpan.FromSeconds(3.0) : TimeSpan.FromSeconds(1.0));
					cts = new CancellationTokenSource();
					Receiver receiver = (Receiver)(await ThreadingUtils.ExecuteAsync(new Command
					{
						Id = CommandType.GetAtten,
						Device = CurrentReceiver.Id,
						Slot = 0
					}, CurrentReceiver.Address, CurrentReceiver.ConType, timeout, cts)).ToModel();
					AntennaValue = CurrentReceiver.AntennaValue;
					// The stored value wins unless it is 0 or the device reports 1. E.g. stored 5
					// and device 3 gives 5 (fixed); stored 0 and device 1 gives 1, which the next
					// step turns into RF mode with value 0.
					if (CurrentReceiver.AntennaValue == 0 || receiver.AnttenA == 1)
					{
						AntennaValue = receiver.AnttenA;
					}
					IsRFLimmeterEnable = AntennaValue == 1;
					if (AntennaValue == 1)
					{
						IsRFLimmeterEnable = true;
						AntennaValue = 0;
					}
					IsUseFixed = !IsRFLimmeterEnable;
					IsUseRF = IsRFLimmeterEnable;
				}
				catch (Exception x)
				{
					logger.Error(x);
				}
				// If the read fails, the flags set in the constructor stay as they were.
				return;
			}
			// Offline, the constructor's choice is set again through the properties so the view is
			// notified.
			IsUseFixed = !IsRFLimmeterEnable;
			IsUseRF = IsRFLimmeterEnable;
		}

		private async void doSave(object obj)
		{
			// Fixed mode stores the chosen value in both AnttenA and AnttenB; RF mode stores 1,
			// matching the check in the constructor.
			CurrentReceiver.AnttenA = (IsUseFixed ? AntennaValue : 1);
			CurrentReceiver.AnttenB = (IsUseFixed ? AntennaValue : 1);
			// Arguments are [RF flag, value]; e.g. RF on sends [1, 0], and fixed at 6 sends [0,
			// 6].
			List<int> args = new List<int>
			{
				IsUseRF ? 1 : 0
			};
			AntennaValue = (IsUseRF ? 0 : AntennaValue);
			args.Add(AntennaValue);
			Command setAntenna = new Command
			{
				Id = CommandType.SetAtten,
				Device = CurrentReceiver.Id,
				Slot = 0
			}.ToCommand(args);
			BackgroundWriteThread.Instance.Queue(new ThreadingData
			{
				ConAddress = CurrentReceiver.Address,
				Command = setAntenna
			});
			CurrentReceiver.AntennaValue = AntennaValue;
			// Starts at -1000 so the first comparison with AntennaValue fails and the device is
			// read at least once.
			int antenaVal = -1000;
			int watchDog = 0;
			int tryTime = 0;
			try
			{
				// Polls up to 10 times, 100 ms apart, with each read allowed 3 s. It stops once
				// the device's AnttenA equals the saved value or the window closes.
				while (AntennaValue != antenaVal && tryTime < 10 && !cts.IsCancellationRequested)
				{
					Receiver receiver = (Receiver)(await ThreadingUtils.ExecuteAsync(new Command
					{
						Id = CommandType.GetAtten,
						Device = CurrentReceiver.Id,
						Slot = 0
					}, CurrentReceiver.Address, CurrentReceiver.ConType, TimeSpan.FromSeconds(3.0), cts)).ToModel();
					antenaVal = receiver.AnttenA;
					int num = watchDog;
					watchDog = num + 1;
					// Every fifth read resends the same SetAtten command, then the counter
					// restarts.
					if (watchDog == 5)
					{
						BackgroundWriteThread.Instance.Queue(new ThreadingData
						{
							ConAddress = CurrentReceiver.Address,
							Command = setAntenna
						});
						watchDog = 0;
					}
					num = tryTime;
					tryTime = num + 1;
					await Task.Delay(100);
				}
			}
			catch (Exception x)
			{
				logger.Error(x);
			}
			// The dialog closes whether polling matched, ran out of tries or threw.
			ClickCancelFunction();
		}

		private bool canSave(object obj)
		{
			return true;
		}

		private void ClickCancelFunction()
		{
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
