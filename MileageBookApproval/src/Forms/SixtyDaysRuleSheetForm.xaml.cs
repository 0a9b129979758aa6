/*
 * Builds a page without a navigation bar that shows the totals list for one trip report beneath a
 * header with a back button. The rows come from SixtyDaysRuleSheetTotalItem.GetItems, keyed by the
 * report's ID, and are loaded once in the constructor. Selecting a row is undone straight away, so
 * the list only displays data. A tap on the header's back button and a left-to-right swipe both go
 * back, but only the tap is guarded against repeated presses.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.Controls;

namespace MileageBook.Approval.Forms
{
	public partial class SixtyDaysRuleSheetForm : ContentPage
	{
		#region Constants
		public const string BIND_ITEMS = "Items";
		#endregion

		#region Fields
		/// <summary>
		/// True while a back navigation started by a header tap is being awaited, so that further
		/// taps return early; the swipe path through GoBack does not check it.
		/// </summary>
		private bool isNavigating;
		#endregion

		#region Properties
		public TripReport Report { get; private set; }
		#endregion

		#region ViewElements
		ListView lvSheet;
		#endregion

		#region Constructors
		public SixtyDaysRuleSheetForm(TripReport report)
		{
			Report = report;

			NavigationPage.SetHasNavigationBar(this, false);

			InitializeComponent();

			TrackerManager.Track("Sixtydaysrulesheet form opened", "ReportID", Report.ReportID.ToString());

			var tapGesture = new TapGestureRecognizer();
			tapGesture.Command = new Command(async () =>
			{
				if (isNavigating)
				{
					return;
				}

				// The flag is set before the await and cleared after it, so a tap that comes in
				// while the page is still leaving does nothing.
				isNavigating = true;
				await this.NavigateBack();
				isNavigating = false;
			});

			var headerLayout = MBPageHeader.Create(
				LocalizationManager.GetString("SixtyDaysRuleSheetOverview"),
				ImageSources.BackButton,
				tapGesture,
				null,
				null);

			lvSheet = new MBListView
			{
				RowHeight = AppDevice.OnPlatform<int>(iOS: 40, Android: 40, WinPhone: 40),
				WidthRequest = DisplaySize.Width,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.StartAndExpand,
				IsPullToRefreshEnabled = false
			};

			lvSheet.ItemsSource = SixtyDaysRuleSheetTotalItem.GetItems(Report.ReportID);
			lvSheet.ItemTemplate = new DataTemplate(typeof(SixtyDaysRuleSheetItemCell));
			// Setting SelectedItem to null raises ItemSelected again with a null item; the early
			// return makes that second call do nothing, so no row stays highlighted.
			lvSheet.ItemSelected += delegate (object sender, SelectedItemChangedEventArgs e)
			{
				if (e.SelectedItem == null)
				{
					return;
				}

				((ListView)sender).SelectedItem = null;
			};

			var mainLayout = new MBRelativeLayout();

			mainLayout.Children.Add(headerLayout,
				Constraint.RelativeToParent((p) =>
				{
					return 0;
				}),
				Constraint.RelativeToParent((p) =>
				{
					return headerLayout.YConstraint;
				})
			);

			mainLayout.Children.Add(lvSheet,
				Constraint.RelativeToParent((p) =>
				{
					return 0;
				}),
				Constraint.RelativeToView(headerLayout, (p, v) =>
				{
					// The list starts at the bottom edge of the header.
					return v.Y + v.Height;
				}),
				Constraint.RelativeToParent((p) =>
				{
					return p.Width;
				}),
				Constraint.RelativeToParent((p) =>
				{
					// The list fills the height left below the header, minus 20 more on iOS
					// devices other than iPhone X; e.g. a parent of 800 and a header of 60 give
					// 720 there, and 740 on iPhone X or Android.
					return p.Height - headerLayout.Height - AppDevice.OnPlatform<int>(iOS: AppDevice.IsiPhoneX ? 0 : 20, Android: 0, WinPhone: 0);
				})
			);

			mainLayout.Swipe += OnGesture;

			this.SetMBBackground();

			Content = mainLayout;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Declared async void so the swipe handler can call it without awaiting; callers cannot
		/// await the navigation or catch its exceptions.
		/// </summary>
		public async void GoBack()
		{
			await this.NavigateBack();
		}

		private void OnGesture(object sender, SwipeEventArgs e)
		{
			if (e.Direction == Controls.SwipeDirection.SwipeLeftToRight)
			{
				GoBack();
			}
		}
		#endregion
	}
}
