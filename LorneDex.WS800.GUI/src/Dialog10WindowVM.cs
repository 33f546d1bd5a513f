/*
 * Dialog10WindowVM tailors RenlatoWindowVM for one receiver family. Most commands and overrides
 * open a modal dialog tied to the receiver on the current tab, and many first return early if
 * CheckWindowExistence reports a window of that type. The slot editor queues its changes on
 * BackgroundWriteThread and writes edited copies back into the receiver's slot list. The shared
 * _dirty flag is raised by preset loads and slot sync state, and cleared by a successful save. RF
 * scan results stay in private fields between openings, and presets are written as a text file
 * with one value per line.
 */
namespace LorneDex.WS800.GUI.ViewModel
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using LorneDex.WS800.Common.MVVM;
	using LorneDex.WS800.Common.Printer;
	using LorneDex.WS800.Common.Utilities;
	using LorneDex.WS800.GUI.Utilities;
	using LorneDex.WS800.GUI.View.Alerts;
	using LorneDex.WS800.GUI.View.EditChannel;
	using LorneDex.WS800.GUI.View.Factory;
	using LorneDex.WS800.GUI.View.File;
	using LorneDex.WS800.GUI.View.Help;
	using LorneDex.WS800.GUI.View.RFScan;
	using LorneDex.WS800.GUI.View.Settings;
	using LorneDex.WS800.GUI.View.UpdateWizard;
	using LorneDex.WS800.GUI.ViewModel.Alerts;
	using LorneDex.WS800.GUI.ViewModel.EditChannel;
	using LorneDex.WS800.GUI.ViewModel.Factory;
	using LorneDex.WS800.GUI.ViewModel.FileMenu;
	using LorneDex.WS800.GUI.ViewModel.HelpMenu;
	using LorneDex.WS800.GUI.ViewModel.RFScan;
	using LorneDex.WS800.GUI.ViewModel.Settings.AutoScan;
	using LorneDex.WS800.GUI.ViewModel.Settings.ChannelMode;
	using LorneDex.WS800.GUI.ViewModel.Settings.OLEDDimming;
	using LorneDex.WS800.GUI.ViewModel.Settings.SetReceiverName;
	using LorneDex.WS800.GUI.ViewModel.Settings.TourMode;
	using LorneDex.WS800.GUI.ViewModel.UpdateWizard.Dialog10.UpdateFirmware;
	using LorneDex.WS800.Model;
	using LorneDex.WS800.Model.Command;
	using LorneDex.WS800.Model.DataContext;
	using LorneDex.WS800.Model.ModelVO;
	using LorneDex.WS800.Model.RF;
	using LorneDex.WS800.Model.Slot;
	using LorneDex.WS800.Model.SystemStatus;
	using LorneDex.WS800.Repository.Command.Extension;
	using LorneDex.WS800.Repository.Threading;
	using Microsoft.Win32;

	public class Dialog10WindowVM : RenlatoWindowVM
	{
		#region Constructors

		public Dialog10WindowVM(DataContext dataContext)
			: base(dataContext)
		{
		}

		#endregion

		#region Method

		protected override void AboutHelpClickFunction()
		{
			if (GUI.Utilities.Help.CheckWindowExistence<LorneDex.WS800.GUI.View.Help.About>()) return;

			var aboutView = new LorneDex.WS800.GUI.View.Help.AboutForDialog10();
			// The About view model is built from the receiver at CurrentIndexTab, so the dialog
			// shows only the tab that is selected.
			var aboutVM = new AboutDialog10VM(this.Receivers[this.CurrentIndexTab], aboutView);
			aboutView.DataContext = aboutVM;
			aboutView.Owner = this._currentWindow;
			aboutView.ShowDialog();
		}

		protected override void ClickAlertsFunction()
		{
			if (GUI.Utilities.Help.CheckWindowExistence<LorneDex.WS800.GUI.View.Alerts.Alert>()) return;

			var alertVM = new Dialog10AlertVM(this.Receivers[this.CurrentIndexTab], false);
			var alertView = new Alert();
			// ShowDialog blocks until the view closes, and the view model closes it by raising
			// ClosingRequest.
			alertVM.ClosingRequest += (sender, e) => alertView.Close();
			alertView.DataContext = alertVM;
			alertView.Owner = this._currentWindow;
			alertView.ShowDialog();
		}

		protected override void ClickPrintCurrentSettingFunction(object window)
		{
			var currentWindow = window as Dialog10Window;
			// The file name uses hh, the 12-hour clock, so a print at 14:05 on a given day gets
			// the suffix _0205.
			Printer.Instance.Print(currentWindow, $"Dialog10_Preset_{DateTime.Now.ToString("yyyyMMdd_hhmm")}");
		}

		protected override void ClickReceiverOLEDDimmingFunction()
		{
			if (GUI.Utilities.Help.CheckWindowExistence<ReceiverOLEDDimming>()) return;

			var receiverOLEDDimmingVM = new Dialog10ReceiverOLEDDimmingVM(this.Receivers[this.CurrentIndexTab]);
			var receiverOLEDDimmingView = new ReceiverOLEDDimming();
			receiverOLEDDimmingVM.ClosingRequest += (sender, e) => receiverOLEDDimmingView.Close();
			receiverOLEDDimmingView.DataContext = receiverOLEDDimmingVM;
			receiverOLEDDimmingView.Owner = this._currentWindow;
			receiverOLEDDimmingView.ShowDialog();
		}

		protected override void ClickSetReceiverNameFunction()
		{
			if (GUI.Utilities.Help.CheckWindowExistence<View.Settings.SetReceiverName>()) return;

			// This dialog gets the whole Receivers collection, unlike the other settings dialogs,
			// which get only the current tab's receiver.
			var setReceiverNameVM = new SetDialog10ReceiverNameVM(this.Receivers);
			var setReceiverNameView = new View.Settings.SetReceiverName();
			setReceiverNameVM.ClosingRequest += (sender, e) => setReceiverNameView.Close();
			setReceiverNameView.DataContext = setReceiverNameVM;
			setReceiverNameView.Owner = this._currentWindow;
			setReceiverNameView.ShowDialog();
		}

		public override ICommand GetBetaFW
		{
			get
			{
				// Each read of the property builds a new RelayCommand around a fresh view and view
				// model.
				return new RelayCommand(e =>
				{
					GetBetaFWNew view = new GetBetaFWNew { Owner = this._currentWindow };
					var vm = new D10GetBetaFirmwareNewVM(view, false);
					view.DataContext = vm;
					e = view.ShowDialog();
				});
			}
		}

		protected override void ClickLoadPresetFromDiskFunction()
		{
			if (GUI.Utilities.Help.CheckWindowExistence<LoadSettingsFromFile>()) return;

			var loadSettingsFromFileView = new View.File.LoadSettingsFromFile();
			var loadSettingsFromFileVM = new D10LoadSettingsFromFileVM(this.Receivers[this.CurrentIndexTab]);
			loadSettingsFromFileVM.ClosingRequest += (sender, e) => loadSettingsFromFileView.Close();
			loadSettingsFromFileView.DataContext = loadSettingsFromFileVM;
			loadSettingsFromFileView.Owner = this._currentWindow;
			loadSettingsFromFileView.ShowDialog();

			// A successful load can set _dirty but never clears it, so an earlier unsaved change
			// stays flagged.
			if (!this._dirty) this._dirty = loadSettingsFromFileVM.Loaded;
		}

		protected override void ClickSavePresetToDiskFunction()
		{
			if (GUI.Utilities.Help.CheckWindowExistence<SaveSettingsToFile>()) return;

			var saveSettingsToFileVM = new D10SaveSettingsToFileVM(this.Receivers[this.CurrentIndexTab]);
			var saveSettingsToFileView = new View.File.SaveSettingsToFile();
			saveSettingsToFileVM.ClosingRequest += (sender, e) => saveSettingsToFileView.Close();
			saveSettingsToFileView.DataContext = saveSettingsToFileVM;
			saveSettingsToFileView.Owner = this._currentWindow;
			saveSettingsToFileView.ShowDialog();

			// Only a save that the dialog reports as done clears _dirty, and a cancelled dialog
			// leaves it as it was.
			if (saveSettingsToFileVM.Saved) this._dirty = false;
		}

		public override ICommand EditSlotCommand
		{
			get
			{
				return new RelayCommand(param =>
				{
					if (GUI.Utilities.Help.CheckWindowExistence<EditChannelForDialog10>()) return;

					var view = new EditChannelForDialog10();
					var receiver = this.Receivers[this.CurrentIndexTab];
					// param is a 1-based slot number. For example, 1 gives index 0 and edits
					// Slots[0] with slot1Channel left at -1. Any other value edits Slots[1] and
					// passes slot 0's channel number to the editor.
					var slotIndex = (int)param - 1;
					Slot slot = null;
					var slot1Channel = -1;

					if (slotIndex == 0)
					{
						slot = receiver.Slots[0];
					}
					else
					{
						slot = receiver.Slots[1];
						slot1Channel = receiver.Slots[0].RfChannel.ChannelNumber;
					}

					view.Owner = this._currentWindow;
					// Places the editor 110 below the top of the main window, with its right edge
					// 100 inside the main window's right edge.
					view.Top = this._currentWindow.Top + 110;
					view.Left = this._currentWindow.Left + this._currentWindow.Width - view.Width - 100;

					// The editor works on a deep copy, so cancelling leaves the receiver's slot
					// unchanged. It also gets the offline flag, the other slot's channel, the
					// receiver mode and the LED mode state.
					var vm = new EditChannelForRenlatoVM(slot.DeepCopy(), Context.ConnectionType == ConnectionType.Offline, slot1Channel, (int)receiver.Mode, RenlatoWindowVM.CheckLedMode(this.Receivers[this._currentIndexTab]));
					view.DataContext = vm;
					// Edits are applied here, after the dialog closes. The handler reactivates the
					// main window first, and a cancel applies nothing.
					view.Closed += (sender, e) =>
					{
						this._currentWindow.Activate();
						if (vm.IsCanceled) return;

						// Every slot of the receiver is visited, and each is matched to its
						// ApplyingSlots entry by the entry's Content text, which must equal the
						// slot number. First throws if no entry matches.
						for (int i = 0; i < receiver.Slots.Count; i++)
						{
							// The edited channel is kept here because the enabled branch below
							// overwrites vm.Slot's channel, and it is put back before the next
							// slot.
							var rfChannel = vm.Slot.RfChannel.ChannelNumber;
							var slotCopy = receiver.Slots[i].DeepCopy();
							var applySlot = vm.ApplyingSlots.Where(cb => cb.Content.Equals(slotCopy.SlotNumber.ToString())).First();

							// Name
							if (!applySlot.IsEnabled)
							{
								// A disabled entry takes the edited name, and SetTXName is queued
								// with the zero-based slot index, SlotNumber - 1. The renamed copy
								// is stored only if the entry is also checked.
								slotCopy.Name = vm.Slot.Name;
								BackgroundWriteThread.Instance.Queue(receiver.Address, new LorneDex.WS800.Model.Command.Command { Id = RenlatoCommandType.SetTXName, Device = receiver.Id, Slot = slotCopy.SlotNumber - 1 }.ToCommand(vm.Slot.Name));
							}
							else
							{
								// For an enabled entry, vm.Slot takes this slot's own channel, so
								// the SetTXParams queued below does not move that slot's channel.
								vm.Slot.RfChannel.ChannelNumber = slotCopy.RfChannel.ChannelNumber;
							}

							// Parameters
							if (applySlot.IsChecked)
							{
								// Sends all of vm.Slot's parameters to this slot. A GetRedundancy
								// request follows in LED mode.
								BackgroundWriteThread.Instance.Queue(receiver.Address, new Command { Id = RenlatoCommandType.SetTXParams, Device = receiver.Id, Slot = slotCopy.SlotNumber - 1 }.ToCommand(vm.Slot));

								if (RenlatoWindowVM.CheckLedMode(this.Receivers[this._currentIndexTab]))
									BackgroundWriteThread.Instance.Queue(receiver.Address, new Command { Device = receiver.Id, Id = RenlatoCommandType.GetRedundancy });

								// Current local connection
								if (Context.ConnectionType == ConnectionType.Offline)
								{
									// The edited values go into the local copy only when offline.
									// Online, the queued commands alone carry them.
									slotCopy.RfChannel.ChannelNumber = vm.Slot.RfChannel.ChannelNumber;
									slotCopy.TxRfPower = vm.Slot.TxRfPower;
									slotCopy.PowerSwitchMode = vm.Slot.PowerSwitchMode;
									slotCopy.TxPreampGain = vm.Slot.TxPreampGain;
									slotCopy.Pad = vm.Slot.Pad;
									slotCopy.TxGainLock = vm.Slot.TxGainLock;
									slotCopy.LowCut = vm.Slot.LowCut;
									slotCopy.StandbyMode = vm.Slot.StandbyMode;
									slotCopy.MuteMode = vm.Slot.MuteMode;
									slotCopy.TxLock = vm.Slot.TxLock;
									slotCopy.ButtonMode = vm.Slot.ButtonMode;
									slotCopy.TxType = vm.Slot.TxType;
									slotCopy.LEDMode = vm.Slot.LEDMode;
								}

								slotCopy.IsEdited = true;

								// Only checked entries replace the receiver's slot, with the
								// edited copy marked IsEdited. Unchecked slots keep their old
								// object.
								receiver.Slots[i] = slotCopy;
							}

							// Restores the edited channel that was overwritten for an enabled
							// entry.
							vm.Slot.RfChannel.ChannelNumber = rfChannel;

							// Once set, dirty stays true; it turns on when any slot reports Sync
							// NeedToSync.
							if (!this._dirty)
								this._dirty = receiver.Slots[i].Sync == SyncStatus.NeedToSync;
						}
					};
					// The Closed handler above runs as this modal dialog closes.
					view.ShowDialog();
				});
			}
		}

		protected override void ClickTourModeFunction()
		{
			if (GUI.Utilities.Help.CheckWindowExistence<View.Settings.TourMode>()) return;

			var tourModeView = new View.Settings.TourMode();
			var tourModeVM = new LorneDex.WS800.GUI.ViewModel.Settings.TourMode.TourModeDialog10VM(this.Receivers[this.CurrentIndexTab], tourModeView);
			tourModeView.DataContext = tourModeVM;
			tourModeView.Owner = this._currentWindow;
			tourModeView.ShowDialog();
		}

		public override ICommand ClickRF
		{
			get
			{
				return new RelayCommand(param =>
				{
					if (GUI.Utilities.Help.CheckWindowExistence<RFScanRenlatoView>()) return;

					var rfScanView = new RFScanRenlatoViewNew() { Owner = this._currentWindow };
					// A fresh scan view model is built on every opening. Saved results are
					// restored only on a later opening, and only when the new MarkerStates count
					// equals the saved _marker count, so a scan with a different number of markers
					// starts empty.
					if (this._rfScanVm != null)
					{
						this._rfScanVm = new Dialog10RFScanVM(this.Receivers[this.CurrentIndexTab], IsOnline);
						if (this._rfScanVm.MarkerStates?.Count == this._marker?.Count)
						{
							this._rfScanVm.RFChannelData = this._rFChannelData;
							this._rfScanVm.ScanSlot = this._rfScanSlot;
							this._rfScanVm.RecallText = this._recallText;
							this._rfScanVm.MarkerStates = this._marker;
							this._rfScanVm.FadeTimeout = this._fade;
						}
					}
					else
					{
						this._rfScanVm = new Dialog10RFScanVM(this.Receivers[this.CurrentIndexTab], IsOnline);
					}

					rfScanView.DataContext = this._rfScanVm;

					// Scan data, slot, recall text, markers and fade timeout are saved on closing
					// for the next opening.
					rfScanView.Closing += (s, e) =>
					{
						this._rFChannelData = this._rfScanVm.RFChannelData;
						this._rfScanSlot = this._rfScanVm.ScanSlot;
						this._recallText = this._rfScanVm.RecallText;
						this._marker = this._rfScanVm.MarkerStates;
						this._fade = this._rfScanVm.FadeTimeout;
					};

					rfScanView.ShowDialog();
				});
			}
		}

		protected override void SetNameSaveFile(Receiver receiver, SaveFileDialog dlg)
		{
			// Sets the default file name offered in the save dialog.
			dlg.FileName = "dialog10";
		}

		protected override void SaveFileInToDisk(Receiver receiver, SaveFileDialog dlg)
		{
			SavePresetForDialog10(dlg.FileName, receiver);
		}

		/// <summary>
		/// Writes a timestamp line, then the header plus the app version, then 16 lines per slot
		/// from name to LEDMode, then two OLED lines, then one line per GPIO pin. Two slots and no
		/// GPIO give 2 + 32 + 2 = 36 lines.
		/// </summary>
		private void SavePresetForDialog10(string fileName, Receiver receiver)
		{
			var results = new List<string>();

			results.Add(DateTime.Now.ToString());
			results.Add(Dialog10WindowVM.RenlatoFileHeader + Module.AppVersion);
			foreach (var slot in receiver.Slots)
			{
				results.Add(slot.Name);
				results.Add($"{slot.RfChannel.ChannelNumber}");

				// For any slot whose transmitter is not Off, six settings are set back to their
				// Old* values. This changes the receiver's slot objects themselves, not just the
				// file contents.
				if (slot.TxStatus != TxStatus.Off)
				{
					if (slot.LowCut != slot.OldLowCut) slot.LowCut = slot.OldLowCut;
					if (slot.ButtonMode != slot.OldTXButtonMode) slot.ButtonMode = slot.OldTXButtonMode;
					if (slot.PowerSwitchMode != slot.OldPowerSwitchMode) slot.PowerSwitchMode = slot.OldPowerSwitchMode;
					if (slot.TxLock != slot.OldTxLock) slot.TxLock = slot.OldTxLock;
					if (slot.TxRfPower != slot.OldTxRFPower) slot.TxRfPower = slot.OldTxRFPower;
					if (slot.StandbyMode != slot.OldRFStandbyMode) slot.StandbyMode = slot.OldRFStandbyMode;
				}

				results.Add($"{slot.TxPreampGain}");
				results.Add($"{slot.LowCut}");
				results.Add($"{slot.ButtonMode}");
				results.Add($"{slot.Headphone.Level}");
				results.Add($"{slot.MainOutput.Level}");
				results.Add($"{slot.MuteMode}");
				results.Add($"{slot.PowerSwitchMode}");
				results.Add($"{slot.TxLock}");
				results.Add($"{slot.TxRfPower}");
				results.Add($"{slot.StandbyMode}");
				results.Add($"{slot.Headphone.Mute}");
				results.Add($"{slot.MainOutput.Mute}");
				results.Add($"{slot.TxType}");
				results.Add($"{slot.LEDMode}");
			}

			results.Add($"{receiver.OLEDTimeout.DimAfter}");
			results.Add($"{receiver.OLEDTimeout.OledMode}");

			// If GPIO is null, the comparison with a null count is false and no pin lines are
			// written.
			for (int pin = 0; pin < receiver.GPIO?.Pins.Count; pin++)
			{
				results.Add($"{receiver.GPIO.Pins[pin].Enabled}");
			}

			try
			{
				// A write failure is logged, with no message to the user, and passed on so that
				// SavePresetToDisk reports no save.
				System.IO.File.WriteAllLines(fileName, results);

				// The confirmation is shown only after WriteAllLines returns without throwing.
				MessageDialog.ShowInfo(
												 "NOTIFICATION",
												 GUI.Utilities.Help.GetUIString("FILE_SAVE_PRESET_TO_DISK_MESSSAGE", fileName),
												 this._currentWindow,
												 MessageBoxButton.OK);
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				throw;
			}
		}

		public override ICommand Diagnostics
		{
			get
			{
				return new RelayCommand(e =>
				{
					// No existence check is made here, so every run opens a new diagnostics
					// window.
					Dialog10Diagnostisc view = new Dialog10Diagnostisc() { Owner = this._currentWindow };
					var vm = new Dialog10DiagnosticsVM(view, this.Receivers[this.CurrentIndexTab]);
					view.DataContext = vm;
					e = view.ShowDialog();
				});
			}
		}

		public ICommand UpdateFirmwareD10Master
		{
			get
			{
				return new RelayCommand(e =>
				{
					var view = new LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware.UpgradeHub() { Owner = _currentWindow };
					// Opens the upgrade hub for the receiver master firmware type, with online
					// state taken from the current receiver.
					var vm = new D10UpgradeHubVM(view, (int)D10FirmwareType.D10RXMSTER_FIRMWARE_TYPE, Receivers[CurrentIndexTab].IsOnline);
					view.DataContext = vm;
					e = view.ShowDialog();
				});
			}
		}

		public ICommand ClickAutoScan
		{
			get
			{
				return new RelayCommand(e =>
				{
					if (GUI.Utilities.Help.CheckWindowExistence<LorneDex.WS800.GUI.View.Settings.AutoScan>()) return;

					var autoScanView = new LorneDex.WS800.GUI.View.Settings.AutoScan();
					// This view model closes its view through a Close event, not ClosingRequest.
					var autoScanVM = new D10AutoScanVM(this.Receivers[this.CurrentIndexTab]);
					autoScanVM.Close += (s, arg) => autoScanView.Close();
					autoScanView.DataContext = autoScanVM;
					autoScanView.Owner = this._currentWindow;
					e = autoScanView.ShowDialog();
				});
			}
		}

		public ICommand UpdateFirmwareSTUSB
		{
			get
			{
				return new RelayCommand(e =>
				{
					var view = new LorneDex.WS800.GUI.View.UpdateWizardRenlato.UpgradeFirmware.UpgradeHub() { Owner = _currentWindow };
					// Uses the same upgrade hub as UpdateFirmwareD10Master, but with the
					// controller firmware type.
					var vm = new D10UpgradeHubVM(view, (int)D10FirmwareType.D10CONTROLLER_FIRMWARE_TYPE, Receivers[CurrentIndexTab].IsOnline);
					view.DataContext = vm;
					e = view.ShowDialog();
				});
			}
		}

		public override ICommand ClickChannelMode
		{
			get
			{
				return new RelayCommand(e =>
				{
					var channelModeView = new LorneDex.WS800.GUI.View.Settings.ChannelMode();
					var channelModeVM = new Dialog10ChannelModeVM(channelModeView, Receivers[_currentIndexTab]);
					channelModeView.DataContext = channelModeVM;
					channelModeView.Owner = this._currentWindow;
					e = channelModeView.ShowDialog();
				}, _ =>
				{
					try
					{
						return Version.Parse(Receivers[_currentIndexTab]?.RXCards[0]?.FrFirmwareVersion) >= Version.Parse("1.2.3");
					}
					catch (Exception)
					{
						return false;
					}
				});
			}
		}
		#endregion


		#region Private field

		/// <summary>
		/// These fields hold the last RF scan's state for as long as this window view model lives.
		/// ClickRF fills them on closing and reads them on the next opening.
		/// </summary>
		private Dialog10RFScanVM _rfScanVm;
		private ObservableCollection<RFDataModel> _rFChannelData;
		private int _rfScanSlot;
		private string _recallText;
		private ObservableCollection<RFScanVM.ColorState> _marker;
		private int _fade;

		#endregion
	}
}
