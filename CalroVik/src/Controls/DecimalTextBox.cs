/*
 * Keeps a text box's content a decimal number between MinValue and MaxValue, shown with Precision
 * decimals. OnPreviewKeyDown filters keys and OnPreviewTextInput places the sign and the point,
 * while paste gestures, right-click and IME input are shut off. OnTextChanged tidies the text and
 * sets Value only when the text is complete and in range, and otherwise sets EmptyValue. Losing
 * focus commits, clamps and reformats the text. The Value setter clamps, records lastValidValue
 * and raises ValueChanged, and the property callback writes the formatted number back to Text
 * unless it equals EmptyValue.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace CalroVik.Controls
{
	public sealed class DecimalTextBox : TextBox
	{
		/// <summary>
		/// Custom numeric format kept in step with Precision by OnPrecisionChanged; the default
		/// matches the default Precision of 1.
		/// </summary>
		private string _valueTextFormat = "0.0";
		/// <summary>
		/// Last in-range value accepted by the Value setter, restored when the text cannot be
		/// parsed.
		/// </summary>
		private decimal lastValidValue = 0.0m;
		private static decimal INITIALVALUE = 0.0m; // Initial Value

		#region DependencyProperty Registration

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
		  "Value", typeof(decimal), typeof(DecimalTextBox),
		  new UIPropertyMetadata(INITIALVALUE, OnValueChanged));

		/// <summary>
		/// MinValue and MaxValue both default to 0, so until they are set every value other than
		/// EmptyValue is clamped to 0.
		/// </summary>
		public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
			"MinValue", typeof(decimal), typeof(DecimalTextBox),
			new UIPropertyMetadata(0.0m));

		public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
			"MaxValue", typeof(decimal), typeof(DecimalTextBox),
			new UIPropertyMetadata(0.0m));

		/// <summary>
		/// Shares OnValueChanged with Value, so a change to EmptyValue can also rewrite Text.
		/// </summary>
		public static readonly DependencyProperty EmptyValueProperty = DependencyProperty.Register(
		  "EmptyValue", typeof(decimal), typeof(DecimalTextBox),
		  new UIPropertyMetadata(0.0m, OnValueChanged));

		public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(
		  "DefaultValue", typeof(decimal), typeof(DecimalTextBox),
		  new UIPropertyMetadata(0.0m));

		public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register(
			"Precision", typeof(int), typeof(DecimalTextBox),
			new UIPropertyMetadata(1, OnPrecisionChanged));

		#endregion DependencyProperty Registration

		#region CLR accessors

		public decimal MinValue
		{
			get { return (decimal)GetValue(MinValueProperty); }
			set { SetValue(MinValueProperty, value); }
		}

		public decimal MaxValue
		{
			get { return (decimal)GetValue(MaxValueProperty); }
			set { SetValue(MaxValueProperty, value); }
		}

		public decimal Value
		{
			get { return (decimal)GetValue(ValueProperty); }
			// EmptyValue is checked first. It is stored as is, without touching lastValidValue or
			// raising ValueChanged, even when it also lies inside the range. Any other value is
			// clamped: with MinValue 1 and MaxValue 5, setting 7 stores 5 and raises ValueChanged
			// with 5 unless 5 was already the value.
			set
			{
				var oldValue = Value;

				if (value == EmptyValue)
				{
					SetValue(ValueProperty, value);
				}
				else if (MinValue <= value && value <= MaxValue)
				{
					SetValue(ValueProperty, value);
					lastValidValue = value;

					if (ValueChanged != null && oldValue != value)
					{
						ValueChanged(this, value);
					}
				}
				else if (value < MinValue)
				{
					SetValue(ValueProperty, MinValue);
					lastValidValue = MinValue;

					if (ValueChanged != null && oldValue != MinValue)
					{
						ValueChanged(this, MinValue);
					}
				}
				else if (value > MaxValue)
				{
					SetValue(ValueProperty, MaxValue);
					lastValidValue = MaxValue;

					if (ValueChanged != null && oldValue != MaxValue)
					{
						ValueChanged(this, MaxValue);
					}
				}
			}
		}

		public decimal EmptyValue
		{
			get { return (decimal)GetValue(EmptyValueProperty); }
			set { SetValue(EmptyValueProperty, value); }
		}

		public decimal DefaultValue
		{
			get { return (decimal)GetValue(DefaultValueProperty); }
			set { SetValue(DefaultValueProperty, value); }
		}

		public int Precision
		{
			get { return (int)GetValue(PrecisionProperty); }
			set { SetValue(PrecisionProperty, value); }
		}

		#endregion CLR accessors

		#region ValueChangedEvent

		public delegate void ValueChangedHandler(object sender, decimal newValue);

		public event ValueChangedHandler ValueChanged;

		#endregion ValueChangedEvent

		#region OnValueChanged

		/// <summary>
		/// Leaves Text alone while Value equals EmptyValue, so a half-typed entry that
		/// OnTextChanged marked as empty is not overwritten.
		/// </summary>
		private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var instance = obj as DecimalTextBox;

			if (instance.Value != instance.EmptyValue)
			{
				instance.Text = instance.Value.ToString(instance._valueTextFormat);
			}
		}

		/// <summary>
		/// Builds "0." followed by one zero per digit. Precision 3 gives "0.000", so 2.5 shows as
		/// "2.500". Text is not reformatted here; the new format appears on the next value change
		/// or loss of focus.
		/// </summary>
		private static void OnPrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var instance = d as DecimalTextBox;
			var precision = (int)e.NewValue;

			var valueTextFormat = "0.";
			for (int i = 0; i < precision; i += 1)
			{
				valueTextFormat += "0";
			}

			instance._valueTextFormat = valueTextFormat;
		}

		#endregion OnValueChanged

		#region Constructor

		static DecimalTextBox()
		{
			// Turns off IME composition by default for every DecimalTextBox, leaving direct key
			// input only.
			InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(
				typeof(DecimalTextBox), new FrameworkPropertyMetadata(false));
		}

		public DecimalTextBox()
		{
			// Binding Ctrl+V and Shift+Insert to NotACommand keeps those paste gestures from
			// reaching the text box.
			InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.V, ModifierKeys.Control));
			InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Insert, ModifierKeys.Shift));
			// LostFocus Event Handling

			LostFocus += DecimalTextBox_LostFocus;
			Loaded += DecimalTextBox_Loaded;
		}

		private void DecimalTextBox_Loaded(object sender, RoutedEventArgs e)
		{
		}

		#endregion Constructor

		#region LostFocusEvent
		/// <summary>
		/// A parsed value equal to EmptyValue is replaced by MinValue, and then the Value setter
		/// clamps it. Text that does not parse falls back to lastValidValue. Example: with MinValue
		/// 1, MaxValue 5 and EmptyValue 0, the text "0" commits 1 and shows "1.0" at Precision 1.
		/// </summary>
		private void DecimalTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			decimal _dresults;

			if (decimal.TryParse(Text, out _dresults))
			{
				if (_dresults == EmptyValue)
				{
					_dresults = MinValue;
				}
				Value = _dresults;
			}
			else
			{
				Value = lastValidValue;
			}

			Text = Value.ToString(this._valueTextFormat);
		}

		#endregion LostFocusEvent

		#region OnTextChanged
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			var text = this.Text;

			// 문자열이 '-'로 시작하지 않는 경우 '-' 문자 삭제
			var index = text.IndexOf("-");
			// Only a '-' found after the start is removed, so "12-3" becomes "123". Assigning Text
			// runs OnTextChanged again on the new string.
			if (index > 0)
			{
				text = text.Remove(index, 1);
				Text = text;
				Select(Text.Length, 0);
			}

			// 소수점 Precision 자리 넘긴 상태에서 문자 기입 시 마지막 문자 삭제
			// '.'이 null이 아니고, '.' 뒤에 문자열 길이보다 PRECISION 값이 작다면,
			var find_dot = text.IndexOf(".");
			// When more than Precision digits follow the point, the last character of the text is
			// dropped, so at Precision 2 "1.234" becomes "1.23".
			if (find_dot != -1)
			{
				if (text.Substring(find_dot + 1).Length > this.Precision)
				{
					text = text.Substring(0, text.Length - 1);
					this.Text = text;
					Select(Text.Length, 0);
				}
			}

			decimal value;

			if (decimal.TryParse(text, out value))
			{
				try
				{
					// 정규표현식 지정
					var match_regex = @"[0123456789]{1,}\.[0123456789]{" + this.Precision.ToString() + ",}";

					if (Regex.IsMatch(text, match_regex) && (MinValue <= value && value <= MaxValue))
					{
						Value = value;
					}
					else
					{
						Value = EmptyValue;
					}
				}
				catch
				{
				}
			}
			else
			{
				Value = EmptyValue;
			}
		}

		#endregion OnTextChanged

		#region OnPreviewTextInput

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);

			var text = this.Text;

			// Blocks typing at or before an existing '-' unless the selection covers it, so the
			// sign stays first. With no '-' in the text, IndexOf gives -1 and nothing is blocked
			// here.
			if (this.SelectionStart <= text.IndexOf("-") && SelectedText.IndexOf("-") < 0)
			{
				e.Handled = true;
				return;
			}

			// A '-' is accepted only at the start, and only when the text has none or the
			// selection includes the existing one.
			if (e.Text == "-")
			{
				var minus = text.IndexOf("-");

				if (this.SelectionStart != 0)
				{
					e.Handled = true;
					return;
				}

				if (minus >= 0 && SelectedText.IndexOf("-") < 0)
				{
					e.Handled = true;
					return;
				}
			}
			else if (e.Text == ".")
			{
				// A second point is refused unless the selected text holds the existing one.
				var period = text.IndexOf(".");

				if (period >= 0 && SelectedText.IndexOf(".") < 0)
				{
					e.Handled = true;
				}
			}
		}

		#endregion OnPreviewTextInput

		#region OnPreviewKeyDown

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// D0~D9, -, ., Backspace, Delete, TAB, Home, End, Left, Right Key에 대해서만 입력 허용
			if (!((((Key.D0 <= e.Key) && (e.Key <= Key.D9)) || ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9))
				|| (e.Key == Key.OemMinus || e.Key == Key.Subtract
				|| e.Key == Key.OemPeriod || e.Key == Key.Decimal
				|| e.Key == Key.Back || e.Key == Key.Delete
				|| e.Key == Key.Tab
				|| e.Key == Key.Home || e.Key == Key.End
				|| e.Key == Key.Left || e.Key == Key.Right))
				&& ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)))
			{
				if (Key.Up == e.Key)
				{
					// While the text is only partly typed, the first arrow press commits it if it
					// parses and lies in range, and otherwise restores lastValidValue.
					if (Value == EmptyValue)
					{
						decimal val;
						if (decimal.TryParse(Text, out val))
						{
							if (this.IsValidValue(val))
							{
								Value = val;
							}
							else
							{
								Value = lastValidValue;
							}
						}
						else
						{
							Value = lastValidValue;
						}
					}
					else
					{
						if (Value < MaxValue)
						{
							// Steps by one unit of the last shown decimal. Precision 2 gives 0.01,
							// so 9.99 with MaxValue 10 becomes 10.00, and any overshoot is clamped
							// by the Value setter.
							var UpOffset = (decimal)Math.Pow(0.1d, (double)Precision);
							Value += UpOffset;
						}
					}

					this.SelectAll();
				}
				else if (Key.Down == e.Key)
				{
					if (this.Value == EmptyValue)
					{
						decimal val;
						if (decimal.TryParse(Text, out val))
						{
							if (this.IsValidValue(val))
							{
								Value = val;
							}
							else
							{
								Value = lastValidValue;
							}
						}
						else
						{
							Value = lastValidValue;
						}
					}
					else
					{
						if (Value > MinValue)
						{
							// Same step as Up, subtracted while Value is above MinValue; the
							// setter clamps a step that lands below MinValue.
							var DownOffset = (decimal)Math.Pow(0.1d, (double)Precision);

							Value -= DownOffset;
						}
					}

					this.SelectAll();
				}

				e.Handled = true;
			}
		}

		#endregion OnPreviewKeyDown

		#region OnPreviewMouseRightButtonUp

		protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
		{
			// Marks the right-button release as handled, so it is not passed on to the text box's
			// own right-click handling.
			e.Handled = true;
		}
		#endregion OnPreviewMouseRightButtonUp

		#region IsValid
		private bool IsValidValue(decimal val)
		{
			return (MinValue <= val && val <= MaxValue);
		}
		#endregion IsValid
	}
}
