using System.Windows.Controls;
using System.Windows;

namespace RealPresenceDesktop.View
{
	/// <summary>
	/// TexbBox for HintText or WaterMark.
	/// </summary>
	public class WaterMarkTextBox : TextBox
	{

		/// <summary>
		/// Hint text to display
		/// </summary>
		public string WaterMark
		{
			// Backed by a dependency property, so the hint can be bound or styled. The registered
			// default is an empty string.
			get { return (string)GetValue(WaterMarkProperty); }
			set { SetValue(WaterMarkProperty, value); }
		}

		/// <summary>
		/// Where to display the hint vertically
		/// </summary>
		public VerticalAlignment WaterMarkVAlignment
		{
			// Registered default is VerticalAlignment.Center.
			get { return (VerticalAlignment)GetValue(WaterMarkVAlignmentProperty); }
			set { SetValue(WaterMarkVAlignmentProperty, value); }
		}

		/// <summary>
		/// Where to display the hint horizontallt
		/// </summary>
		public HorizontalAlignment WaterMarkHAlignment
		{
			// Registered default is HorizontalAlignment.Left. All three properties are registered
			// as attached, so they can also be set on other elements.
			get { return (HorizontalAlignment)GetValue(WaterMarkHAlignmentProperty); }
			set { SetValue(WaterMarkHAlignmentProperty, value); }
		}
		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty WaterMarkProperty =
			DependencyProperty.RegisterAttached("WaterMark", typeof(string), typeof(WaterMarkTextBox),
				new FrameworkPropertyMetadata(string.Empty));

		/// <summary>
		/// Dependency Property
		/// </summary>
		public static readonly DependencyProperty WaterMarkVAlignmentProperty =
			DependencyProperty.RegisterAttached("WaterMarkVAlignment", typeof(VerticalAlignment), typeof(WaterMarkTextBox),
				new FrameworkPropertyMetadata(VerticalAlignment.Center));

		/// <summary>
		/// Dependency property
		/// </summary>
		public static readonly DependencyProperty WaterMarkHAlignmentProperty =
			DependencyProperty.RegisterAttached("WaterMarkHAlignment", typeof(HorizontalAlignment), typeof(WaterMarkTextBox),
				new FrameworkPropertyMetadata(HorizontalAlignment.Left));
	}
}
