/*
 * Edits the DHCP flag and the three address strings of one receiver's Ethernet settings. The
 * constructor copies the receiver's values into fields, and the IpAddress, SubnetMask and GateWay
 * setters pass each later edit through GetValidIpAddress. Saving writes the edited values into the
 * receiver's Ethernet object and, when the receiver is online, queues SetEnet and then GetEnet on
 * BackgroundWriteThread. Both save and cancel end in ClickCancelFunction, which activates a main
 * window and raises ClosingRequest so the view can close the dialog. UseDHCP raises no change
 * notification, unlike the three address properties.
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
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
	/// <summary>
	/// Dialog for DHCP and static addressing. Edits stay in this view model until saved.
	/// </summary>
	public class EthernetSettingVM : ViewModelBase
	{
		private Receiver _currentReceiver;

		private ICommand _clickSaveEthernet;

		private string _ipAddress;

		private string _subnetMask;

		private string _gateWay;

		public ICommand ClickCancel { get; set; }

		public ICommand ShowHelp { get; set; }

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

		public ICommand ClickSaveEthernet
		{
			get
			{
				if (_clickSaveEthernet == null)
				{
					_clickSaveEthernet = new RelayCommand(doSaveEthernet, canSaveEthernet);
				}
				return _clickSaveEthernet;
			}
			set
			{
				_clickSaveEthernet = value;
			}
		}

		/// <summary>
		/// The view is not told when this changes, because the setter raises no PropertyChanged.
		/// </summary>
		public bool UseDHCP { get; set; }

		public string IpAddress
		{
			get
			{
				return _ipAddress;
			}
			set
			{
				// Each edit is normalised by GetValidIpAddress.
				_ipAddress = GetValidIpAddress(value);
				OnPropertyChanged("IpAddress");
			}
		}

		public string SubnetMask
		{
			get
			{
				return _subnetMask;
			}
			set
			{
				_subnetMask = GetValidIpAddress(value);
				OnPropertyChanged("SubnetMask");
			}
		}

		public string GateWay
		{
			get
			{
				return _gateWay;
			}
			set
			{
				_gateWay = GetValidIpAddress(value);
				OnPropertyChanged("GateWay");
			}
		}

		public event EventHandler ClosingRequest;

		/// <summary>
		/// Replaces empty or whitespace parts with "0" and puts the parts back together with dots.
		/// A null input throws, because Split is called on it.
		/// </summary>
		private string GetValidIpAddress(string ipAddress)
		{
			// A count of 4 yields at most four parts, and the fourth keeps any extra dots. For
			// example, "1.2.3.4.5" splits into "1", "2", "3" and "4.5" and comes back unchanged.
			string[] array = ipAddress.Split(new char[1] { '.' }, 4);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				if (string.IsNullOrWhiteSpace(array[i]))
				{
					array[i] = "0";
				}
				stringBuilder.Append(array[i]);
				// A dot follows each of the first three parts only, so input with fewer than four
				// parts keeps a trailing dot. For example, "192..1" becomes "192.0.1.".
				if (i < 3)
				{
					stringBuilder.Append(".");
				}
			}
			return stringBuilder.ToString();
		}

		public EthernetSettingVM(Receiver receiver)
		{
			CurrentReceiver = receiver;
			UseDHCP = CurrentReceiver.Ethernet.EnableDHCP;
			// These are assigned to fields, so values loaded from the receiver skip normalisation.
			_ipAddress = CurrentReceiver.Ethernet.IdAddress;
			_subnetMask = CurrentReceiver.Ethernet.SubnetMask;
			_gateWay = CurrentReceiver.Ethernet.Gateway;
			ClickCancel = new RelayCommand(delegate
			{
				ClickCancelFunction();
			});
			ICommand showHelp;
			// Online receivers get a different help content key.
			if (!receiver.IsOnline)
			{
				showHelp = new RelayCommand(delegate(object param)
				{
					string key = "HELP_TITLE_ETHERNET_SETTINGS";
					string itemKey = "HELP_CONTENT_ETHERNET_SETTINGS";
					Help.ShowHelp((Window)param, key, itemKey);
				});
			}
			else
			{
				showHelp = new RelayCommand(delegate(object param)
				{
					string key = "HELP_TITLE_ETHERNET_SETTINGS";
					string itemKey = "HELP_CONTENT_ETHERNET_SETTINGS_ONLINE";
					Help.ShowHelp((Window)param, key, itemKey);
				});
			}
			ShowHelp = showHelp;
		}

		private void doSaveEthernet(object obj)
		{
			// The local model is updated even offline, so edits are kept without a connection.
			_currentReceiver.Ethernet.EnableDHCP = UseDHCP;
			_currentReceiver.Ethernet.IdAddress = _ipAddress;
			_currentReceiver.Ethernet.SubnetMask = _subnetMask;
			_currentReceiver.Ethernet.Gateway = _gateWay;
			// Only an online receiver is sent commands. Offline, the edits live only in the local
			// model.
			if (_currentReceiver.IsOnline)
			{
				// ToCommand receives the whole Ethernet object, which already holds the four
				// values assigned above.
				Command command = new Command
				{
					Id = CommandType.SetEnet,
					Device = CurrentReceiver.Id,
					Slot = 0
				}.ToCommand(_currentReceiver.Ethernet);
				BackgroundWriteThread.Instance.Queue(new ThreadingData
				{
					ConAddress = CurrentReceiver.Address,
					Command = command
				});
				// GetEnet is queued after SetEnet to read the settings back.
				Command command2 = new Command
				{
					Id = CommandType.GetEnet,
					Device = CurrentReceiver.Id,
					Slot = 0
				};
				BackgroundWriteThread.Instance.Queue(new ThreadingData
				{
					ConAddress = CurrentReceiver.Address,
					Command = command2
				});
			}
			// This message is shown whether or not anything was sent.
			MessageBox.Show(Help.GetUIString("ETHERNET_SET_SUCCESSFULY"));
			ClickCancelFunction();
		}

		/// <summary>
		/// Always returns true, so Save is never disabled.
		/// </summary>
		private bool canSaveEthernet(object obj)
		{
			return true;
		}

		private void ClickCancelFunction()
		{
			// In Renlato mode the first RenlatoWindow is activated, and in any other mode the
			// first WS800Window. First throws when no window of that type is open.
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
