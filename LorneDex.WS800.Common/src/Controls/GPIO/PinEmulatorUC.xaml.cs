/*
 * Shows a collection of GPIO pin setups and lets the user change a pin's direction by
 * double-clicking that pin's button. The pin travels in the button's Tag, and the edit is made on
 * that GPIOSetupVO object itself, so the change lands in the same object held in Pins.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.ModelVO;
using log4net;

namespace LorneDex.WS800.Common.Controls.GPIO
{
    /// <summary>
    /// PinEmulatorUC.xaml 的交互逻辑
    /// </summary>
    public partial class PinEmulatorUC : UserControl
    {
        // 创建路由事件对象
        public static readonly RoutedEvent DoubleClickOnPin = EventManager.RegisterRoutedEvent("DoubleClickOnPin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PinEmulatorUC));

        public PinEmulatorUC()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty PinsProperty = DependencyProperty.Register("Pins", typeof(ObservableCollection<GPIOSetupVO>),
            typeof(PinEmulatorUC), new FrameworkPropertyMetadata(new PropertyChangedCallback(PinsDataChange), null));

        public ObservableCollection<GPIOSetupVO> Pins
        {
            get => (ObservableCollection<GPIOSetupVO>)GetValue(PinsProperty);
            set => SetValue(PinsProperty, value);
        }

        public static void PinsDataChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is DependencyObject
            // e.NewValue is PinsData
            try
            {
                // The new value is read with as, so a value that is not a GPIOSetupVO collection
                // gives null here instead of an exception.
                ObservableCollection<GPIOSetupVO> pinsdata = e.NewValue as ObservableCollection<GPIOSetupVO>;
            }
            catch (Exception ex)
            {

            }
        }

        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Expects sender to be a Button whose Tag holds the pin's GPIOSetupVO.
            GPIOSetupVO pin = (sender as Button).Tag as GPIOSetupVO;
            if (pin.Direction == Model.GPIO.PinConfigEnum.unused
                || pin.Direction == Model.GPIO.PinConfigEnum.input
                || pin.Direction == Model.GPIO.PinConfigEnum.output)
            {
                // Steps the direction through a cycle: unused becomes input, input becomes output,
                // and output becomes unused, so three double-clicks bring a pin back to where it
                // started.
                pin.Direction = pin.Direction == Model.GPIO.PinConfigEnum.unused ? Model.GPIO.PinConfigEnum.input : (pin.Direction == Model.GPIO.PinConfigEnum.input ? Model.GPIO.PinConfigEnum.output : Model.GPIO.PinConfigEnum.unused);
            }// else it's reserved and we don't change it
        }
    }
}
