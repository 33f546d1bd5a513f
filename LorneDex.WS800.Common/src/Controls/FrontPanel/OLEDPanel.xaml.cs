/*
 * Defines a front-panel control with four boolean button states held as dependency properties,
 * plus a converter that turns such a boolean into a green or red brush. The converter is its own
 * markup extension, so it can be placed inline in a XAML binding to colour an indicator from one
 * of those states.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace LorneDex.WS800.Common.Controls.FrontPanel
{
    /// <summary>
    /// OLEDPanel.xaml 的交互逻辑
    /// </summary>
    public partial class OLEDPanel : UserControl
    {
        public OLEDPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each button state defaults to false, so an unbound button reads as off and a converter
        /// bound to it yields the red brush.
        /// </summary>
        public static readonly DependencyProperty Btn4Property = DependencyProperty.Register("Btn4", typeof(bool),
            typeof(OLEDPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty Btn3Property = DependencyProperty.Register("Btn3", typeof(bool),
            typeof(OLEDPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty Btn2Property = DependencyProperty.Register("Btn2", typeof(bool),
            typeof(OLEDPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty Btn1Property = DependencyProperty.Register("Btn1", typeof(bool),
            typeof(OLEDPanel), new PropertyMetadata(false));

        public Boolean Btn4
        {
            get { return (bool)GetValue(Btn4Property); }
            set { SetValue(Btn4Property, value); }
        }

        public Boolean Btn3
        {
            get { return (bool)GetValue(Btn3Property); }
            set { SetValue(Btn3Property, value); }
        }
        public Boolean Btn2
        {
            get { return (bool)GetValue(Btn2Property); }
            set { SetValue(Btn2Property, value); }
        }
        public Boolean Btn1
        {
            get { return (bool)GetValue(Btn1Property); }
            set { SetValue(Btn1Property, value); }
        }
    }

    // 自定义表达是转义IValueConvert类
    public class BtnStatusConverter : MarkupExtension, IValueConverter
    {
        // 输出转换为绿色
        public SolidColorBrush OKValue { get; set; } = new SolidColorBrush(Colors.Green);
        // 输出转换为红色
        public SolidColorBrush NOKValue { get; set; } = new SolidColorBrush(Colors.Red);

        #region IValueConvert 接口方法
        /// <summary>
        /// Any value that is not a bool, null included, counts as false: true gives OKValue, while
        /// false, null or the string "true" give NOKValue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as bool?).GetValueOrDefault() ? OKValue : NOKValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because writing a value back throws
            // here.
            throw new NotImplementedException();
        }
        #endregion


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance lets the converter be written inline in a binding, with
            // OKValue and NOKValue set as attributes, instead of being declared as a resource.
            return this;
        }
    }
}
