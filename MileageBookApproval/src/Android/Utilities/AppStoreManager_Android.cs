/*
 * Opens the MileageBook store listing with the market: scheme, which the store app handles. If
 * starting that activity throws for any reason, it retries with the web address of the same
 * listing. An exception from that second attempt is not caught here.
 */
using System;
using Android.Content;
using MileageBook.Approval.Forms.Utilities;
using Plugin.CurrentActivity;

namespace MileageBook.Approval.Android.Utilities
{
    class AppStoreManager_Android : IAppStoreManager
    {
        public void OpenMileageBookApp()
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetData(global::Android.Net.Uri.Parse("market://details?id=com.DorleRa.MileageBook.Android"));
            // Started from the application context, not an activity, so it needs a task of its own.
            intent.AddFlags(ActivityFlags.NewTask);

            try
            {
                CrossCurrentActivity.Current.AppContext.StartActivity(intent);
            }
            catch
            {
                intent = new Intent(Intent.ActionView);
                intent.SetData(global::Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=com.DorleRa.MileageBook.Android"));
                intent.AddFlags(ActivityFlags.NewTask);
                CrossCurrentActivity.Current.AppContext.StartActivity(intent);
            }
        }
    }
}
