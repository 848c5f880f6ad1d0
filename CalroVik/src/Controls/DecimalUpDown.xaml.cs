/*
 * Combines a text box and two buttons into a spinner for decimal values. Each button steps by one
 * unit of the last of DecimalDigits decimals and writes the result to the inner textBox as text.
 * The steps are bounded by that box's MinValue and MaxValue rather than this control's own.
 * Setting Value in code raises ValueChanged when the value changes, and TextBox_ValueChanged
 * relays notifications with this control as the sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalroVik.Controls
{
	/// <summary>
	/// DecimalUpDown.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class DecimalUpDown : UserControl
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(decimal), typeof(DecimalUpDown),
			new FrameworkPropertyMetadata(decimal.Zero));

		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(decimal), typeof(DecimalUpDown),
			new FrameworkPropertyMetadata(decimal.Zero));

		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register("MinValue", typeof(decimal), typeof(DecimalUpDown),
			new FrameworkPropertyMetadata(decimal.Zero));

		public static readonly DependencyProperty MaxDigitsProperty =
			DependencyProperty.Register("MaxDigits", typeof(int), typeof(DecimalUpDown),
			new FrameworkPropertyMetadata(0));

		public static readonly DependencyProperty DecimalDigitsProperty =
			DependencyProperty.Register("DecimalDigits", typeof(int), typeof(DecimalUpDown),
			new FrameworkPropertyMetadata(0));

		/// <summary>
		/// Only assignments through this property raise ValueChanged; a binding, or SetValue on
		/// ValueProperty, writes the value without calling this setter.
		/// </summary>
		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			set
			{
				var oldValue = Value;
				SetValue(ValueProperty, value);

				if (ValueChanged != null && oldValue != value)
				{
					ValueChanged(this, value);
				}
			}
		}

		public decimal MaxValue
		{
			get { return (decimal)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		public decimal MinValue
		{
			get { return (decimal)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		public int MaxDigits
		{
			get { return (int)GetValue(MaxDigitsProperty); }
			set { SetValue(MaxDigitsProperty, value); }
		}

		public int DecimalDigits
		{
			get { return (int)GetValue(DecimalDigitsProperty); }
			set { SetValue(DecimalDigitsProperty, value); }
		}

		public DecimalUpDown()
		{
			InitializeComponent();

			upButton.Click += UpButton_Click;
			downButton.Click += DownButton_Click;
		}

		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens once Value has reached the inner box's MaxValue. Example: with
			// DecimalDigits 1, Value 9.95 and MaxValue 10, the step of 0.1 would give 10.05, so
			// "10.0" is written.
			if (Value >= textBox.MaxValue)
			{
				return;
			}

			var off = (decimal)Math.Pow(0.1d, (double)DecimalDigits);
			// Writing Text rather than Value runs the inner box's parsing and regex. Value then
			// follows through the binding. A step past MaxValue stops at MaxValue, written with
			// DecimalDigits decimals so that the inner box's regex accepts it.
			textBox.Text = Math.Min(Value + off, textBox.MaxValue).ToString("F" + DecimalDigits);
		}

		private void DownButton_Click(object sender, RoutedEventArgs e)
		{
			// Mirrors the Up button. With DecimalDigits 2, Value 0.005 and MinValue 0, the step of
			// 0.01 would give -0.005, so "0.00" is written.
			if (Value <= textBox.MinValue)
			{
				return;
			}

			var off = (decimal)Math.Pow(0.1d, (double)DecimalDigits);
			textBox.Text = Math.Max(Value - off, textBox.MinValue).ToString("F" + DecimalDigits);
		}

		/// <summary>
		/// Re-raises a ValueChanged notification with this control as the sender and the new value
		/// unchanged.
		/// </summary>
		private void TextBox_ValueChanged(object sender, decimal newValue)
		{
			if (ValueChanged != null)
			{
				ValueChanged(this, newValue);
			}
		}

		public delegate void ValueChangedHandler(object sender, decimal newValue);

		public event ValueChangedHandler ValueChanged;
	}
}
