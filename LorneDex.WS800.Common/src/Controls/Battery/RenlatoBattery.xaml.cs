/*
 * A battery control with only CurrentLevel. Each change to CurrentLevel replaces the
 * "BatteryBackground" resource with a red, yellow-green or green brush through the same callback
 * and thresholds as Battery. The default of 0 does not run the callback, so the brush stays unset
 * until the level first changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorneDex.WS800.Common.Controls.Battery
{
    /// <summary>
    /// Interaction logic for RenlatoBattery.xaml
    /// </summary>
    public partial class RenlatoBattery : UserControl
    {
        public static readonly DependencyProperty CurrentLevelProperty = DependencyProperty.Register(
            "CurrentLevel",
            typeof(int),
            typeof(RenlatoBattery),
            new PropertyMetadata(PropertyChangedCallback));

        public RenlatoBattery()
        {
            InitializeComponent();
        }

        public int CurrentLevel
        {
            get => (int)GetValue(CurrentLevelProperty);
            set => SetValue(CurrentLevelProperty, value);
        }

        public static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var renlatoBattery = d as RenlatoBattery;
            // A value that is not an int becomes 0, which picks the red brush.
            var value = (e.NewValue as int?).GetValueOrDefault();

            renlatoBattery.UpdateResourceColor(value);
        }

        readonly SolidColorBrush critical = new SolidColorBrush(Colors.Red);
        readonly SolidColorBrush low      = new SolidColorBrush(Colors.YellowGreen);
        readonly SolidColorBrush normal   = new SolidColorBrush(Colors.Green);

        private void UpdateResourceColor(int value)
        {
            // More than 50 gives green, 26 to 50 yellow-green, and 25 or below red.
            if (value > 50)
                Resources["BatteryBackground"] = normal;
            else if (value > 25)
                Resources["BatteryBackground"] = low;
            else
                Resources["BatteryBackground"] = critical;
        }
    }
}
