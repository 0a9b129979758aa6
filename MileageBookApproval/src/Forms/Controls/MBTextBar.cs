/*
 * Draws a single caption over a background bar image in a grid. The label binds to the bar's own
 * Text property, so Create can set Text after construction and the label follows.
 */
using System;
using Xamarin.Forms;

using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Forms.Controls
{
	public class MBTextBar : Grid
	{
		/// <summary>
		/// Starts as a non-null placeholder because the setter compares with Equals.
		/// </summary>
		private string _text = "Undefined";

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				if (!_text.Equals (value))
				{
					_text = value;
					OnPropertyChanged ("Text");
				}
			}
		}

		public MBTextBar()
		{
			MBLabel label = new MBLabel();
			label.BindingContext = this;
			label.SetBinding(Label.TextProperty, "Text");

			MBStackLayout labelStack = new MBStackLayout();
			labelStack.Padding = new Thickness(5, 2, 0, 0);
			labelStack.Children.Add(label);

			// The image is slightly wider than the display (1.02 times) and 20 high, filled with
			// AspectFill.
			Image image = new Image()
				{
					Source = ImageSources.TextBar,
					Aspect = Aspect.AspectFill,
					BackgroundColor = Color.Transparent,
					WidthRequest = DisplaySize.Width * 1.02,
					HeightRequest = 20,
					HorizontalOptions = LayoutOptions.Start,
					IsOpaque = true
				};
			Padding = UIConstants.TextBarPadding;
			HorizontalOptions = LayoutOptions.StartAndExpand;
			VerticalOptions = LayoutOptions.Start;
			RowDefinitions.Add (new RowDefinition () {Height = GridLength.Auto});
			ColumnDefinitions.Add (new ColumnDefinition () { Width =GridLength.Auto});
			ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
			ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (40, GridUnitType.Auto) });

			// The image spans all three columns; the label stack sits in column 0 and is added
			// second, so it draws above the image.
			Children.Add (image, 0, 3, 0, 1);
			Children.Add (labelStack, 0, 0);

		}

		public static View Create(string text)
		{
			return new MBTextBar
			{
				Text = text
			};
		}
	}
}
