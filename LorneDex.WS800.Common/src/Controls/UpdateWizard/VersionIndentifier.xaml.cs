/*
 * Holds a current and a latest version string plus a NeedToUpdate flag as dependency properties
 * for its XAML to bind. It has no callbacks or logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.UpdateWizard;

public partial class VersionIndentifier : UserControl
{
    public static readonly DependencyProperty CurrentProperty = DependencyProperty.Register("Current", typeof(string), typeof(VersionIndentifier));

    public static readonly DependencyProperty LatestProperty = DependencyProperty.Register("Latest", typeof(string), typeof(VersionIndentifier));

    /// <summary>
    /// NeedToUpdate is nullable, so besides true and false it can be null when no comparison result
    /// is known.
    /// </summary>
    public static readonly DependencyProperty NeedToUpdateProperty = DependencyProperty.Register("NeedToUpdate", typeof(bool?), typeof(VersionIndentifier));

    public string Current
    {
        get { return (string)GetValue(CurrentProperty); }
        set { SetValue(CurrentProperty, value); }
    }

    public string Latest
    {
        get { return (string)GetValue(LatestProperty); }
        set { SetValue(LatestProperty, value); }
    }

    public bool? NeedToUpdate
    {
        get { return (bool?)GetValue(NeedToUpdateProperty); }
        set { SetValue(NeedToUpdateProperty, value); }
    }

    public VersionIndentifier()
    {
        InitializeComponent();
    }
}
