// Stand-in for the Android head's platform layer, which can't run here: the main thread, the
// Forms platform services, the persisted Application.Properties and the app's platform
// interfaces (toasts, push hub registration, push permission, the local folder of mapPage.html).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using jalvivo.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>
    /// The UI thread: work posted from any thread runs in order on the thread that pumps it.
    /// </summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread owner = Thread.CurrentThread;

        public bool IsCurrent => Thread.CurrentThread == owner;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>
        /// Runs posted work until none has come for the quiet period and no async handler is still
        /// running, unless the app is waiting on the user or the time is up.
        /// </summary>
        public bool Pump(int quietMilliseconds, Func<bool> waitingOnUser, int timeoutMilliseconds = 15000)
        {
            // Posted work runs only while Pump is called, unlike the Android main looper, which
            // runs work as it comes; a true result means the time ran out while an async handler
            // was still running.
            var deadline = Environment.TickCount64 + timeoutMilliseconds;
            while (true)
            {
                if (queue.TryTake(out var action, quietMilliseconds))
                    action();
                else if (running <= 0 || waitingOnUser())
                    return false;
                else if (Environment.TickCount64 > deadline)
                    return true;
            }
        }

        int running;
        public override void OperationStarted() => Interlocked.Increment(ref running);
        public override void OperationCompleted() => Interlocked.Decrement(ref running);
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainThread mainThread;
        readonly Action<string> report;
        readonly AppStorage storage;

        public PlatformServices(MainThread mainThread, Action<string> report, string dataFolder)
        {
            this.mainThread = mainThread;
            this.report = report;
            storage = new AppStorage(Path.Combine(dataFolder, "storage"));
        }

        public bool IsInvokeRequired => !mainThread.IsCurrent;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, whereas Android follows the system's dark mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);
        public Ticker CreateTicker() => new InstantTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        public IIsolatedStorageFile GetUserStoreForApplication() => storage;
        /// <summary>
        /// The address is only reported; on Android it is opened in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => report($"[Device] Open {uri}");
        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 100 by 20 here, whatever the view and the constraints, while Android
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 18;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }

    /// <summary>The app's private storage (Forms keeps its image cache there), in the data folder.</summary>
    class AppStorage : IIsolatedStorageFile
    {
        readonly string root;

        public AppStorage(string root) => this.root = Directory.CreateDirectory(root).FullName;

        string Full(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult<DateTimeOffset>(File.GetLastWriteTimeUtc(Full(path)));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    /// <summary>Animations have no screen to run on, so each one runs to its end at once.</summary>
    class InstantTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            while (enabled)
            {
                SendSignals(16);
            }
        }

        protected override void DisableTimer() => enabled = false;
    }

    /// <summary>Application.Properties, kept as JSON in the data folder.</summary>
    class PropertiesStore : IDeserializer
    {
        readonly string file;

        public PropertiesStore(string folder) => file = Path.Combine(folder, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                                        Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
            {
                resources[key] = new Style(typeof(Label));
            }
            return resources;
        }
    }

    /// <summary>The app's platform interfaces: what a phone would show or send is reported.</summary>
    public class PlatformInterfaces : IMessage, IFluxPushRegistration, INotificationCheckerService, IBaseUrl
    {
        readonly Action<string> report;
        readonly string assetsFolder;

        public PlatformInterfaces(Action<string> report, string assetsFolder)
        {
            this.report = report;
            this.assetsFolder = assetsFolder;
        }

        public bool PushPermission { get; set; }

        public void LongAlert(string message) => report($"[Toast] {message}");
        public void ShortAlert(string message) => report($"[Toast] {message}");

        public Task<bool> registerWithFluxServer(object token, string tags)
        {
            report($"[Push] registered {token} for {tags}");
            return Task.FromResult(true);
        }

        public Task SetBadgeCount(int count)
        {
            report($"[Push] badge {count}");
            return Task.CompletedTask;
        }

        public bool registeredForNotifications() => PushPermission;

        public bool requestPushPermission()
        {
            report("[Push] permission granted");
            PushPermission = true;
            return true;
        }

        public string Get() => assetsFolder;
    }
}
