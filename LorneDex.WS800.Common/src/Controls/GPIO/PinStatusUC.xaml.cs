/*
 * Displays pin states in a user control whose PinsState dependency property holds a collection of
 * GPIO pin setups, bindable from XAML.
 */
using LorneDex.WS800.Model.ModelVO;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.GPIO
{
  	/// <summary>
	/// PinStatusUC.xaml 的交互逻辑
    /// </summary>
    public partial class PinStatusUC : UserControl
    {
        public PinStatusUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The change callback runs each time PinsState gets a new value, such as when a new
        /// collection is assigned. It does not run when items are added to or removed from the same
        /// collection.
        /// </summary>
        public static readonly DependencyProperty PinsStateProperty = DependencyProperty.Register("PinsState", typeof(ObservableCollection<GPIOSetupVO>), typeof(PinStatusUC), new FrameworkPropertyMetadata(new PropertyChangedCallback(PinsDataChange), null));

        public ObservableCollection<GPIOSetupVO> PinsState
        {
            get => (ObservableCollection<GPIOSetupVO>)GetValue(PinsStateProperty);
            set => SetValue(PinsStateProperty, value);
        }

        public static void PinsDataChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is "this" object
            // e.NewValue is PinsData
            try
            {
                ObservableCollection<GPIOSetupVO> pinsData = e.NewValue as ObservableCollection<GPIOSetupVO>;
            }
            catch (Exception ex)
            {

            }
        }
    }
}
