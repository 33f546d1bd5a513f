/*
 * Edits a dotted address in four text boxes, txtA to txtD. Setting Address splits it into the
 * boxes. Each key release in a box rebuilds Address from all four boxes, which runs the split
 * again and writes the same parts back. The key-down handler lets only digit keys reach a box. A
 * period, or a third character, moves focus to the next box, and a value above 255 is replaced by
 * 255.
 */
using LorneDex.WS800.Common.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorneDex.WS800.Common.Controls.IPAddress
{
	/// <summary>
	/// Interaction logic for IPAddressUc.xaml
	/// </summary>
	public partial class IPAddressUc : UserControl
	{
		public static readonly DependencyProperty AddressProperty =
			DependencyProperty.Register("Address", typeof(string), typeof(IPAddressUc),
										new PropertyMetadata(OnAddressChanged));

		public string Address
		{
			get { return (string)GetValue(AddressProperty); }
			set { SetValue(AddressProperty, value); }
		}

		private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var uc = (IPAddressUc)d;
			// Boxes with no matching part are left empty. With a limit of
			// 4, any extra dots stay in the last part.
			uc.Address = (string)e.NewValue;
			// Splitting an empty string gives one empty element, so splits[0] always exists;
			// "10.0.1" fills A to C and leaves D empty.
			var splits = (uc.Address ?? "").Split(new char[] { '.' }, 4);
			uc.txtA.Text = splits[0];
			uc.txtB.Text = splits.Length > 1 ? splits[1] : "";
			uc.txtC.Text = splits.Length > 2 ? splits[2] : "";
			uc.txtD.Text = splits.Length > 3 ? splits[3] : "";
		}
		
		public IPAddressUc()
		{
			InitializeComponent();
		}

		private void txt_KeyUp(object sender, KeyEventArgs e)
		{
			var txt = sender as TextBox;
			// Tab returns early, so moving between boxes does not rebuild Address.
			if (e.Key == Key.Tab)
				return;
			else if (CheckData(txt.Text))
			{
				MessageBox.Show(txt.Text + " " + ConverterHelper.GetUIString("INVALID_IP_ADDRESS"), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				txt.Text = "255";
			}
			else if (CheckDataLength(txt.Text))
				GoToNextTextBox();

			// Empty boxes still add their dots, e.g. "192.168.." when only A and B hold text.
			this.Address = txtA.Text+ "." + txtB.Text + "." + txtC.Text + "." + txtD.Text;
		}

		private bool CheckDataLength(string text)
		{
			return text.Length == 3;
		}

		private bool CheckData(string text)
		{
			// Text that does not parse leaves value at 0, so only numbers above 255 return true:
			// "300" is true, "" and "25" are false.
			int value = 0;
			if (!text.Equals("")) 
			{
				try
				{
					value = int.Parse(text);
				}
				catch (Exception) { }
			}

			return value > 255;
		}

		/// <summary>
		/// txtD has no next box, so focus stays there.
		/// </summary>
		private void GoToNextTextBox()
		{
			if (txtA.IsFocused)
			{
				this.txtB.Focus();
				this.txtB.SelectAll();
			}
			else if (txtB.IsFocused)
			{
				this.txtC.Focus();
				this.txtC.SelectAll();
			}
			else if (txtC.IsFocused)
			{
				this.txtD.Focus();
				this.txtD.SelectAll();
			}
		}

		private void txt_KeyDown(object sender, KeyEventArgs e)
		{
			// Any key pressed while Shift is held is swallowed, which blocks shifted characters.
			if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
			{
				e.Handled = true;
				return;
			}
			TextBox txt = sender as TextBox;
			switch (e.Key)
			{
				case Key.OemPeriod:
				// A period moves on only when nothing is selected, and it is never typed into the
				// box.
				case Key.Decimal: if (txt.SelectedText.Equals(""))
					{
						GoToNextTextBox();
					}
					e.Handled = true;
					return;
				case Key.Tab: return;
			}
			// Keys outside the two digit ranges are marked handled and never reach the box.
			if (!(e.Key >= Key.D0 && e.Key <= Key.D9) && !(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) && e.Key != Key.Tab)
			{
				e.Handled = true;
			}
		}
	}
}
