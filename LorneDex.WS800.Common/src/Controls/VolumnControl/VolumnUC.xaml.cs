/*
 * Volume control that reports user actions to its parents through three bubbling routed events.
 * The mute button raises MuteEvent and slider drags raise DragStart. Slider changes and
 * mouse-wheel steps raise ValueEvent. The wheel handler changes VolumnModel.Level directly,
 * keeping it within -100 to 0. Click-driven slider changes raise at most one event per 200 ms,
 * timed by lastTime.
 */
using LorneDex.WS800.Model.Slot;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LorneDex.WS800.Common.Controls.VolumnControl
{
	/// <summary>
	/// Interaction logic for VolumnUC.xaml
	/// </summary>
	public partial class VolumnControl : UserControl
	{
		/// <summary>
		/// Bubbling lets any containing element handle these events without holding a reference to
		/// this control.
		/// </summary>
		public static readonly RoutedEvent MuteEventHandler = EventManager.RegisterRoutedEvent("MuteEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VolumnControl));
		public event RoutedEventHandler MuteEvent
		{
			add { AddHandler(MuteEventHandler, value); }
			remove { RemoveHandler(MuteEventHandler, value); }
		}

		public static readonly RoutedEvent ValueEventHandler = EventManager.RegisterRoutedEvent("ValueEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VolumnControl));
		public event RoutedEventHandler ValueEvent
		{
			add { AddHandler(ValueEventHandler, value); }
			remove { RemoveHandler(ValueEventHandler, value); }
		}

		public static readonly RoutedEvent StartDragHandler = EventManager.RegisterRoutedEvent("DragStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(VolumnControl));
		public event RoutedEventHandler DragStart
		{
			add { AddHandler(StartDragHandler, value); }
			remove { RemoveHandler(StartDragHandler, value); }
		}
		/// <summary>
		/// The default Volumn (Level -50, Mute 1) is a single instance held in the metadata, so
		/// every control that never sets VolumnModel shares it.
		/// </summary>
		public static readonly DependencyProperty VolumnModelProperty = System.Windows.DependencyProperty.Register("VolumnModel", typeof(Volumn), typeof(VolumnControl),new System.Windows.PropertyMetadata(new Volumn() { Level = -50, Mute = 1 })
);

		public Volumn VolumnModel
		{
			get { return (Volumn)base.GetValue(VolumnModelProperty); }
			set { base.SetValue(VolumnModelProperty, value); }
		}
		/// <summary>
		/// Starts at construction, so a click change within 200 ms of creation raises no event.
		/// </summary>
		private System.DateTime lastTime = DateTime.Now;
		public VolumnControl()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(MuteEventHandler));
		}

		private void Slider_ValueChanged(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(ValueEventHandler));
		}

		private void Slider_StartDrag(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(StartDragHandler));
		}

		private void Slider_ClickValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Only changes that raise an event reset lastTime. After an event at T, a change at
			// T+150 is dropped and one at T+250 is raised.
			var ts = (DateTime.Now - lastTime).TotalMilliseconds;
			if (ts > 200)
			{
				this.lastTime = DateTime.Now;
				this.RaiseEvent(new RoutedEventArgs(ValueEventHandler));
			}
		}

		private void Slider_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var currentValue = VolumnModel.Level;
			int step = 1;

			// Shift is checked first, so Shift plus Ctrl gives a step of 2.
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				step = 2;
			}
			else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				step = 3;
			}
			// Only the sign of Delta is used. With Ctrl at Level -99, one notch down gives -102,
			// which is clamped to -100.
			var patten = e.Delta > 0 ? 1 : -1;
			var newValue = currentValue + (patten * step);
			if (newValue > 0)
			{
				newValue = 0;
			}
			else if (newValue < -100)
			{
				newValue = -100;
			}
			// At a limit, e.g. Level 0 with the wheel turned up, nothing changes and no event is
			// raised.
			if (currentValue != newValue)
			{
				VolumnModel.Level = newValue;
				this.RaiseEvent(new RoutedEventArgs(ValueEventHandler));
			}
		}

		/// <summary>
		/// Wheel turns over the surrounding grid use the same stepping as the slider.
		/// </summary>
		private void Grid_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			Slider_MouseWheel(sender, e);
		}
	}
}
