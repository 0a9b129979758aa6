/*
 * Builds a read-only detail page for one trip of a report entirely in code, laying out date, time,
 * purpose, ID field, addresses, trip type, odometer, distance and notes. Each value label is bound
 * to the Trip object, so its text and its visibility follow the trip's properties, while app
 * settings decide which optional rows and the reject button are added at all. The back tap, the
 * left-to-right swipe and the reject button all share the isNavigating flag, so only one page
 * transition runs at a time. Rejecting opens RejectCommentForm with this trip and its report.
 */
using System;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;
using MileageBook.Approval.Forms.Controls;
using MileageBookApprovalApp;

namespace MileageBook.Approval.Forms
{
	/// <summary>
	/// Form to show a Trip, with options to reject.
	/// </summary>
	public partial class TripForm : ContentPage
	{
		#region Fields

		/// <summary>
		/// Prevent current TripForm from "double-click" before finish transiting
		/// </summary>
		private bool isNavigating = false;

		/// <summary>
		/// Icon displaying trip attributes like start time error etc..
		/// </summary>
		private TripIconStackLayout iconStackLayout;

		#endregion

		#region Properties

		/// <summary>
		/// The trip being viewed
		/// </summary>
		public Trip Trip { get; private set; }

		/// <summary>
		/// The report being viewed
		/// </summary>
		public TripReport Report { get; private set; }

		#endregion

		#region Binding Utilities

		/// <summary>
		/// Always points the label at Trip before binding its Text, so Trip must already be
		/// assigned when this is called; the constructor sets it first for that reason.
		/// </summary>
		private void MakeBinding(Label label, string path)
		{
			label.BindingContext = Trip;
			label.SetBinding(Label.TextProperty, path);
		}

		/// <summary>
		/// Bind an element to a path
		/// </summary>
		/// <param name="elem">VisbleElement</param>
		/// <param name="prop">BindableProperty</param>
		/// <param name="ctx">Context object</param>
		/// <param name="path">Path to property</param>
		/// <remarks>
		/// 	<para>
		/// 		In contrast to the Label version, the context can be specified as an
		/// additional parameter, or left open for a different context.
		/// 	</para>
		/// </remarks>
		private void MakeBinding(VisualElement elem, BindableProperty prop, object ctx, string path)
		{
			// With a null context the element keeps whatever BindingContext it already has, which
			// is why callers pass null only for labels that an earlier call already pointed at
			// Trip.
			if (ctx != null) elem.BindingContext = ctx;
			elem.SetBinding(prop, path);
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Create the form as a member of the specified report
		/// </summary>
		/// <param name="trip"></param>
		/// <param name="report"></param>
		public TripForm(Trip trip, TripReport report)
		{
			// The trip is dereferenced here, so a null trip throws before any of the page is
			// built.
			TrackerManager.Track("Trip form opened", "TripID",
				trip.UniqueID.ToString());
			// Both properties are set before InitializeComponent and before any binding, because
			// every MakeBinding call below reads Trip.
			Trip = trip;
			Report = report;

			// The platform navigation bar is hidden; the custom header built below supplies the
			// title and back button instead.
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();

			#region Commands

			TapGestureRecognizer labelClick = new TapGestureRecognizer
			{
				Command = new Command(async () =>
				{
					if (isNavigating)
						return;
					// The flag is raised before awaiting the transition and cleared after it, so a
					// second tap during the animation returns at the guard above.
					isNavigating = true;
					await this.NavigateTo(new MapForm(Trip));
					isNavigating = false;
				})
			};

			TapGestureRecognizer backClick = new TapGestureRecognizer
			{
				Command = new Command(async () =>
				{
					if (isNavigating)
						return;
					// Shares the same flag as GoBack and the reject handler, so a back tap cannot
					// overlap any other navigation from this page.
					isNavigating = true;
					await this.NavigateBack();
					isNavigating = false;
				})
			};
			#endregion

			#region Main Header

			// The back image in the header uses backClick, so tapping it takes the same guarded
			// path back as a swipe.
			MBPageHeader headerBar = MBPageHeader.Create(LocalizationManager.GetString("TripFormTitle"), ImageSources.BackButton,
				backClick);

			#endregion

			#region Sub Headers

			View tripHeader = MBTextBar.Create(LocalizationManager.GetString("TripHeader"));

			View totalHeader = MBTextBar.Create(LocalizationManager.GetString("TotalHeader"));

			View notesHeader = MBTextBar.Create(LocalizationManager.GetString("NotesHeader"));

			// Kept as MBTextBar rather than View because its IsVisible is changed and bound in the
			// odometer sections further down.
			MBTextBar odometerHeader = (MBTextBar)MBTextBar.Create(LocalizationManager.GetString("OdometerHeader"));

			#endregion

			#region Trip Icon and Warnings

			iconStackLayout = new TripIconStackLayout();
			// The context is assigned before SetIconBindingContext is called, keeping that order
			// for the icon row.
			iconStackLayout.BindingContext = Trip;
			iconStackLayout.SetIconBindingContext();

			#endregion

			#region Labels

			MBLabel dateLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("DateLabel")
			};

			// Starts empty; the real text arrives through the bindings in the data field region.
			MBLabel startDate = new MBLabel
			{
				Text = ""
			};

			MBLabel timeLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("TimeLabel")
			};

			MBLabel startTime = new MBLabel
			{
				Text = ""
			};

			MBLabel stopTime = new MBLabel
			{
				Text = ""
			};

			MBLabel timeSeparator = new MBLabel
			{
				Text = " - "
			};

			MBLabel purposeLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("PurposeLabel")
			};

			MBLabel destination = new MBLabel
			{
				Text = ""
			};

			// The caption comes from app settings rather than from a localization key, unlike the
			// other captions.
			MBLabel idFieldLabel = new MBLabel
			{
				Text = App.Settings.IDFieldLocalizedLabelString
			};

			MBLabel idFieldText = new MBLabel
			{
				Text = ""
			};

			MBLabel fromLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("FromLabel")
			};

			MBLabel fromText = new MBLabel
			{
				Text = ""
			};


			MBLabel toLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("ToLabel")
			};

			MBLabel toText = new MBLabel
			{
				Text = ""
			};

			MBLabel tripTypeLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("TypeHeader")
			};

			MBLabel tripTypeText = new MBLabel
			{
				Text = ""
			};

            #region Odometer

            MBLabel odometerStartLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("OdometerStartLabel")
			};

			MBLabel odometerStartText = new MBLabel() {Text = ""};

			MBLabel odometerEndLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("OdometerEndLabel")
			};

			MBLabel odometerEndText = new MBLabel
			{
				Text = ""
			};

            #endregion

            // Distance
            #region Distance

            MBLabel distanceTextLabel = new MBLabel
			{
				Text = LocalizationManager.GetLabelString("DistanceLabel")
			};

			MBLabel distanceText = new MBLabel
			{
				Text = ""
			};

            #endregion

            #endregion

            #region Buttons

			// The editor is disabled, so trip notes are shown but cannot be changed here; its
			// width is 90 percent of the display, e.g. 400 wide gives 360.
			MBEditor notesEditView = new MBEditor
			{
				BackgroundColor = Color.FromHex("#002c2c2c"),
				BackgroundResource = ImageSources.InputfieldBackground,
				TextColor = Color.White,
				Keyboard = Keyboard.Text,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 160,
				WidthRequest = DisplaySize.Width * 0.9,
				IsEnabled = false,
			};

			// The button is created regardless of settings, but it is only placed on the page when
			// single trip rejection is allowed.
			MBButton2 rejectButton = new MBButton2
			{
				Text = LocalizationManager.GetString("ButtonReject"),
				HorizontalOptions = LayoutOptions.Center
			};
			rejectButton.Clicked += RejectButton_Clicked;

			MBStackLayout buttonStack = new MBStackLayout
			{
				Padding = new Thickness(0, 0, 0, UIConstants.DefaultBottomPadding),
				Orientation = StackOrientation.Vertical
			};
			buttonStack.Children.Add(rejectButton);

			#endregion

			#region Bindings for data fields

			// Each call sets the label's context to Trip, which the later visibility bindings with
			// a null context depend on.
			MakeBinding(startDate, "StartDateString");
			MakeBinding(startTime, "StartTimeString");
			MakeBinding(stopTime, "StopTimeString");
			MakeBinding(destination, "TripName");
			MakeBinding(idFieldText, "TripIDField");
			MakeBinding(fromText, "FromAddress");
			MakeBinding(toText, "ToAddress");
			MakeBinding(odometerStartText, "OdometerStart");
			MakeBinding(odometerEndText, "OdometerStop");
			MakeBinding(distanceText, "DistanceCalculatedText");
			// Uses the general overload with Trip passed explicitly, since MBEditor is not a
			// Label.
			MakeBinding(notesEditView, Editor.TextProperty, Trip, "Notes");
			MakeBinding(tripTypeText, "TripTypeText");

			#endregion

			StackLayout timeStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { startTime, timeSeparator, stopTime }
			};

			Grid allGrid = new Grid()
			{
				Padding = new Thickness(10, 5, 10, 5),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// Six auto-height rows, one for each fixed caption and value pair, from date down to
			// the to address.
			allGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			allGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			allGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			allGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			allGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			allGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The caption column is a fixed quarter of the display width, e.g. 360 gives 90; the
			// single star column takes the remaining width, so its weight of 300 has no effect on
			// its own.
			allGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DisplaySize.Width / 4, GridUnitType.Absolute) });
			allGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300, GridUnitType.Star) });

			// Rows are filled top to bottom: date 0, time 1, purpose 2, ID field 3, from 4, to 5,
			// and trip type 6 when that setting is on.
			int row = 0;
			allGrid.Children.Add(dateLabel, 0, 1, row, row + 1);
			allGrid.Children.Add(startDate, 1, 2, row, row + 1);
			row++;
			allGrid.Children.Add(timeLabel, 0, 1, row, row + 1);
			allGrid.Children.Add(timeStack, 1, 2, row, row + 1);
			row++;
			allGrid.Children.Add(purposeLabel, 0, 1, row, row + 1);
			allGrid.Children.Add(destination, 1, 2,row, row + 1);
			row++;
			allGrid.Children.Add(idFieldLabel, 0, 1, row, row + 1);
			allGrid.Children.Add(idFieldText, 1, 2, row, row + 1);
			row++;
			allGrid.Children.Add(fromLabel, 0, 1, row, row + 1);
			allGrid.Children.Add(fromText, 1, 2, row, row + 1);
			row++;
			allGrid.Children.Add(toLabel, 0, 1, row, row + 1);
			allGrid.Children.Add(toText, 1, 2, row, row + 1);
			if (App.Settings.UseTripType)
			{
				row++;
				allGrid.Children.Add(tripTypeLabel, 0, 1, row, row + 1);
				allGrid.Children.Add(tripTypeText, 1, 2, row, row + 1);
			}

			Grid odometerGrid = new Grid()
			{
				Padding = new Thickness(10, 5, 10, 5),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			odometerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			odometerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			odometerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DisplaySize.Width / 4, GridUnitType.Absolute) });
			// Four absolute columns alternate caption and value, each value column narrowed by the
			// right padding; with a display width of 400 and a padding of 10 they are 100, 90,
			// 100, 90.
			odometerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((DisplaySize.Width / 4) - UIConstants.DefaultRightPadding, GridUnitType.Absolute) });
			odometerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DisplaySize.Width / 4, GridUnitType.Absolute) });
			odometerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((DisplaySize.Width / 4) - UIConstants.DefaultRightPadding, GridUnitType.Absolute) });

			// The odometer rows are only placed when the setting is on; otherwise header and grid
			// are hidden here, and the bindings further down are skipped too, so nothing can make
			// them visible again.
			if (App.Settings.UseOdometer)
			{
				// The row counter from the main grid is reused and reset to the odometer grid's
				// first row.
				row = 0;
				odometerGrid.Children.Add(odometerStartLabel, 0, 1, row, row + 1);
				odometerGrid.Children.Add(odometerStartText, 1, 2, row, row + 1);
				row++;
				odometerGrid.Children.Add(odometerEndLabel, 0, 1, row, row + 1);
				odometerGrid.Children.Add(odometerEndText, 1, 2, row, row + 1);
			}
			else
			{
				odometerHeader.IsVisible = false;
				odometerGrid.IsVisible = false;
			}

			Grid totalGrid = new Grid
			{
				Padding = new Thickness(10, 5, 10, 5),
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			totalGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// One row holding the distance caption at the same quarter width as the other grids
			// and its value sized to fit.
			totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(DisplaySize.Width / 4, GridUnitType.Absolute) });
			totalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			totalGrid.Children.Add(distanceTextLabel, 0, 1, 0, 1);
			totalGrid.Children.Add(distanceText, 1, 2, 0, 1);

			StackLayout editStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = DisplaySize.Width,
				Padding = new Thickness(0, 0, 20, 0),
				Children = { notesEditView }
			};

			// Order of children is the on-screen order from top to bottom: icons, trip details,
			// odometer, total, notes.
			MBStackLayout content = new MBStackLayout
			{
				Orientation = StackOrientation.Vertical,
				Children = { iconStackLayout, tripHeader, allGrid, odometerHeader, odometerGrid, totalHeader, totalGrid, notesHeader, editStack }
			};

			// Only the content scrolls; the header bar is added outside the scroll view in the
			// root layout so it stays on top.
			ScrollView scrollView = new ScrollView
			{
				Content = content,
				IsClippedToBounds = true
			};

			// Added after the other children, so the reject button sits below the notes at the end
			// of the scroll.
			if (App.Settings.AllowSingleTripRejection)
				content.Children.Add(buttonStack);

			#region Data Row and Header Visibility
			// Captions get Trip as an explicit context because nothing set theirs before;
			// startTime and stopTime pass null because their context was set to Trip in the data
			// field bindings.
			MakeBinding(timeLabel, IsVisibleProperty, Trip, "UseTime");
			MakeBinding(timeSeparator, IsVisibleProperty, Trip, "UseTime");
			MakeBinding(startTime, IsVisibleProperty, null, "UseTime");
			MakeBinding(stopTime, IsVisibleProperty, null, "UseTime");

			// Hides the odometer header, the grid and each odometer row when the trip does not use
			// the odometer; with the odometer setting off they stay hidden.
			if (App.Settings.UseOdometer)
			{
				MakeBinding(odometerHeader, IsVisibleProperty, Trip, "UseOdometer");
				MakeBinding(odometerGrid, IsVisibleProperty, Trip, "UseOdometer");
				MakeBinding(odometerStartLabel, IsVisibleProperty, Trip, "UseOdometer");
				MakeBinding(odometerStartText, IsVisibleProperty, null, "UseOdometer");
				MakeBinding(odometerEndLabel, IsVisibleProperty, Trip, "UseOdometer");
				MakeBinding(odometerEndText, IsVisibleProperty, null, "UseOdometer");
			}

			// Same pattern as the time row: the caption needs Trip, while idFieldText already has
			// it from its text binding.
			MakeBinding(idFieldLabel, IsVisibleProperty, Trip, "UseIDField");
			MakeBinding(idFieldText, IsVisibleProperty, null, "UseIDField");
			#endregion

			#region Layout

			// The root fills the whole display and holds the fixed header above the scrolling
			// content.
			MBStackLayout layout = new MBStackLayout
			{
				WidthRequest = DisplaySize.Width,
				HeightRequest = DisplaySize.Height,
				Padding = UIConstants.RootLayoutPadding,
				VerticalOptions = LayoutOptions.Start,
				Children = { headerBar, scrollView }
			};
			// Swipes on the root layout are routed to a handler that only reacts to a
			// left-to-right swipe.
			layout.Swipe += RootLayout1_Swipe;

			this.SetMBBackground();
			// Assigning Content last means the page shows only the fully built layout.
			Content = layout;
			#endregion
		}

		#endregion

		private void RootLayout1_Swipe(object sender, SwipeEventArgs e)
		{
			// Any other swipe direction is ignored.
			if (e.Direction == Controls.SwipeDirection.SwipeLeftToRight)
			{
				GoBack();
			}
		}

		void rootLayout1_Swipe(object sender, SwipeEventArgs e)
		{
			if (e.Direction == Controls.SwipeDirection.SwipeLeftToRight)
			{
				GoBack();
			}
		}

		#region Trip Transfer

		/// <summary>
		/// Handles a trip being rejected by switching to the RejectCommentForm
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void RejectButton_Clicked(object sender, EventArgs e)
		{
			// Uses the shared flag, so a reject tap during a back transition or a repeated tap is
			// dropped.
			if (isNavigating)
				return;
			isNavigating = true;
			// Passes both the trip and the report it belongs to, so the comment form has the
			// context it needs for this trip.
			await this.NavigateTo(new RejectCommentForm(Trip, Report, null));
			isNavigating = false;
		}

		#endregion

		#region Appearance

		protected override void OnAppearing()
		{
			if (Trip != null && App.Settings.AllowSingleTripRejection)
			{
			}
			// The base handler still runs for every appearance of the page.
			base.OnAppearing();
		}

		/// <summary>
		/// Return to previous screen (TripsForm)
		/// </summary>
		public async void GoBack()
		{
			// Shared by the swipe handler; returns at once if any navigation from this page is
			// already in progress.
			if (isNavigating)
				return;
			isNavigating = true;
			await this.NavigateBack();
			isNavigating = false;
		}

		#endregion
	}
}
