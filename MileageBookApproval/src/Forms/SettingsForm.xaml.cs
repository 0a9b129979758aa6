/*
 * Builds the settings page in code after InitializeComponent: a header with a back button, a label
 * with the logged-in user's email, and a switch for fingerprint or face login. The switch reads
 * its start state from App.Settings and writes changes back. The back-button tap and a
 * left-to-right swipe on the details area both lead to GoBack. The constructor reads
 * App.AppStorage.LoggedInUser, so a user must be logged in before this page is built.
 */
using System;
using MileageBook.Approval.Forms.Controls;
using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;
using MileageBookApprovalApp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileageBook.Approval.Forms
{
    public partial class SettingsForm : ContentPage
    {
        public SettingsForm()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            TrackerManager.Track("Settings form opened");

            InitializeComponent();

            var goBackTap = new TapGestureRecognizer { Command = new Command(() => GoBack()) };

            var header = MBPageHeader.Create
            (
                LocalizationManager.GetString("SettingsFormTitle"),
                backButtonImageSource: ImageSources.BackButton,
                backButtonTap: goBackTap
            );

            var accountLabel = new MBLabel { Text = LocalizationManager.GetLabelString("Account") + " " + App.AppStorage.LoggedInUser.EmailAddress };

            // The label wording depends on whether the device supports face recognition, but both
            // wordings control the same UseFingerprintLogin setting.
            var useTouchIDLabel = new MBLabel { Text = LocalizationManager.GetLabelString(DeviceInfo.SupportsFaceRecognition() ? "UseFaceID" : "UseTouchID"), VerticalOptions = LayoutOptions.Center };
            // The switch starts on only when the setting is exactly Yes; any other value shows it
            // off.
            var useTouchIDControl = new Switch { IsToggled = App.Settings.UseFingerprintLogin == Data.Settings.FingerprintLoginType.Yes };
            // The handler is attached after IsToggled is set, so the initial value does not
            // trigger a save.
            useTouchIDControl.Toggled += useTouchIDControl_Toggled;

            var useTouchIDStack = new MBStackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20, VerticalOptions = LayoutOptions.Center };
            useTouchIDStack.Children.Add(useTouchIDLabel);
            useTouchIDStack.Children.Add(useTouchIDControl);

            // The toggle is hidden for AD accounts and for any email address containing this text,
            // compared in lower case.
            useTouchIDStack.IsVisible = !App.AppStorage.LoggedInUser.IsADAccount && !App.AppStorage.LoggedInUser.EmailAddress.ToLower().Contains("appstoreapprovalreview");

            var detailsStack = new MBStackLayout
            {
                Padding = new Thickness(10, 5, 10, 5),
                Spacing = 20,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };

            detailsStack.Children.Add(accountLabel);
            detailsStack.Children.Add(useTouchIDStack);

            detailsStack.Swipe += (object s, SwipeEventArgs e) =>
            {
                // Swipes in any other direction are ignored.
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

        private void useTouchIDControl_Toggled(object sender, ToggledEventArgs e)
        {
            // Maps the switch state to Yes or No, then Update persists it immediately on each
            // toggle.
            App.Settings.UseFingerprintLogin = e.Value ? Data.Settings.FingerprintLoginType.Yes : Data.Settings.FingerprintLoginType.No;
            App.Settings.Update();
        }

        /// <summary>
        /// async void, so the tap command and the swipe handler can call it without awaiting.
        /// </summary>
        public async void GoBack()
        {
            await this.NavigateBack();
        }
    }
}
