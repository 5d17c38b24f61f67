// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init installs a headless platform (one UI
// thread, Device.PlatformServices, system resources, alerts and action sheets kept for the device
// host to show and answer), FormsAppCompatActivity.LoadApplication starts the App whose MainPage
// the device host shows, and the renderer base types the head derives from.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceStandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity and bundle are ignored; Init only installs the headless services and the
        /// dialog listener, and any later call returns at once.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.HeadlessPlatformServices();
            Device.Info = new Platform.Android.HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<Platform.Android.HeadlessSystemResources>();
            Platform.Android.HeadlessPlatform.ListenForDialogs();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The one UI thread: actions queued to it run in order, with its own synchronization context.</summary>
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private int _running;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>True while nothing is queued or running.</summary>
        public bool IsIdle => _queue.Count == 0 && Volatile.Read(ref _running) == 0;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref _running);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception from a queued action is written to the error stream and the
                    // loop goes on, where on Android an unhandled UI-thread exception ends the
                    // app.
                    Console.Error.WriteLine("[UI] " + e);
                }
                finally
                {
                    Interlocked.Decrement(ref _running);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
                d(state);
            else
                Run(() => d(state)).Wait();
        }

        /// <summary>Runs the action on the UI thread; the task ends when it has run.</summary>
        public Task Run(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _queue.Add(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }

    /// <summary>The headless platform's state that the device host shows: the UI thread and the open dialogs.</summary>
    public static class HeadlessPlatform
    {
        private static readonly List<object> Dialogs = new List<object>();
        private static readonly object Subscriber = new object();

        public static UiThread MainThread { get; } = new UiThread();

        /// <summary>The open alerts (AlertArguments) and action sheets (ActionSheetArguments), oldest first.</summary>
        public static IReadOnlyList<object> OpenDialogs
        {
            get
            {
                lock (Dialogs)
                    return Dialogs.ToArray();
            }
        }

        internal static void ListenForDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
            {
                lock (Dialogs)
                    Dialogs.Add(args);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                lock (Dialogs)
                    Dialogs.Add(args);
            });
        }

        /// <summary>The user presses a button of the dialog; false when the dialog has no such button.</summary>
        public static bool Answer(object dialog, string button)
        {
            switch (dialog)
            {
                case AlertArguments alert when button == alert.Accept || button == alert.Cancel:
                    Close(dialog);
                    alert.SetResult(button == alert.Accept && alert.Accept != null);
                    return true;
                case ActionSheetArguments sheet when sheet.Buttons.Contains(button) || button == sheet.Cancel || button == sheet.Destruction:
                    Close(dialog);
                    sheet.SetResult(button);
                    return true;
            }
            return false;
        }

        private static void Close(object dialog)
        {
            lock (Dialogs)
                Dialogs.Remove(dialog);
        }
    }

    public class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(DeviceHook.DisplayWidth, DeviceHook.DisplayHeight);
        public override Size ScaledScreenSize => new Size(DeviceHook.DisplayWidth / DeviceHook.DisplayDensity, DeviceHook.DisplayHeight / DeviceHook.DisplayDensity);
        public override double ScalingFactor => DeviceHook.DisplayDensity;
    }

    internal class HeadlessTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => HeadlessPlatform.MainThread.Post(s => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !HeadlessPlatform.MainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whatever Configuration.UiMode holds, while Forms on Android
        /// derives the theme from the UI mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => HeadlessPlatform.MainThread.Post(_ => action(), null);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// Fixed sizes that ignore the element type and useOldSizes, both of which Forms on Android
        /// takes into account.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await Http.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Gives null in this stub, where Forms on Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => null;

        public void OpenUriAction(Uri uri) => DeviceHook.OpenUri?.Invoke(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Ticks keep coming at the interval even while a callback runs, so slow callbacks can
            // queue up. Forms on Android schedules the next call only after the callback returns
            // true.
            timer = new Timer(_ => HeadlessPlatform.MainThread.Post(s =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, 20));
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int ToolbarResource { get; set; }

        /// <summary>The application this activity shows.</summary>
        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application = application;
            application.SendStart();
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            Application?.SendResume();
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            Application?.SendSleep();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class WebViewRenderer
    {
        public WebViewRenderer(global::Android.Content.Context context)
        {
        }

        public global::Android.Webkit.WebView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            if (Control == null)
                Control = new global::Android.Webkit.WebView();
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color((int)(color.A * 255) << 24 | (int)(color.R * 255) << 16 | (int)(color.G * 255) << 8 | (int)(color.B * 255));
    }
}
