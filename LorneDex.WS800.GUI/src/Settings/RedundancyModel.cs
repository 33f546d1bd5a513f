using System;
using LorneDex.WS800.Common.MVVM;

namespace LorneDex.WS800.GUI.ViewModel.Settings
{
	/// <summary>
	/// A flag paired with two slot numbers. Only Value raises change notifications.
	/// </summary>
	public class RedundancyModel : ViewModelBase, IDisposable
	{
		private bool _value;

		public bool Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
				OnPropertyChanged("Value");
			}
		}

		public int Slot1 { get; set; }

		public int Slot2 { get; set; }

		/// <summary>
		/// Holds nothing to release: the dialog keeps using the pair after RedundancyVM disposes it.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
