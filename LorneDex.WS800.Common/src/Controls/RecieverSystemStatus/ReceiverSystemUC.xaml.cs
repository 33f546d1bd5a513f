/*
 * Displays one receiver's status and name for its XAML to bind. Both are plain dependency
 * properties with defaults and no callbacks.
 */
using LorneDex.WS800.Model.SystemStatus;
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.RecieverSystemStatus;

/// <summary>
/// Логика взаимодействия для ReceiverSystemUC.xaml
/// </summary>
public partial class ReceiverSystemUC : UserControl
{
    /// <summary>
    /// The default ReceiverSystemStatus is created once, when the property is registered, so every
    /// control that never sets SystemStatus shows that same instance.
    /// </summary>
    public static readonly DependencyProperty SystemStatusProperty =
      DependencyProperty.Register("SystemStatus", typeof(ReceiverSystemStatus), typeof(ReceiverSystemUC), new PropertyMetadata(new ReceiverSystemStatus()));

    public static readonly DependencyProperty ReceiverNameProperty =
      DependencyProperty.Register("ReceiverName", typeof(string), typeof(ReceiverSystemUC), new PropertyMetadata("Receiver 1"));

    public ReceiverSystemStatus SystemStatus
    {
        get { return (ReceiverSystemStatus)GetValue(SystemStatusProperty); }
        set { SetValue(SystemStatusProperty, value); }
    }

    public string ReceiverName
    {
        get { return (string)GetValue(ReceiverNameProperty); }
        set { SetValue(ReceiverNameProperty, value); }
    }

    public ReceiverSystemUC()
    {
        InitializeComponent();
    }
}
