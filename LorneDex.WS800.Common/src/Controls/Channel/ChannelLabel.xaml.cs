/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.Channel
{
	public partial class ChannelLabel : UserControl
	{
	    public ChannelLabel()
		{
			InitializeComponent();
		}
	}
}
