/*
 * A content page base whose appearing and disappearing overrides only call the base class.
 */
using Xamarin.Forms;

namespace MileageBook.Approval.Forms.Controls { 
	public class MBContentPage : ContentPage
	{
        protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		protected override void OnDisappearing ()
		{
            base.OnDisappearing();
		}
	}
}
