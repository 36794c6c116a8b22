// Part of the device stand-in: the phone's UI thread and the platform services that the
// Xamarin.Forms Android platform gives Xamarin.Forms.Core. No native views are made.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    /// <summary>
    /// The UI thread's context: posted work runs in order on the thread that runs the loop, and
    /// async void handlers are counted from OperationStarted to OperationCompleted.
    /// </summary>
    sealed class UiContext : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int _operations;

        public Thread Thread { get; } = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs posted work until nothing is queued and no handler is still running, or until the
        /// app waits for the user. False when the time ran out first.
        /// </summary>
        public bool RunUntilIdle(Func<bool> waitsForUser, Action afterEach, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                if (_queue.TryTake(out var work, 10))
                {
                    work.Callback(work.State);
                    afterEach();
                    continue;
                }
                if (Volatile.Read(ref _operations) == 0 || waitsForUser())
                    return true;
                if (DateTime.UtcNow > deadline)
                    return false;
            }
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient _httpClient = new HttpClient();
        readonly UiContext _context;

        public PlatformServices(UiContext context) => _context = context;

        public bool IsInvokeRequired => Thread.CurrentThread != _context.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Xamarin.Forms.Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _context.Post(_ => action(), null);

        public Ticker CreateTicker() => new UiTicker(_context);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await _httpClient.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"open: {uri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _context.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));
    }

    /// <summary>
    /// Animation ticks, about 60 a second while an animation runs.
    /// </summary>
    sealed class UiTicker : Ticker
    {
        readonly UiContext _context;
        Timer _timer;

        public UiTicker(UiContext context) => _context = context;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => _context.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }

    /// <summary>
    /// A phone screen of 1080 by 1920 pixels at 2.625 pixels a unit.
    /// </summary>
    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
