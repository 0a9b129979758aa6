/*
 * Holds the fixed sizes, paddings and colours the pages share, so a change made here reaches every
 * page that uses the value. Sizes are in Xamarin.Forms device-independent units, and Thickness(0)
 * means no padding on any side.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.UI
{
    /// <summary>
    /// Sizes, paddings and colours shared by the pages.
    /// </summary>
    public static class UIConstants
    {
        public const double DefaultTextSize = 16;
        public const double PageHeaderTextSize = 20;
        public const double TripCellTextSize = 12;

        public const double DefaultPadding = 10;
        public const double DefaultTopPadding = 10;
        public const double DefaultBottomPadding = 10;
        public const double DefaultLeftPadding = 10;
        public const double DefaultRightPadding = 10;
        public static readonly Thickness RootLayoutPadding = new Thickness(0);
        public static readonly Thickness TextBarPadding = new Thickness(0);

        public const double ButtonWidth = 140;
        public const double ButtonHeight = 45;

        public const double PageHeaderHeight = 40;
        public const double PageHeaderButtonHeightAndWidth = 30;

        public const double LoginControlWidth = 260;
        public const double LoginBoxWidth = 280;
        /// <summary>
        /// Transparent, so whatever lies behind the login box shows through it.
        /// </summary>
        public static readonly Color LoginBoxBackgroundColor = Color.Transparent;

        /// <summary>
        /// A light grey: red, green and blue are each 247 out of 255.
        /// </summary>
        public static readonly Color EditorBackgroundColor = Color.FromRgb(247, 247, 247);

        /// <summary>
        /// Declared as an int, unlike the other sizes, because ListView.RowHeight is an int.
        /// </summary>
        public const int ReportsListViewRowHeight = 420;
        public const double TripGroupCellHeight = 50;
        public const double TripTypeBulletSize = 12;

        public const double WebViewWidth = 280;
        public const double WebViewHeight = 120;
    }
}
