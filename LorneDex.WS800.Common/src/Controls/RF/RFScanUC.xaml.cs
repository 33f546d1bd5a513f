/*
 * Shows two scanned RF levels, SignalA and SignalB, and keeps a peak for each in PeekA and PeekB,
 * which raise PropertyChanged for bindings. Each set passes a coerce callback first: -1000 on
 * either signal resets both peaks to 0 and is stored as 0.0. The change callbacks then only ever
 * raise a peak, so each peak holds the highest value seen since the last reset.
 */
using LorneDex.WS800.Model.RF;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.RF;

public partial class RFScanUC : UserControl, INotifyPropertyChanged
{
    public static readonly DependencyProperty RFDataProperty =
      DependencyProperty.Register("RFData", typeof(RFDataModel), typeof(RFScanUC));

    public static readonly DependencyProperty SignalAProperty =
      DependencyProperty.Register("SignalA", typeof(double), typeof(RFScanUC), new PropertyMetadata(60.0, SignalAPropertyChanged, SignalACoerceValue));

    public static readonly DependencyProperty IsSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(RFScanUC));

    public static readonly DependencyProperty SignalBProperty =
      DependencyProperty.Register("SignalB", typeof(double), typeof(RFScanUC), new PropertyMetadata(50.0, SignalBPropertyChanged, SignalBCoerceValue));

    /// <summary>
    /// The peaks start at -1. The defaults of 60 and 50 do not fire the change callbacks, so the
    /// peaks stay at -1 until a signal is first set.
    /// </summary>
    private double _peekA = -1;
    private double _peekB = -1;
    private string _toolTip;

    public RFDataModel RFData
    {
        get { return (RFDataModel)GetValue(RFDataProperty); }
        set { SetValue(RFDataProperty, value); }
    }

    /// <summary>
    /// RF Signal A (used when scanning, 0-100)
    /// </summary>
    public double SignalA
    {
        get { return (double)GetValue(SignalAProperty); }
        set { SetValue(SignalAProperty, value); }
    }

    private static void SignalAPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var uc = d as RFScanUC;
        var newValue = (double)e.NewValue;

        // For example, the values 20, 65, 40 leave PeekA at 65, and a value equal to the peak
        // changes nothing.
        if (newValue > uc.PeekA)
        {
            uc.PeekA = newValue;
        }
    }

    private static object SignalACoerceValue(DependencyObject d, object baseValue)
    {
        var uc = d as RFScanUC;
        var value = (double)baseValue;

        // Because -1000 becomes 0.0, the change callback that follows sees 0 and cannot lift the
        // freshly reset peak. If SignalA was already 0, the peaks are still reset but no change
        // callback runs.
        if (value == -1000.0)
        {
            uc.PeekA = uc.PeekB = 0;
            return 0.0;
        }

        return baseValue;
    }

    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
    }

    public double SignalB
    {
        get { return (double)GetValue(SignalBProperty); }
        set { SetValue(SignalBProperty, value); }
    }

    private static void SignalBPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var uc = d as RFScanUC;
        var newValue = (double)e.NewValue;

        if (newValue > uc.PeekB)
        {
            uc.PeekB = newValue;
        }
    }

    private static object SignalBCoerceValue(DependencyObject d, object baseValue)
    {
        var uc = d as RFScanUC;
        var value = (double)baseValue;

        // This also resets both peaks, so a -1000 on either signal starts a fresh peak hold for A
        // and for B.
        if (value == -1000.0)
        {
            uc.PeekA = uc.PeekB = 0;
            return 0.0;
        }

        return baseValue;
    }

    public double PeekA
    {
        get { return _peekA; }
        set
        {
            _peekA = value;
            OnPropertyChanged();
        }
    }

    public double PeekB
    {
        get { return _peekB; }
        set
        {
            _peekB = value;
            OnPropertyChanged();
        }
    }

    public string ToolTipString
    {
        get { return _toolTip; }
        set
        {
            _toolTip = value;
            OnPropertyChanged();
        }
    }

    public RFScanUC()
    {
        InitializeComponent();
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
