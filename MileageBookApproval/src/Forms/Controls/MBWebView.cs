/*
 * Provides a web view whose helper builds an HTML source from a string, recoloring white text and
 * swapping calculator log placeholder words for localized strings.
 */
using System;
using Xamarin.Forms;

using MileageBook.Approval.Forms.UI;
using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Forms.Controls
{
	public class MBWebView : WebView
	{
		public MBWebView ()
		{
		}

		public static HtmlWebViewSource CreateHtmlSource(string html)
		{
			HtmlWebViewSource returnVal = new HtmlWebViewSource ();
			// Outside iOS, a base URL from the platform IBaseUrl service is set, so that relative
			// references in the HTML resolve against it.
			if (Device.RuntimePlatform != Device.iOS)
				returnVal.BaseUrl = DependencyService.Get<IBaseUrl> ().Get ();
			// This is plain substring replacement, so every occurrence is swapped, including
			// inside longer words.
			string doc = html.Replace ("color:white", "color:#173246");
			doc = doc.Replace ("CalculatorLogTotal", LocalizationManager.GetString("CalculatorLogTotal"));
			doc = doc.Replace ("CalculatorLogRate", LocalizationManager.GetString("CalculatorLogRate"));
			doc = doc.Replace ("CalculatorLogQty", LocalizationManager.GetString("CalculatorLogQty"));
			doc = doc.Replace ("CalculatorLogType", LocalizationManager.GetString("CalculatorLogType"));

			returnVal.Html = doc;

			return returnVal;
		}
	}
}
