using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalroVik.Controls
{
	/// <summary>
	/// Integer twin of DecimalUpDown. DecimalTextBox is not reused: with no decimals its text never
	/// passes its own check, so it would report its empty value after every update.
	/// </summary>
	public partial class NumericUpDown : UserControl
	{
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0));

		public static readonly DependencyProperty MaxValueProperty =
			DependencyProperty.Register("MaxValue", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0));

		public static readonly DependencyProperty MinValueProperty =
			DependencyProperty.Register("MinValue", typeof(int), typeof(NumericUpDown), new FrameworkPropertyMetadata(0));

		public int Value
		{
			get { return (int)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public int MaxValue
		{
			get { return (int)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		public int MinValue
		{
			get { return (int)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		public NumericUpDown()
		{
			InitializeComponent();

			upButton.Click += UpButton_Click;
			downButton.Click += DownButton_Click;
		}

		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			if (Value < MaxValue)
			{
				ChangeValue(Value + 1);
			}
		}

		private void DownButton_Click(object sender, RoutedEventArgs e)
		{
			if (Value > MinValue)
			{
				ChangeValue(Value - 1);
			}
		}

		private void TextBox_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			ChangeValue(Value);
			// Shows the value as clamped.
			textBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
		}

		/// <summary>
		/// A user's edit: the value is clamped to MinValue..MaxValue and reported.
		/// </summary>
		private void ChangeValue(int value)
		{
			Value = Math.Min(Math.Max(value, MinValue), MaxValue);

			if (ValueChanged != null)
			{
				ValueChanged(this, Value);
			}
		}

		public delegate void ValueChangedHandler(object sender, int newValue);

		public event ValueChangedHandler ValueChanged;
	}
}
