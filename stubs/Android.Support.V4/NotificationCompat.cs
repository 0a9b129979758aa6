// Stands in for the Android support library's NotificationCompat (Android.Support.V4.App): builds
// the Notification the notification manager records.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Notification Build()
            {
                return new Notification
                {
                    Title = notification.Title,
                    Text = notification.Text
                };
            }
        }

        public class BigTextStyle : Java.Lang.Object
        {
            readonly Builder builder;

            public BigTextStyle(Builder builder)
            {
                this.builder = builder;
            }

            /// <summary>
            /// The text is dropped here, so the built Notification carries only the title and
            /// content text, whereas the support library shows this text as the expanded body.
            /// </summary>
            public BigTextStyle BigText(string text)
            {
                return this;
            }

            public Notification Build()
            {
                return builder.Build();
            }
        }
    }
}
