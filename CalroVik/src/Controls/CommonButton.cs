/*
 * Adds a CornerRadius and an IconGeometry to a Button and gives it a dashed, half-transparent
 * rectangle as its keyboard focus visual. SetFocusVisualStyle builds that rectangle as a template
 * factory inset 2 pixels and installs it as the button's FocusVisualStyle. The CornerRadius change
 * callback and the Loaded handler each rebuild the factory if it has been sealed by use, then
 * update its radius or its stroke. GetFocusBrush picks the stroke from how light the Background
 * is.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CalroVik.Controls
{
	class CommonButton : Button
	{
		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
		/// <summary>
		/// Only the TopLeft corner shapes the focus rectangle. Example: CornerRadius 6 gives radii
		/// of 4 (6 minus the 2-pixel inset), and any value of 2 or less gives square corners.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CommonButton),
			new FrameworkPropertyMetadata(new CornerRadius(0.0d, 0.0d, 0.0d, 0.0d),
			(d, e) =>
			{
				var button = d as CommonButton;
				var corner = (CornerRadius)e.NewValue;

				var _radius = Math.Max(corner.TopLeft - 2.0d, 0.0d);

				// A factory that has been shown is sealed, so the style is built again first.
				if (button.focusVisual.IsSealed)
				{
					button.SetFocusVisualStyle();
				}
				button.focusVisual.SetValue(Rectangle.RadiusXProperty, _radius);
				button.focusVisual.SetValue(Rectangle.RadiusYProperty, _radius);
			}));


		public Geometry IconGeometry
		{
			get { return (Geometry)GetValue(IconGeometryProperty); }
			set { SetValue(IconGeometryProperty, value); }
		}
		public static readonly DependencyProperty IconGeometryProperty =
			DependencyProperty.Register("IconGeometry", typeof(Geometry), typeof(CommonButton),
			new FrameworkPropertyMetadata(null));

		public CommonButton()
		{
			SetFocusVisualStyle();
			Loaded += CommonButton_Loaded;
		}

		private void CommonButton_Loaded(object sender, RoutedEventArgs e)
		{
			// The stroke is chosen again here because a Background set in XAML or a style is not
			// yet applied when the constructor runs. A factory that has been shown is sealed, so
			// the style is built again first.
			if (focusVisual.IsSealed)
			{
				SetFocusVisualStyle();
			}
			focusVisual.SetValue(Rectangle.StrokeProperty, GetFocusBrush());
		}
		/// <summary>
		/// The rectangle factory inside the current FocusVisualStyle; each call to
		/// SetFocusVisualStyle replaces it with a new one.
		/// </summary>
		private FrameworkElementFactory focusVisual;

		/// <summary>
		/// Half-transparent (alpha 128) black and white strokes, shared by every focus visual this
		/// button builds.
		/// </summary>
		private SolidColorBrush focusDarkBrush = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0));
		private SolidColorBrush focusLightBrush = new SolidColorBrush(Color.FromArgb(128, 255, 255, 255));

		private void SetFocusVisualStyle()
		{
			focusVisual = new FrameworkElementFactory(typeof(Rectangle));
			focusVisual.SetValue(Rectangle.MarginProperty, new Thickness(2.0d));
			focusVisual.SetValue(Rectangle.StrokeThicknessProperty, 1.0d);
			focusVisual.SetValue(Rectangle.StrokeProperty, GetFocusBrush());
			focusVisual.SetValue(Rectangle.StrokeDashArrayProperty, new DoubleCollection(new double[] { 2.0d, 1.0d }));
			var radius = Math.Max(CornerRadius.TopLeft - 2.0d, 0.0d);
			focusVisual.SetValue(Rectangle.RadiusXProperty, radius);
			focusVisual.SetValue(Rectangle.RadiusYProperty, radius);

			// A focus visual is drawn as a separate Control in the adorner layer, so the template
			// and style target Control rather than this button type.
			var template = new ControlTemplate(typeof(Control));
			template.VisualTree = focusVisual;

			var style = new Style(typeof(Control));
			style.Setters.Add(new Setter(Control.TemplateProperty, template));

			this.SetValue(FocusVisualStyleProperty, style);
		}

		/// <summary>
		/// Weights red, green and blue by 30, 59 and 11 percent to get a lightness from 0 to 1.
		/// White gives 1.0 and gets the dark stroke, and pure red gives 0.30 and gets the light
		/// stroke. A Background that is not a SolidColorBrush, or no Background at all, gets the
		/// dark stroke.
		/// </summary>
		private SolidColorBrush GetFocusBrush()
		{
			var _bg = this.Background as SolidColorBrush;
			if (_bg != null)
			{
				var c = _bg.Color;

				var _Y = (c.R * 30 + c.G * 59 + c.B * 11) / 255f / 100f;
				if (_Y > 0.7f)
				{
					return focusDarkBrush;
				}
				else
				{
					return focusLightBrush;
				}
			}
			else
			{
				return focusDarkBrush;
			}
		}
	}
}
