/*
 * Colours the current-version badge by comparing CurrentVersion with LatestVersion. Both
 * properties share VersionChangedCallback, which rereads both values on every change. It sets the
 * background of current and the foreground of currentText from the control's resources: NA for an
 * unavailable value, NOK when the current version is behind or unreadable, and OK otherwise.
 * Values in day-month-year form compare as dates; all other values go through CompareVersions.
 */
using log4net;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorneDex.WS800.Common.Controls.UpdateWizard;

/// <summary>
/// Логика взаимодействия для VersionUc.xaml
/// </summary>
public partial class VersionUC : UserControl
{
    public static readonly DependencyProperty CurrentVersionProperty = DependencyProperty.Register("CurrentVersion",
                                                                                                   typeof(string),
                                                                                                   typeof(VersionUC),
                                                                                                   new PropertyMetadata(VersionChangedCallback));

    public static readonly DependencyProperty LatestVersionProperty = DependencyProperty.Register("LatestVersion",
                                                                                                  typeof(string),
                                                                                                  typeof(VersionUC),
                                                                                                  new PropertyMetadata(VersionChangedCallback));

    public string CurrentVersion
    {
        get { return (string)GetValue(CurrentVersionProperty); }
        set { SetValue(CurrentVersionProperty, value); }
    }

    public string LatestVersion
    {
        get { return (string)GetValue(LatestVersionProperty); }
        set { SetValue(LatestVersionProperty, value); }
    }

    public VersionUC()
    {
        InitializeComponent();
    }

    private static void VersionChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The pattern is unanchored: one or two digits, a dash, one or two digits, a dash and four
        // digits, found anywhere in the text.
        string regex = "\\d{1,2}-\\d{1,2}-\\d{4}";
        VersionUC versionUC = d as VersionUC;
        string currVersion = versionUC.CurrentVersion;
        string latVersion = versionUC.LatestVersion;

        // N/A in either value takes priority over every other rule and uses plain black text.
        if (currVersion == "N/A" || latVersion == "N/A")
        {
            versionUC.current.Background = (Brush)versionUC.Resources["NA"];
            versionUC.currentText.Foreground = new SolidColorBrush(Colors.Black);
            return;
        }
        // While only one property has been set, the other is null, so the badge shows NOK until
        // both values arrive. A current value of 0.0, or any letter in either string, also counts
        // as not up to date.
        if (currVersion == null || latVersion == null || currVersion.Equals("0.0") ||
            Regex.IsMatch(currVersion, "[a-zA-Z]") ||
            Regex.IsMatch(latVersion, "[a-zA-Z]"))
        {
            versionUC.current.Background = (Brush)versionUC.Resources["NOK"];
            versionUC.currentText.Foreground = (Brush)versionUC.Resources["NOKFont"];
        }
        else if
          (Regex.IsMatch(currVersion, regex))
        {
            DateTime currDate;
            // Only the current value is checked against the pattern. A failed parse leaves
            // DateTime.MinValue, so a latest value that is not a date makes the current one
            // compare as newer and gives OK. The null format provider means the current culture is
            // used.
            DateTime.TryParseExact(currVersion, "d-M-yyyy", null, DateTimeStyles.None, out currDate);

            DateTime latDate;
            DateTime.TryParseExact(latVersion, "d-M-yyyy", null, DateTimeStyles.None, out latDate);

            if (currDate.CompareTo(latDate) < 0)
            {
                versionUC.current.Background = (Brush)versionUC.Resources["NOK"];
                versionUC.currentText.Foreground = (Brush)versionUC.Resources["NOKFont"];
            }
            else
            {
                versionUC.current.Background = (Brush)versionUC.Resources["OK"];
                versionUC.currentText.Foreground = (Brush)versionUC.Resources["OKFont"];
            }
        }
        else if (CompareVersions(currVersion, latVersion) < 0)
        {
            // Other values compare as version numbers, or as strings when either does not parse:
            // a current of "2.3" against a latest of "2.4" gives NOK.
            versionUC.current.Background = (Brush)versionUC.Resources["NOK"];
            versionUC.currentText.Foreground = (Brush)versionUC.Resources["NOKFont"];
        }
        else
        {
            versionUC.current.Background = (Brush)versionUC.Resources["OK"];
            versionUC.currentText.Foreground = (Brush)versionUC.Resources["OKFont"];
        }
    }

    /// <summary>
    /// Version.TryParse needs two to four numeric parts, so 10.0 against 9.0 compares numerically
    /// and gives OK. By contrast, 2 against 10.0 falls back to culture string comparison, where 2
    /// sorts after 10.0 and also gives OK.
    /// </summary>
    private static int CompareVersions(string a, string b)
    {
        Version va, vb;
        if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
            return va.CompareTo(vb);
        return a.CompareTo(b);
    }
}
