/*
 * Wraps a GPIO view in a user control whose inputs are an index, a list of slots and one selected
 * slot. All three are held as dependency properties so they can be bound from XAML.
 */
using LorneDex.WS800.Model;
using LorneDex.WS800.Model.ModelVO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Controls.GPIO
{
    /// <summary>
    /// GPIOUC.xaml 的交互逻辑
    /// </summary>
    public partial class GPIOUC : UserControl
    {
        public GPIOUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These properties are registered without metadata, so Index starts at 0 and both slot
        /// properties start as null until something sets or binds them.
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index", typeof(int), typeof(GPIOUC));
        public static readonly DependencyProperty SlotsProperty = DependencyProperty.Register("SlotSources", typeof(List<SlotVO>), typeof(GPIOUC));
        public static readonly DependencyProperty SlotProperty = DependencyProperty.Register("SlotSource", typeof(SlotVO), typeof(GPIOUC));
        public int Index
        {
            get
            {
                return (int)GetValue(IndexProperty);
            }
            set
            {
                SetValue(IndexProperty, value);
            }
        }

        public List<SlotVO> SlotSources
        {
            get
            {
                // The value is read with as, so an unset value or a value of another type comes
                // back as null rather than throwing.
                return GetValue(SlotsProperty) as List<SlotVO>;
            }
            set
            {
                SetValue(SlotsProperty, value);
            }
        }

        public SlotVO SlotSource
        {
            get
            {
                return GetValue(SlotProperty) as SlotVO;
            }
            set
            {
                SetValue(SlotProperty, value);
            }
        }
    }
}
