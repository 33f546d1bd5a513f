using LorneDex.WS800.Model.Slot;
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.RF;

/// <summary>
/// Логика взаимодействия для RF.xaml
/// </summary>
public partial class RF : UserControl
{
    /// <summary>
    /// No default and no callback, so Channel is null until set, and changing it runs no code here.
    /// </summary>
    public static readonly DependencyProperty ChannelProperty =
      DependencyProperty.Register("Channel", typeof(Channel), typeof(RF));

    public RF()
    {
        InitializeComponent();
    }

    public Channel Channel
    {
        get { return (Channel)GetValue(ChannelProperty); }
        set { SetValue(ChannelProperty, value); }
    }
}
