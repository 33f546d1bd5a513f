/*
 * Exposes a Channel model as a dependency property that the control's XAML can bind to. No change
 * callback is registered, and the constructor only loads the XAML.
 */
using LorneDex.WS800.Model.Slot;
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.RF;

/// <summary>
/// Логика взаимодействия для RF.xaml
/// </summary>
public partial class RF : UserControl
{
    public static readonly DependencyProperty ChannelProperty =
      DependencyProperty.Register("Channel", typeof(Model.Slot.Channel), typeof(RF));

    public RF()
    {
        InitializeComponent();
    }

    public Model.Slot.Channel Channel
    {
        get { return (Model.Slot.Channel)GetValue(ChannelProperty); }
        set { SetValue(ChannelProperty, value); }
    }
}
