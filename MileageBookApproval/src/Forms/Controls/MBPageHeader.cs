/*
 * Builds a colored header bar as a three-column grid: a centered title label spanning all columns,
 * with optional image buttons in the 40-unit left and right columns. The title label binds back to
 * the header's own Title property, so setting Title later updates the text through
 * OnPropertyChanged. On iOS an extra top row is inserted, and every child then goes into row 1
 * instead of row 0. Create builds the header and then adds a button only for each non-null image
 * source.
 */
using System;
using Xamarin.Forms;

using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.UI;

namespace MileageBook.Approval.Forms.Controls
{
	public class MBPageHeader : Grid
	{
		/// <summary>
		/// Starts as a non-null placeholder because the Title setter calls Equals on the current
		/// value.
		/// </summary>
		private string title = "Undefined";
		/// <summary>
		/// Set once in the constructor and read by every child placement to choose the content row.
		/// </summary>
		private bool isIOS;

		public const string BIND_TITLE = "Title";

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				// Raises the change only when the text differs, so the bound label refreshes just
				// on real changes.
				if (!title.Equals (value))
				{
					title = value;
					OnPropertyChanged (BIND_TITLE);
				}
			}
		}

		public int YConstraint
		{
			get
			{
				return 0;
			}
		}

		public static MBPageHeader Create(string title, ImageSource backButtonImageSource = null, IGestureRecognizer backButtonTap = null, ImageSource menuButtonImageSource = null, IGestureRecognizer menuGestureRecognizer = null)
		{
			MBPageHeader view = new MBPageHeader
			{
				Title = title,
			};

			if (backButtonImageSource != null)
			{
				view.SetBackButton(backButtonImageSource, backButtonTap);
			}

			if (menuButtonImageSource != null)
			{
				view.SetMenuButton(menuButtonImageSource, menuGestureRecognizer);
			}

			return view;
		}

		public MBPageHeader()
		{
			// OnPlatform takes one value per platform; only the first argument yields true here.
			isIOS = AppDevice.OnPlatform<bool> (true, false, false);

			WidthRequest = DisplaySize.Width;

			MBLabel textTitle = new MBLabel()
			{
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = UIConstants.PageHeaderTextSize
			};

			// Binding to this header lets Title changes made after construction, such as in
			// Create, reach the label.
			textTitle.BindingContext = this;
			textTitle.SetBinding(Label.TextProperty, BIND_TITLE);

			HorizontalOptions = LayoutOptions.FillAndExpand;

			// The iOS spacer row is 30 high on iPhone X and 20 otherwise, which pushes the content
			// row to index 1.
			if (isIOS)
				RowDefinitions.Add (new RowDefinition () {Height = new GridLength (AppDevice.IsiPhoneX ? 30 : 20)});
			RowDefinitions.Add (new RowDefinition () {Height = new GridLength (UIConstants.PageHeaderHeight)});

			ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (40, GridUnitType.Absolute) });
			ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star) });
			ColumnDefinitions.Add (new ColumnDefinition () { Width = new GridLength (40, GridUnitType.Absolute) });

			BackgroundColor = Color.FromRgb (4, 98, 144);

			// Columns 0 to 3 let the title center across the full width; the rows span 1 to 2 on
			// iOS and 0 to 1 elsewhere.
			Children.Add (textTitle, 0, 3, isIOS ? 1 : 0, isIOS ? 2 : 1);
		}

		/// <summary>
		/// Puts the image in a transparent stack of the same requested size, with a 5-unit right
		/// margin.
		/// </summary>
		StackLayout WrapButton(Image button)
		{
			StackLayout buttonWrapper = new StackLayout();

			buttonWrapper.WidthRequest = button.WidthRequest;
			buttonWrapper.HeightRequest = button.HeightRequest;
			buttonWrapper.BackgroundColor = Color.Transparent;
			buttonWrapper.HorizontalOptions = LayoutOptions.Center;
			buttonWrapper.VerticalOptions = LayoutOptions.Center;
			buttonWrapper.Margin = new Thickness(0, 0, 5, 0);
			buttonWrapper.Children.Add(button);

			return buttonWrapper;
		}

		public void SetBackButton(ImageSource imageSource, IGestureRecognizer gestureRecognizer)
		{
			Image backButton = new Image()
			{
				Source = imageSource,
				Aspect = Aspect.AspectFit,
				BackgroundColor = Color.Transparent,
				WidthRequest = UIConstants.PageHeaderButtonHeightAndWidth,
				HeightRequest = UIConstants.PageHeaderButtonHeightAndWidth,
			};

			backButton.GestureRecognizers.Add(gestureRecognizer);
			// Left column only (0 to 1), in the same content row as the title.
			Children.Add(WrapButton(backButton), 0, 1, isIOS ? 1 : 0, isIOS ? 2 : 1);
		}

		public void SetMenuButton(ImageSource imageSource, IGestureRecognizer gestureRecognizer)
		{
			Image menuButton = new Image()
			{
				Source = imageSource,
				Aspect = Aspect.AspectFit,
				BackgroundColor = Color.Transparent,
				WidthRequest = UIConstants.PageHeaderButtonHeightAndWidth,
				HeightRequest = UIConstants.PageHeaderButtonHeightAndWidth,
			};

			menuButton.GestureRecognizers.Add(gestureRecognizer);
			// Right column only (2 to 3), in the same content row as the title.
			Children.Add(WrapButton(menuButton), 2, 3, isIOS ? 1 : 0, isIOS ? 2 : 1);
		}
	}
}
