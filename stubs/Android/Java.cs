// Stands in for Mono.Android's Java.Lang.Object and Java.Net.URI: the base of the bound Android
// classes, and the URI the notification hub's connection string is built from.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Net
{
    public sealed class URI : Java.Lang.Object
    {
        readonly Uri uri;

        public URI(string str)
        {
            uri = new Uri(str, UriKind.RelativeOrAbsolute);
        }

        public override string ToString()
        {
            return uri.OriginalString;
        }
    }
}
