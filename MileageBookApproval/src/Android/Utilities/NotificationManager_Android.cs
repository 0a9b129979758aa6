/*
 * Starts push registration for the current app context. Initialize must come before Register so
 * the notification hub exists when the registration callback arrives.
 */
using System;
using Android.Util;
using MileageBook.Approval.Android;
using MileageBook.Approval.Forms.Utilities;
using MileageBookApprovalApp;
using Plugin.CurrentActivity;
using WindowsAzure.Messaging;

namespace MileageBook.Approval.Android.Utilities
{
    class NotificationManager_Android : INotificationManager
    {
        public void RegisterForNotifications()
        {
            NotificationService.Initialize(CrossCurrentActivity.Current.AppContext);
            NotificationService.Register(CrossCurrentActivity.Current.AppContext);
        }
    }
}
