/*
 * Shows a page with a back-button header and a "Not Implemented" label centred below it. A tap on
 * the back button and a left-to-right swipe both await NavigateBack; neither has a re-entry guard.
 * On iOS the layout gets 20 of top padding, and the header is also placed 20 down.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MileageBook.Approval.Forms.Data;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using MileageBook.Approval.Forms.Controls;

namespace MileageBook.Approval.Forms
{
	public partial class SubstituteForm : ContentPage
	{
		public SubstituteForm()
		{
			TrackerManager.Track("Substitute form opened");

			NavigationPage.SetHasNavigationBar(this, false);

			InitializeComponent();

			var tapGesture = new TapGestureRecognizer();
			tapGesture.Command = new Command(async () =>
			{
				await this.NavigateBack();
			});

			var headerLayout = MBPageHeader.Create(
				LocalizationManager.GetString("SubstituteFormTitle"),
				ImageSources.BackButton,
				tapGesture,
				null,
				null);

			var message = new MBLabel { Text = "Not Implemented" };

			var mainLayout = new MBRelativeLayout
			{
				WidthRequest = DisplaySize.Width,
				HeightRequest = DisplaySize.Height,
				Padding = new Thickness(0, AppDevice.OnPlatform<int>(iOS: 20, Android: 0, WinPhone: 0), 0, 0),
				VerticalOptions = LayoutOptions.Start
			};

			mainLayout.Children.Add(headerLayout,
				Constraint.RelativeToParent((p) =>
				{
					return 0;
				}),
				Constraint.RelativeToParent((p) =>
				{
					return AppDevice.OnPlatform<int>(iOS: 20, Android: 0, WinPhone: 0);
				})
			);

			mainLayout.Children.Add(message,
				Constraint.RelativeToParent((p) => 
				{ 
					var width = message.Width;
					// Before the label is measured its Width is not positive, so 306 is used for
					// centring instead; a parent 375 wide gives (375 - 306) / 2 = 34.5.
					if (width <= 0) width = 306;
					return (p.Width - width) / 2;
				}),
				Constraint.RelativeToParent((p) => 
				{ 
					var height = message.Height;
					// The same fallback applies to height, using 20; a parent 667 high gives (667
					// - 20) / 2 = 323.5.
					if (height <= 0) height = 20;
					return (p.Height - height) / 2;
				})
			);

			mainLayout.Swipe += async delegate (object sender, SwipeEventArgs e)
			{
				if (e.Direction == Controls.SwipeDirection.SwipeLeftToRight)
				{
					await this.NavigateBack();
				}
			};

			this.SetMBBackground();

			Content = mainLayout;
		}
	}
}
