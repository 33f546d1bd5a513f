/*
 * Draws one RF channel level and leaves a fading trace each time SignalA falls. RFData chooses the
 * channel's brush through FindColor, and the brush is published through the notifying Color
 * property. Each SignalA value passes SignalACoerceValue first and then SignalAPropertyChanged. A
 * value of -1000 clears every trace and resets both peaks. A drop clones animationGrid, tags the
 * copy with the old level and hands it to StartAnimation, which flashes the copy from red to blue,
 * fades it over FadeTimeout seconds and then removes it. _fadingCopies records the copies still in
 * mainGrid so that a reset can remove them.
 */
using LorneDex.WS800.Model.RF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;

namespace LorneDex.WS800.Common.Controls.RF;

public partial class RFRenlatoUC : UserControl, INotifyPropertyChanged
{
    public static readonly DependencyProperty RFDataProperty =
      DependencyProperty.Register("RFData", typeof(RFDataModel), typeof(RFRenlatoUC), new PropertyMetadata(RFDataChangedCallback));

    public static readonly DependencyProperty SignalAProperty =
      DependencyProperty.Register("SignalA", typeof(double), typeof(RFRenlatoUC), new PropertyMetadata(60.0, SignalAPropertyChanged, SignalACoerceValue));

    public static readonly DependencyProperty MarkerProperty =
      DependencyProperty.Register("Marker", typeof(bool), typeof(RFRenlatoUC), new PropertyMetadata(MarkerPropertyChanged));

    public static readonly DependencyProperty FadeTimeoutProperty =
      DependencyProperty.Register("FadeTimeout", typeof(int), typeof(RFRenlatoUC), new PropertyMetadata(FadeTimeoutPropertyChanged));

    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(RFRenlatoUC));

    /// <summary>
    /// Holds the live traces, keyed by their grid, each with the opacity animation that will remove
    /// it. StartAnimation adds entries, and they are dropped when that animation completes or when
    /// a -1000 reset clears them.
    /// </summary>
    private readonly Dictionary<Grid, AnimationTimeline> _fadingCopies = new();

    private Brush _color;
    /// <summary>
    /// Both peaks start at -1, and a -1000 reset sets both to 0. After that PeekA only rises with
    /// SignalA, and nothing in this class raises PeekB.
    /// </summary>
    private double _peekA = -1;
    private double _peekB = -1;
    private string _toolTip;

    /// <summary>
    /// These brushes are static, so every instance uses the brushes loaded by the most recently
    /// constructed control.
    /// </summary>
    private static Brush _transparent;
    private static Brush _red;
    private static Brush _blue;

    public RFDataModel RFData
    {
        get { return (RFDataModel)GetValue(RFDataProperty); }
        set { SetValue(RFDataProperty, value); }
    }

    private static void RFDataChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var uc = d as RFRenlatoUC;
        var data = e.NewValue as RFDataModel;
        // A null RFData gives the transparent brush. Otherwise the colour follows the channel
        // number, and a channel missing from the reference table is also transparent.
        uc.Color = data == null ? _transparent : FindColor(data.ChannelNumber);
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
        var uc = d as RFRenlatoUC;
        var newValue = (double)e.NewValue;

        // -1000 is the reset value. Its clean-up has already run in SignalACoerceValue, so no peak
        // or trace is recorded for it.
        if (newValue == -1000.0)
        {
            return;
        }

        // This is a peak hold: PeekA only grows, so the sequence 40, 70, 55 leaves PeekA at 70.
        if (uc.PeekA < newValue)
        {
            uc.PeekA = newValue;
        }

        try
        {
            // Only a fall leaves a trace. Going from 80 to 50 clones animationGrid and tags the
            // copy with 80, while a rise adds nothing. A step up from -1000 is a rise, so it adds
            // nothing either.
            if ((double)e.NewValue < (double)e.OldValue)
            {
                uc.StartAnimation(CloneGrid(uc.animationGrid), e.OldValue);
            }
        }
        catch (Exception ex)
        {
            // Failures while cloning or animating are only written to the console, so the property
            // change itself still completes.
            Console.WriteLine(ex);
        }
    }

    private void StartAnimation(Grid grid, object value)
    {
        if (grid == null)
        {
            return;
        }

        // Tag keeps the old signal level together with the copy.
        grid.Tag = value;
        // Opacity falls to 0 over FadeTimeout seconds. With the int default of 0, the fade ends at
        // once.
        var animation = new DoubleAnimation(0, TimeSpan.FromSeconds(FadeTimeout));
        animation.Completed += (s,
                                e) =>
        {
            Console.WriteLine("completed");
            // On completion the copy is removed from both mainGrid and _fadingCopies, so neither
            // keeps growing while the signal keeps falling.
            mainGrid.Children.Remove(grid);

            Console.WriteLine(mainGrid.Children.Count);
            _fadingCopies.Remove(grid);
            grid = null;
            UpdateLayout();
        };

        // The flash runs first: the copy's inner background goes from red to blue in 0.6 s, and
        // only the completion of that flash starts the fade. With FadeTimeout set to 3, a copy
        // lasts about 3.6 s.
        var colorAnimation = new ColorAnimation
        {
            From = Colors.Red,
            To = Colors.Blue,
            Duration = TimeSpan.FromSeconds(0.6)
        };
        colorAnimation.Completed += (s,
                                     e) =>
        {
            grid.BeginAnimation(OpacityProperty, animation);
        };

        grid.Opacity = 1;
        _fadingCopies.Add(grid, animation);
        // Index 0 places the copy first in mainGrid, so children added later draw over it.
        mainGrid.Children.Insert(0, grid);
        // The next line needs the copy's first child to be a Grid whose Background is a
        // SolidColorBrush. Otherwise the cast or the colour animation throws, and the exception is
        // caught in SignalAPropertyChanged.
        Console.WriteLine("start");
        (grid.Children[0] as Grid).Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
    }

    private static object SignalACoerceValue(DependencyObject d, object baseValue)
    {
        var uc = d as RFRenlatoUC;
        var value = (double)baseValue;

        // This runs before SignalAPropertyChanged. For -1000 it removes every trace still in
        // mainGrid, empties _fadingCopies, sets both peaks to 0 and then lets -1000 through
        // unchanged. Any other value passes through as it is.
        if (value == -1000.0)
        {
            try
            {
                foreach (var sb in uc._fadingCopies)
                {
                    uc.mainGrid.Children.Remove(sb.Key);
                }

                uc._fadingCopies.Clear();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            uc.PeekA = uc.PeekB = 0;
            return value;
        }

        return baseValue;
    }

    public bool Marker
    {
        get { return (bool)GetValue(MarkerProperty); }
        set { SetValue(MarkerProperty, value); }
    }

    /// <summary>
    /// Marker changes are only logged; nothing drawn in this class depends on them.
    /// </summary>
    private static void MarkerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        Console.WriteLine("marker changed: " + e.NewValue);
    }

    public int FadeTimeout
    {
        get { return (int)GetValue(FadeTimeoutProperty); }
        set { SetValue(FadeTimeoutProperty, value); }
    }

    private static void FadeTimeoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var uc = d as RFRenlatoUC;

        var newValue = (int)e.NewValue;
        try
        {
            // Changing FadeTimeout removes every child of mainGrid except the last one. With no
            // children the count becomes -1, and the resulting exception is only logged.
            uc.mainGrid.Children.RemoveRange(0, uc.mainGrid.Children.Count - 1);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// Color is a plain notifying property rather than a dependency property, and in this class it
    /// is set only by RFDataChangedCallback.
    /// </summary>
    public Brush Color
    {
        get { return _color; }
        set
        {
            _color = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// RenlatoRFReferences maps a channel number to a range key, and ChannelColors maps that key to
    /// a colour string that BrushConverter parses. A new brush is built on each call.
    /// </summary>
    private static Brush FindColor(int channelNumber)
    {
        if (!RenlatoRFReferences.GetTable().ContainsKey(channelNumber))
        {
            return _transparent;
        }

        var range = RenlatoRFReferences.GetTable()[channelNumber];
        return (Brush)new BrushConverter().ConvertFromString(RenlatoRFReferences.ChannelColors[range]);
    }

    public bool IsSelected
    {
        get { return (bool)GetValue(IsSelectedProperty); }
        set { SetValue(IsSelectedProperty, value); }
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

    public RFRenlatoUC()
    {
        InitializeComponent();
        // FindResource throws when a key is missing, so the resources transparent,
        // interferenceHatch and interferenceHatchBlue must exist. Each new instance overwrites the
        // static brushes.
        _transparent = (Brush)FindResource("transparent");
        _red = (Brush)FindResource("interferenceHatch");
        _blue = (Brush)FindResource("interferenceHatchBlue");
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Deep-copies the grid by saving it to XAML text and loading it back, which produces a
    /// separate element tree that can sit in mainGrid beside the original. XamlWriter stores
    /// current values, not bindings, so the copy does not follow later changes.
    /// </summary>
    private static Grid CloneGrid(Grid grid)
    {
        return (Grid)XamlReader.Load(XmlReader.Create(new StringReader(XamlWriter.Save(grid))));
    }
}
