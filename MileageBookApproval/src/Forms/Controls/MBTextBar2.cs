/*
 * Shows up to two captions side by side over a shared background bar image, each in its own
 * half-width column. The constructor flags decide which caption stacks are added. The text and
 * visibility properties are bound, so Create sets both texts after construction and the labels
 * follow. A single caption always goes into column 0, whichever one it is; with none, the whole
 * bar is hidden.
 */
using System;
using Xamarin.Forms;

using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Forms.Controls
{
	public class MBTextBar2 : Grid
	{
		private string _text1 = "Undefined";
		private string _text2 = "Undefined";
		/// <summary>
		/// Backing fields for the IsVisible bindings; the constructor overwrites both defaults.
		/// </summary>
		private bool _visible1;
		private bool _visible2 = true;

		public string Text1
		{
			get
			{
				return _text1;
			}
			set
			{
				if (!_text1.Equals (value))
				{
					_text1 = value;
					OnPropertyChanged ("Text1");
				}
			}
		}
		public string Text2
		{
			get
			{
				return _text2;
			}
			set
			{
				if (!_text2.Equals (value))
				{
					_text2 = value;
					OnPropertyChanged ("Text2");
				}
			}
		}

		public bool IsVisible1
		{
			get
			{
				return _visible1;
			}
			set
			{
				if (_visible1 != value)
				{
					_visible1 = value;
					OnPropertyChanged ("IsVisible1");
				}
			}
		}

		public bool IsVisible2
		{
			get
			{
				return _visible2;
			}
			set
			{
				if (_visible2 != value)
				{
					_visible2 = value;
					OnPropertyChanged ("IsVisible2");
				}
			}
		}

		public MBTextBar2(bool enable1, bool enable2)
		{
			// The fields are set directly, so no change notification fires before the bindings
			// exist.
			_visible1 = enable1;
			_visible2 = enable2;

			MBLabel label1 = new MBLabel();
			label1.BindingContext = this;
			label1.SetBinding(Label.TextProperty, "Text1");

			MBLabel label2 = new MBLabel();
			label2.BindingContext = this;
			label2.SetBinding(Label.TextProperty, "Text2");

			MBStackLayout labelStack1 = new MBStackLayout();
			labelStack1.Padding = new Thickness(5, 2, 0, 0);
			labelStack1.Children.Add(label1);
			labelStack1.BindingContext = this;
			// IsVisibleProperty is inherited from VisualElement, so it applies to the stack too
			// and IsVisible1 toggles this whole stack.
			labelStack1.SetBinding(Label.IsVisibleProperty, "IsVisible1");

			MBStackLayout labelStack2 = new MBStackLayout();
			labelStack2.Padding = new Thickness(5, 2, 0, 0);
			labelStack2.Children.Add(label2);
			labelStack2.BindingContext = this;
			labelStack2.SetBinding(Label.IsVisibleProperty, "IsVisible2");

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
			// Each column is exactly half the display width, so two captions split the bar evenly.
			ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength(DisplaySize.Width / 2, GridUnitType.Absolute)});
			ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength(DisplaySize.Width / 2, GridUnitType.Absolute)});

			Children.Add (image, 0, 2, 0, 1);
			// Example: enable1 false and enable2 true give count 1, so labelStack2 goes into
			// column 0 and column 1 stays empty.
			int count = 0;
			if (enable1) count++;
			if (enable2) count++;

			// Hiding the grid itself also hides the background image.
			if (count == 0) this.IsVisible = false;
			else if (count == 1)
			{
				if (enable1) Children.Add (labelStack1, 0, 0);
				else Children.Add (labelStack2, 0, 0);
			}
			else if (count == 2)
			{
				Children.Add (labelStack1, 0, 0);
				Children.Add (labelStack2, 1, 0);
			}

		}

		public static View Create(bool enable1, string text1, bool enable2, string text2)
		{
			return new MBTextBar2(enable1, enable2)
			{
				Text1 = text1,
				Text2 = text2
			};
		}
	}
}
