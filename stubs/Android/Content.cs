// Stands in for Mono.Android's Android.Content (Context, Intent), Android.Content.PM (package
// manager) and Android.Content.Res (resources). The app's package and version come from its
// Android/Properties/AndroidManifest.xml and its strings from Android/Resources/values/strings.xml,
// both read from the program's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        public virtual string PackageName => AppManifest.Package;

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual Resources Resources => Resources.App;

        public virtual Context ApplicationContext => Application.Context;

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return AndroidPhone.GetSystemService(name);
        }

        /// <summary>Starts that activity: it is created and brought to the front.</summary>
        public virtual void StartActivity(Type type)
        {
            AndroidPhone.StartActivity(type, new Intent(this, type));
        }

        /// <summary>
        /// An intent for another app (a link, the store): it is recorded. As on Android, a context
        /// that is not an activity starts one only in a new task.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            if (!(this is Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            AndroidPhone.RecordIntent(intent);
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// Both arguments are ignored in this stub, so the intent names no target component, unlike
        /// Mono.Android, which sets the component to that class.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
        }

        public string Action { get; set; }
        public global::Android.Net.Uri Data { get; private set; }
        public Bundle Extras { get; private set; }
        public ActivityFlags Flags { get; set; }

        public Intent SetData(global::Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            if (Extras == null)
                Extras = new Bundle();
            Extras.PutString(name, value);
            return this;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    /// <summary>The app's Android/Properties/AndroidManifest.xml.</summary>
    static class AppManifest
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static XElement root;

        static XElement Root => root ??= XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Android", "Properties", "AndroidManifest.xml")).Root;

        public static string Package => (string)Root.Attribute("package");
        public static string VersionName => (string)Root.Attribute(AndroidNs + "versionName");
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Only this app's package is installed here.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AppManifest.Package)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { VersionName = AppManifest.VersionName };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        const int StringIdBase = 0x7f0c0000;
        const int DrawableIdBase = 0x7f020000;

        internal static readonly Resources App = new Resources();

        List<(string Name, string Value)> strings;
        readonly List<string> drawables = new List<string>();

        List<(string Name, string Value)> Strings
        {
            get
            {
                if (strings == null)
                {
                    var file = Path.Combine(AppContext.BaseDirectory, "Android", "Resources", "values", "strings.xml");
                    strings = XDocument.Load(file).Root.Elements("string")
                        .Select(e => ((string)e.Attribute("name"), Unescape(e.Value)))
                        .ToList();
                }
                return strings;
            }
        }

        /// <summary>
        /// The id of the named resource of that type, or 0 when the app has none: strings come
        /// from values/strings.xml, drawables and mipmaps from image files beside it.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // A fully qualified name such as package:type/entry, which Android accepts with a null
            // defType, gives 0 here, since the type must come from defType.
            if (name == null || (defPackage != null && defPackage != AppManifest.Package))
                return 0;
            if (defType == "string")
            {
                int index = Strings.FindIndex(s => s.Name == name);
                // String ids are the base plus the entry's position in strings.xml, so they follow
                // file order, whereas Android uses ids generated at build time. For example, the
                // third string element gets the base plus 2.
                return index < 0 ? 0 : StringIdBase + index;
            }
            if (defType == "drawable" || defType == "mipmap")
            {
                var folder = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Android", "Resources"));
                if (!folder.Exists || !folder.EnumerateDirectories(defType + "*").Any(d => d.EnumerateFiles(name + ".*").Any()))
                    return 0;
                lock (drawables)
                {
                    var key = defType + "/" + name;
                    if (!drawables.Contains(key))
                        drawables.Add(key);
                    // Drawable and mipmap ids are handed out in the order names are first looked
                    // up, so one name can get different ids in different runs, whereas Android's
                    // ids are fixed at build time.
                    return DrawableIdBase + drawables.IndexOf(key);
                }
            }
            return 0;
        }

        public string GetString(int id)
        {
            int index = id - StringIdBase;
            if (index < 0 || index >= Strings.Count)
                throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return Strings[index].Value;
        }

        /// <summary>Android's reading of a string resource: quotes and backslash escapes.</summary>
        static string Unescape(string raw)
        {
            var text = new StringBuilder();
            bool quoted = false, space = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (!quoted && char.IsWhiteSpace(c))
                {
                    space = text.Length > 0;
                    continue;
                }
                if (space)
                    text.Append(' ');
                space = false;
                if (c == '"')
                    quoted = !quoted;
                else if (c == '\\' && i + 1 < raw.Length)
                {
                    char next = raw[++i];
                    if (next == 'n')
                        text.Append('\n');
                    else if (next == 't')
                        text.Append('\t');
                    else if (next == 'u' && i + 4 < raw.Length)
                    {
                        text.Append((char)Convert.ToInt32(raw.Substring(i + 1, 4), 16));
                        i += 4;
                    }
                    else
                        text.Append(next);
                }
                else
                    text.Append(c);
            }
            return text.ToString();
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}
