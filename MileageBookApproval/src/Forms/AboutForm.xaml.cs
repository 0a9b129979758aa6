/*
 * Builds an about page entirely in code: a custom header with a back button, then a centered stack
 * with the logo above a localized version label. Both the header's back tap and a left-to-right
 * swipe on the details area lead to GoBack.
 */
using System;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileageBook.Approval.Forms
{
    public partial class AboutForm : ContentPage
    {
        public AboutForm()
        {
            // This is logged on construction, so it counts each new instance rather than each time
            // the form appears.
            TrackerManager.Track("About form opened");

            // The system navigation bar is hidden because the header built below supplies its own
            // title and back button.
            NavigationPage.SetHasNavigationBar(this, false);

            // Content is assigned at the end of the constructor, which replaces whatever content
            // the markup sets here.
            InitializeComponent();

            var goBackTap = new TapGestureRecognizer { Command = new Command(() => GoBack()) };

            var header = MBPageHeader.Create
            (
                LocalizationManager.GetString("AboutFormTitle"),
                backButtonImageSource: ImageSources.BackButton,
                backButtonTap: goBackTap
            );

            var appVersionLabel = new MBLabel
            {
                Text = string.Format(LocalizationManager.GetString("AppVersionFmt"), AppVersion.GetAppVersion()),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var logo = new StackLayout
            {
                Padding = new Thickness(0, DisplaySize.Height / 6, 0, 0),
                Children = { new Image { Source = ImageSources.ApprovalLogo } }
            };

            var detailsStack = new MBStackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Spacing = 20,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            // The stack shows its children in the order they are added, so the logo sits above the
            // version text.
            detailsStack.Children.Add(logo);
            detailsStack.Children.Add(appVersionLabel);

            detailsStack.Swipe += (object s, SwipeEventArgs e) =>
            {
                // Only a right swipe on the details area navigates back.
                if (e.Direction == Controls.SwipeDirection.SwipeLeftToRight)
                {
                    GoBack();
                }
            };

            this.SetMBBackground();

            var mainLayout = new StackLayout { Padding = UIConstants.RootLayoutPadding };
            mainLayout.Children.Add(header);
            mainLayout.Children.Add(detailsStack);

            this.Content = mainLayout;
        }

        /// <summary>
        /// The tap command and the swipe handler both call this without awaiting, so they return
        /// before navigation finishes.
        /// </summary>
        public async void GoBack()
        {
            await this.NavigateBack();
        }
    }
}
