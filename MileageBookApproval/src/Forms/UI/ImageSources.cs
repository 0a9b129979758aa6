namespace MileageBook.Approval.Forms.UI
{
    using Utilities;
    using Xamarin.Forms;

    /// <summary>
    /// Class ImageSources.
    /// </summary>
    public static class ImageSources
    {
        /// <summary>
        /// The map pin
        /// </summary>
        public static string MapPin = AppDevice.OnPlatform<string>("mileagebook_pin.png", "@drawable/mileagebook_pin", "mileagebook_pin.png");

        /// <summary>
        /// The login button
        /// </summary>
        public static string LoginButton = AppDevice.OnPlatform<string>("button_login.png|button_login_pressed.png", "@drawable/universal_button", "Button.png|ButtonPressed.png");

        /// <summary>
        /// The universal button
        /// </summary>
        public static string UniversalButton = AppDevice.OnPlatform<string>("button_universal.png|button_universal_pressed.png", "@drawable/universal_button", "Button.png|ButtonPressed.png");

        /// <summary>
        /// The show map button
        /// </summary>
        public static ImageSource ShowMapButton = ImageSource.FromFile(AppDevice.OnPlatform<string>("icon_map_top_bar.png",
                                                                                                "icon_map_top_bar.png",
                                                                                                "MapIcon.png"));

        /// <summary>
        /// The center map button
        /// </summary>
        public static ImageSource CenterMapButton = ImageSource.FromFile(AppDevice.OnPlatform<string>("icon_center_map_top_bar.png",
                                                                                                "icon_center_map_top_bar.png",
                                                                                                "MapIcon.png"));

        /// <summary>
        /// The sixty days rule button
        /// </summary>
        public static ImageSource SixtyDaysRuleButton = ImageSource.FromFile(AppDevice.OnPlatform<string>("icon_60_days_rule.png",
                                                                                             "icon_60_days_rule.png",
                                                                                             "ApplicationBar.Select.png"));

        /// <summary>
        /// The menu button
        /// </summary>
        public static ImageSource OptionsMenuButton = ImageSource.FromFile(AppDevice.OnPlatform<string>("ButtomDropdown.png",
                                                                                             "menu_button_new.png",
                                                                                             "ApplicationBar.Select.png"));

        /// <summary>
        /// The trips menu button
        /// </summary>
        public static ImageSource TripsMenuButton = ImageSource.FromFile(AppDevice.OnPlatform<string>("button_report.png",
                                                                                             "button_report.png",
                                                                                             "ApplicationBar.Select.png"));

        /// <summary>
        /// The back button
        /// </summary>
        public static ImageSource BackButton = ImageSource.FromFile(AppDevice.OnPlatform<string>("arrow_left.png",
                                                                                             "arrow_left.png",
                                                                                             "ArrowLeft.png"));

        /// <summary>
        /// The text bar
        /// </summary>
        public static ImageSource TextBar = ImageSource.FromFile(AppDevice.OnPlatform<string>("bar_date.png",
                                                                                             "bar_text.png",
                                                                                             "TextBar.png"));

        /// <summary>
        /// The page header
        /// </summary>
        public static ImageSource PageHeader = ImageSource.FromFile(AppDevice.OnPlatform<string>(AppDevice.IsiPhoneX ? "bar_top_iphoneX@3x.png" : "bar_top.png",
                                                                                             "bar_top.png",
                                                                                             "PageHeader.png"));

        /// <summary>
        /// The login background
        /// </summary>
        public static ImageSource BackgroundLogin = ImageSource.FromFile(AppDevice.OnPlatform<string>(AppDevice.IsiPhoneX ? "bg_approval_login_x@3x.png" : "bg_approval_login.png",
                                                                                             "bg_approval_login.png",
                                                                                             "AppBackground.png"));

        /// <summary>
        /// The inputfield background
        /// </summary>
        public static string InputfieldBackground = AppDevice.OnPlatform<string>("",
                                                                                             "@drawable/inputfield",
                                                                                             "inputfield.png");

        /// <summary>
        /// The trip type bullet
        /// </summary>
        public static ImageSource TripTypeBullet = ImageSource.FromFile(AppDevice.OnPlatform<string>("Checkmark.png",
                                                                                             "checkmark.png",
                                                                                             "ArrowLeft.png"));

        /// <summary>
        /// The approval logo
        /// </summary>
        public static ImageSource ApprovalLogo = ImageSource.FromFile(AppDevice.OnPlatform<string>("logo_approval.png",
                                                                                             "logo_approval.png",
                                                                                             "logo_approval.png"));
    }
}
