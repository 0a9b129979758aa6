// Stands in for Mono.Android's Android.Graphics (Color, Paint), Android.Util (display metrics, runtime
// exception), Android.Net (Uri) and Android.Webkit (WebView).
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static implicit operator int(Color color) => color.ToArgb();

        public static Color DarkGray => new Color(0x44, 0x44, 0x44, 0xff);
    }

    public class Paint : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    /// <summary>
    /// This stub derives straight from System.Exception, whereas Mono.Android's class derives from
    /// Java.Lang.RuntimeException, so a catch of that Java type does not catch it here.
    /// </summary>
    public class AndroidRuntimeException : System.Exception
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }

    public enum ComplexUnitType
    {
        Px = 0
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        // This phone's screen: 1080 x 1920 pixels at density 3 (360 x 640 device units).
        internal const int PhoneWidthPixels = 1080;
        internal const int PhoneHeightPixels = 1920;
        internal const float PhoneDensity = 3f;

        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString);
        }

        sealed class StringUri : Uri
        {
            readonly string text;

            public StringUri(string text)
            {
                this.text = text;
            }

            public override string ToString() => text;
        }
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context)
        {
        }
    }
}
