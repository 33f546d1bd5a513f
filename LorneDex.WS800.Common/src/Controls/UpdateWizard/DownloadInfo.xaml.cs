/*
 * Shows one firmware download entry and turns a command from its XAML into a bubbling
 * CheckedChanged routed event. This lets an ancestor react to any entry without holding a
 * reference to each one.
 */
using LorneDex.WS800.Common.MVVM;
using LorneDex.WS800.Model.Update;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LorneDex.WS800.Common.Controls.UpdateWizard;

public partial class DownloadInfo : UserControl
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DownloadInfo));

    /// <summary>
    /// UpToDated is nullable, so besides true and false it can stay null when the state is not
    /// known.
    /// </summary>
    public static readonly DependencyProperty UpToDatedProperty = DependencyProperty.Register("UpToDated", typeof(bool?), typeof(DownloadInfo));

    public static readonly DependencyProperty FirmwareInfoProperty = DependencyProperty.Register("FirmwareInfo", typeof(DownloadFWInfo), typeof(DownloadInfo));

    /// <summary>
    /// Bubble routing sends the event from this control up through its ancestors until a handler
    /// marks it handled.
    /// </summary>
    public static readonly RoutedEvent CheckedChangedEvent = EventManager.RegisterRoutedEvent("CheckedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DownloadInfo));

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    public bool? UpToDated
    {
        get { return (bool?)GetValue(UpToDatedProperty); }
        set { SetValue(UpToDatedProperty, value); }
    }

    public DownloadFWInfo FirmwareInfo
    {
        get { return (DownloadFWInfo)GetValue(FirmwareInfoProperty); }
        set { SetValue(FirmwareInfoProperty, value); }
    }

    public event RoutedEventHandler CheckedChanged
    {
        add { AddHandler(CheckedChangedEvent, value); }
        remove { RemoveHandler(CheckedChangedEvent, value); }
    }

    /// <summary>
    /// Each read of CheckedCommand builds a new RelayCommand. Running it raises CheckedChanged with
    /// this control as the source, whatever parameter is passed.
    /// </summary>
    public ICommand CheckedCommand => new RelayCommand(_ =>
                                                               {
                                                                   RaiseEvent(new RoutedEventArgs(CheckedChangedEvent));
                                                               });

    public DownloadInfo()
    {
        InitializeComponent();
    }
}
