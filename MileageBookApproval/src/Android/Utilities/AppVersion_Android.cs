using System;

using Android.Content;
using Android.Content.PM;

using Plugin.CurrentActivity;

using MileageBook.Approval.Forms.Utilities;

namespace MileageBook.Approval.Android.Utilities
{
	public class AppVersion_Android : IAppVersion
	{
		public string GetAppVersion()
		{
			// "?" is returned when no context is available.
			string app_Version = "?";

			// this is back flipped in the app startup as CrossCurrentActivity comes null
			if (CrossCurrentActivity.Current.AppContext != null)
			{
				// The AppContext's PackageManager, so no Activity is needed (none is current at
				// startup or in the background).
				app_Version = CrossCurrentActivity.Current.AppContext.PackageManager
											  .GetPackageInfo(CrossCurrentActivity.Current.AppContext.PackageName, 0)
											  .VersionName;

				return app_Version;
			}
			else if (global::Android.App.Application.Context != null)
			{
				app_Version = global::Android.App.Application.Context.PackageManager
											  .GetPackageInfo(global::Android.App.Application.Context.PackageName, 0)
											  .VersionName;

				return app_Version;
			}
			else
				return app_Version;
		}
	}
}
