// Stand-in for the Android types and members that the Android head uses. An Activity is created
// and driven by ActivityManager (the device host plays Android's part); notifications posted
// through NotificationManager are kept for the device host to show; a PendingIntent carries its
// Intent back to the activity when its notification is tapped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 33 in this stub, whereas Android reports the level of the
            /// device it runs on. Checks against these codes therefore always see the newest level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// The pid is ignored: this stub ends the current process with exit code 0, whereas Android
        /// kills the process with that pid.
        /// </summary>
        public static void KillProcess(int pid) => Environment.Exit(0);
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _uri;

        private Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uri) => new Uri(uri);

        public override string ToString() => _uri;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            Argb = argb;
        }

        public int Argb { get; }

        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Transparent => new Color(0);

        public static explicit operator int(Color color) => color.Argb;
    }

    public class Bitmap
    {
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Ignores the resources and the id and returns an empty Bitmap, where Android decodes the
        /// image and gives null when it cannot.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources resources, int id) => new Bitmap();
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Medium = 160,
        High = 240,
        Xhigh = 320
    }
}

namespace Android.Content.Res
{
    public class Configuration
    {
        /// <summary>16 is "night no": the app shows its light theme.</summary>
        public int UiMode { get; set; } = 16;
    }

    public class Resources
    {
        public Configuration Configuration { get; } = new Configuration();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        FullUser = 13
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var version = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);
            // The package name and flags are ignored and the version comes from the entry
            // assembly. Version 2.3 gives name "2.3" and, with no build part (Build is -1), code
            // 1. Android throws NameNotFoundException for an unknown package.
            return new PackageInfo { VersionName = $"{version.Major}.{version.Minor}", VersionCode = version.Build < 0 ? 1 : version.Build };
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 67108864
    }

    public class Intent
    {
        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        /// <summary>The activity the intent starts.</summary>
        public Type Component { get; }

        public ActivityFlags Flags { get; private set; }

        public Android.Net.Uri Data { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;
    }

    public class ContentResolver
    {
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(new System.Uri(uri.ToString()).LocalPath);
    }

    public class Context
    {
        public const string NotificationService = "notification";

        private static readonly Android.App.NotificationManager Notifications = new Android.App.NotificationManager();

        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public virtual Context ApplicationContext => this;

        public virtual string PackageName => "de.education.app";

        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual object GetSystemService(string name) => name == NotificationService ? Notifications : null;

        /// <summary>
        /// The string resource of that id, read from Resources/values/strings.xml of the app
        /// (the class Resource.String of the app's assembly names the ids).
        /// </summary>
        public string GetString(int id)
        {
            var names = GetType().Assembly.GetTypes().FirstOrDefault(t => t.FullName != null && t.FullName.EndsWith(".Resource+String"));
            var name = names?.GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml");
            // Gives null when the id or its name is not found, where Android throws
            // Resources.NotFoundException for an unknown id.
            return XDocument.Load(file).Root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
        }
    }

    public class ContextWrapper : Context
    {
        private readonly Context _base;

        public ContextWrapper(Context context)
        {
            _base = context;
        }

        /// <summary>
        /// With a null base context these fall back to the wrapper's own values; Android's
        /// ContextWrapper has no such fallback.
        /// </summary>
        public override Android.Content.Res.Resources Resources => _base?.Resources ?? base.Resources;
        public override Context ApplicationContext => _base?.ApplicationContext ?? this;
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        DrawsSystemBarBackgrounds = int.MinValue
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LightStatusBar = 8192
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0
    }

    public class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class WindowManagerLayoutParams
    {
        /// <summary>-1 follows the system's brightness; 0 to 1 sets it.</summary>
        public float ScreenBrightness { get; set; } = -1;
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public View DecorView { get; } = new View();

        public Android.Graphics.Color StatusBarColor { get; private set; }

        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        public int MinimumFontSize { get; set; }
    }

    public class WebView
    {
        public WebSettings Settings { get; } = new WebSettings();

        public Android.Graphics.Color BackgroundColor { get; private set; }

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public Android.Content.Intent Intent { get; internal set; }

        public int ThemeResource { get; private set; }

        public bool IsFinishing { get; private set; }

        public void SetTheme(int resId) => ThemeResource = resId;

        /// <summary>
        /// Only sets IsFinishing and never runs OnPause, unlike Android, which goes on to pause and
        /// destroy the activity.
        /// </summary>
        public void Finish() => IsFinishing = true;

        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
        }
    }

    /// <summary>Plays Android's part in starting and pausing activities.</summary>
    public static class ActivityManager
    {
        /// <summary>Creates the intent's activity and runs OnCreate with a bundle, then OnResume.</summary>
        public static Activity Launch(Android.Content.Intent intent)
        {
            var activity = (Activity)System.Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            // Even a first launch gets an empty Bundle here, where Android passes null, so
            // checking savedInstanceState for null cannot tell a first start.
            activity.OnCreate(new Android.OS.Bundle());
            activity.OnResume();
            return activity;
        }
    }

    public class Service : Android.Content.ContextWrapper
    {
        public Service() : base(null)
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public enum NotificationVisibility
    {
        Private = 0
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    public class PendingIntent
    {
        private PendingIntent(Android.Content.Intent intent)
        {
            Intent = intent;
        }

        public Android.Content.Intent Intent { get; }

        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
            => new PendingIntent(intent);

        /// <summary>The user taps the notification: its activity starts with the intent.</summary>
        public Activity Send() => ActivityManager.Launch(Intent);
    }

    public class Notification
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int SmallIcon { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public bool AutoCancel { get; private set; }
        public string ChannelId { get; private set; }

        public class Builder
        {
            private readonly Notification _notification = new Notification();

            public Builder(Android.Content.Context context)
            {
            }

            public Builder(Android.Content.Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// Returns the same Notification on every call, so setters used after Build still
            /// change it; Android builds a new Notification each time.
            /// </summary>
            public Notification Build() => _notification;
        }
    }

    /// <summary>Keeps the posted notifications, by id, for the device host to show.</summary>
    public class NotificationManager
    {
        private readonly Dictionary<int, Notification> _posted = new Dictionary<int, Notification>();

        public static NotificationManager Current { get; private set; }

        public NotificationManager()
        {
            Current = this;
        }

        public List<NotificationChannel> Channels { get; } = new List<NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel whose id is already known is ignored, whereas Android updates the name and
            // some settings of the existing channel.
            lock (_posted)
                if (Channels.All(c => c.Id != channel.Id))
                    Channels.Add(channel);
        }

        public void Notify(int id, Notification notification)
        {
            lock (_posted)
                _posted[id] = notification;
        }

        public IReadOnlyList<KeyValuePair<int, Notification>> Posted
        {
            get
            {
                lock (_posted)
                    return _posted.ToList();
            }
        }

        /// <summary>The user taps the notification; an auto-cancel one goes away.</summary>
        public Activity Tap(int id)
        {
            Notification notification;
            lock (_posted)
            {
                if (!_posted.TryGetValue(id, out notification))
                    return null;
                if (notification.AutoCancel)
                    _posted.Remove(id);
            }
            return notification.ContentIntent?.Send();
        }
    }
}
