using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Plugin.CurrentActivity;

namespace MileageBook.Approval.Android
{
    /// <summary>
    /// The process's Application: created before any activity.
    /// </summary>
    [Application]
    public class AndroidApplication : Application
    {
        static Context appContext;

        public AndroidApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            appContext = ApplicationContext;

            // The platform services read the current activity and the app context from here.
            CrossCurrentActivity.Current.Init(this);
        }

        public static Context GetAppContext()
        {
            return appContext;
        }
    }
}
