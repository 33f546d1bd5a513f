/*
 * A battery control with two integer properties, CurrentLevel and RuntimeHour. Changing
 * CurrentLevel runs PropertyChangedCallback, which hands the new value to UpdateResourceColor.
 * That method replaces the "BatteryBackground" entry in the control's own Resources with one of
 * three brushes. RuntimeHour has no callback and is only stored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorneDex.WS800.Common.Controls.Battery
{
    public partial class Battery : UserControl
    {
        /// <summary>
        /// No default value is given, so the default is 0. The callback runs only when the value
        /// actually changes, so "BatteryBackground" is not replaced until CurrentLevel is set to
        /// something other than its current value.
        /// </summary>
        public static readonly DependencyProperty CurrentLevelProperty = DependencyProperty.Register(
                                                                             "CurrentLevel",
                                                                             typeof(int),
                                                                             typeof(Battery),
                                                                             new PropertyMetadata(PropertyChangedCallback));

        public static readonly DependencyProperty RuntimeHourProperty = DependencyProperty.Register(
                                                                            "RuntimeHour",
                                                                            typeof(int),
                                                                            typeof(Battery));

        public Battery()
        {
            InitializeComponent();
        }

        public int CurrentLevel
        {
            get => (int) GetValue(CurrentLevelProperty);
            set => SetValue(CurrentLevelProperty, value);
        }

        public static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var battery = d as Battery;
            // A NewValue that is not an int yields 0, which selects the critical brush.
            var value   = (e.NewValue as int?).GetValueOrDefault();

            battery.UpdateResourceColor(value);
        }

        /// <summary>
        /// Each control creates its three brushes once and reuses them on every change.
        /// </summary>
        readonly SolidColorBrush critical = new SolidColorBrush(Colors.Red);
        readonly SolidColorBrush low      = new SolidColorBrush(Colors.YellowGreen);
        readonly SolidColorBrush normal   = new SolidColorBrush(Colors.Green);

        private void UpdateResourceColor(int value)
        {
            // Above 50 is normal; 26 to 50 is low; 25 or less, negatives included, is critical. So
            // 50 maps to low and 25 maps to critical.
            if (value > 50)
                Resources["BatteryBackground"] = normal;
            else if (value > 25)
                Resources["BatteryBackground"] = low;
            else
                Resources["BatteryBackground"] = critical;
        }

        public int RuntimeHour
        {
            get => (int) GetValue(RuntimeHourProperty);
            set => SetValue(RuntimeHourProperty, value);
        }
    }
}
