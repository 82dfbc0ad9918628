// Stand-in for the phone (host part only): the UI thread, dispatcher, window handler and Essentials stand-ins.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace PhoneHost;

/// <summary>The phone's single UI thread: a queue of work items, also its SynchronizationContext and MAUI dispatcher.</summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    public static readonly UiThread Instance = new();
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;
    int _pending, _operations;

    UiThread()
    {
        _thread = new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var work in _queue.GetConsumingEnumerable())
            {
                // A failing work item is printed and the loop goes on, whereas an unhandled
                // exception on a real MAUI UI thread ends the app.
                try { work(); }
                catch (Exception e) { HeadlessPlatform.Out.WriteLine($"[crash] {e}"); }
                finally { Interlocked.Decrement(ref _pending); }
            }
        }) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;
    public bool Dispatch(Action action) { Interlocked.Increment(ref _pending); _queue.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => Dispatch(action)); return true; }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher GetForCurrentThread() => this;
    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) { if (IsDispatchRequired) Run(() => d(state)).GetAwaiter().GetResult(); else d(state); }
    public override SynchronizationContext CreateCopy() => this;
    // async void methods (OnStart, event handlers, CommunityToolkit's AsyncRelayCommand.Execute) report here while they run.
    public override void OperationStarted() => Interlocked.Increment(ref _operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

    public Task<T> Run<T>(Func<Task<T>> func)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(async () => { try { tcs.SetResult(await func()); } catch (Exception e) { tcs.SetException(e); } });
        return tcs.Task;
    }
    public Task Run(Func<Task> func) => Run(async () => { await func(); return true; });
    public Task Run(Action action) => Run(() => { action(); return Task.CompletedTask; });
    public Task<T> Run<T>(Func<T> func) => Run(() => Task.FromResult(func()));

    /// <summary>
    /// Waits until nothing is queued and no async void method is running, for <paramref name="settle"/> in a row; running
    /// ones don't count while <paramref name="blocked"/> (waiting on the user). Background loops that merely continue on
    /// the UI thread (Task.Delay polling) do not keep the phone busy.
    /// </summary>
    public async Task WaitIdleAsync(TimeSpan settle, Func<bool> blocked, TimeSpan timeout)
    {
        long now = Environment.TickCount64, end = now + (long)timeout.TotalMilliseconds, idleSince = now;
        for (; now < end; now = Environment.TickCount64)
        {
            if (Volatile.Read(ref _pending) > 0 || (Volatile.Read(ref _operations) > 0 && !blocked())) idleSince = now;
            else if (now - idleSince >= settle.TotalMilliseconds) return;
            await Task.Delay(20);
        }
    }

    sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        Timer? _timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;
        public void Stop() { _timer?.Dispose(); _timer = null; }
        public void Start() => _timer ??= new Timer(_ => ui.Dispatch(() =>
        {
            if (_timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }
}

/// <summary>The smallest handler MAUI accepts on the Window: it only carries the MauiContext.</summary>
sealed class HeadlessHandler(IMauiContext context) : IElementHandler
{
    public object? PlatformView => this;
    public IElement? VirtualView { get; private set; }
    public IMauiContext? MauiContext => context;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void DisconnectHandler() => VirtualView = null;
    /// <summary>
    /// Property updates and commands are ignored: no native view exists, so unlike a real handler
    /// nothing the app sets on its pages is drawn.
    /// </summary>
    public void SetMauiContext(IMauiContext mauiContext) { } public void UpdateValue(string property) { } public void Invoke(string command, object? args = null) { }
}

/// <summary>
/// Installs the dispatcher, the MainThread hook and the Essentials stand-ins through MAUI's internal SetCustomImplementation,
/// SetCurrent and SetDefault (on plain net10.0 they all throw NotImplementedInReferenceAssemblyException otherwise).
/// </summary>
public static class HeadlessPlatform
{
    public static TextWriter Out { get; set; } = Console.Out;

    public static void Install(string appDataDir)
    {
        var ui = UiThread.Instance;
        DispatcherProvider.SetCurrent(ui);
        Hook(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !ui.IsDispatchRequired), (Action<Action>)(a => ui.Dispatch(a)));
        var appData = Directory.CreateDirectory(appDataDir).FullName;
        Hook(typeof(FileSystem), "SetCurrent", new FileSystemStandIn(appData));
        Hook(typeof(Preferences), "SetDefault", new PreferencesStandIn(Path.Combine(appData, "preferences.json")));
        Hook(typeof(DeviceInfo), "SetCurrent", new DeviceInfoStandIn());
        Hook(typeof(AppInfo), "SetCurrent", new AppInfoStandIn());
        Hook(typeof(Launcher), "SetDefault", new LauncherShareStandIn());
        Hook(typeof(Share), "SetDefault", new LauncherShareStandIn());
    }

    static void Hook(Type type, string method, params object[] args) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, args);

    /// <summary>Preferences kept as text in preferences.json; keys of a shared name are stored as "name/key".</summary>
    sealed class PreferencesStandIn(string file) : IPreferences
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly Dictionary<string, string> _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))! : new();
        static string K(string key, string? shared) => shared == null ? key : shared + "/" + key;
        void Save() => File.WriteAllText(file, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
        public bool ContainsKey(string key, string? shared) { lock (_values) return _values.ContainsKey(K(key, shared)); }
        public void Remove(string key, string? shared) { lock (_values) { _values.Remove(K(key, shared)); Save(); } }
        public void Clear(string? shared)
        {
            lock (_values) { _values.Keys.Where(k => shared == null ? !k.Contains('/') : k.StartsWith(shared + "/")).ToList().ForEach(k => _values.Remove(k)); Save(); }
        }
        public void Set<T>(string key, T value, string? shared)
        {
            lock (_values)
            {
                if (value == null) _values.Remove(K(key, shared));
                else _values[K(key, shared)] = value is IFormattable f ? f.ToString(value is DateTime or DateTimeOffset ? "O" : null, Inv) : value.ToString()!;
                Save();
            }
        }
        public T Get<T>(string key, T defaultValue, string? shared)
        {
            lock (_values)
                return !_values.TryGetValue(K(key, shared), out var s) ? defaultValue
                    : (T)(typeof(T) == typeof(DateTime) ? DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind)
                        : typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(s, Inv) : Convert.ChangeType(s, typeof(T), Inv));
        }
    }

    sealed class FileSystemStandIn(string appData) : IFileSystem
    {
        public string AppDataDirectory => appData;
        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(appData, "cache")).FullName;
        /// <summary>
        /// Package files are read from the host's output folder, not from the app package as on a
        /// device.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string name) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, name)));
        public Task<bool> AppPackageFileExistsAsync(string name) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, name)));
    }

    sealed class DeviceInfoStandIn : IDeviceInfo
    {
        public string Model => "PhoneHost"; public string Manufacturer => "Console"; public string Name => "phone-host";
        /// <summary>
        /// Fixed values: the host always reports a virtual Android 14 phone, whatever machine it
        /// runs on.
        /// </summary>
        public string VersionString => "14"; public Version Version => new(14, 0); public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone; public DeviceType DeviceType => DeviceType.Virtual;
    }

    sealed class AppInfoStandIn : IAppInfo
    {
        public string PackageName => "biometric.mobile"; public string Name => "Biometric"; public Version Version => new(1, 0, 0);
        public string VersionString => "1.0.0"; public string BuildString => "1"; public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged; public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        /// <summary>
        /// Only prints; MAUI opens the system settings page for the app.
        /// </summary>
        public void ShowSettingsUI() => Out.WriteLine("[settings] app settings opened");
    }

    /// <summary>Opening a link and sharing only print what the phone would do.</summary>
    sealed class LauncherShareStandIn : ILauncher, IShare
    {
        static Task<bool> Print(string what) { Out.WriteLine(what); return Task.FromResult(true); }
        /// <summary>
        /// Reports every URI as openable, whereas MAUI asks the system whether any app can handle
        /// it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Print($"[launcher] open {uri}");
        public Task<bool> OpenAsync(OpenFileRequest request) => Print($"[launcher] open {request.File?.FullPath}");
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        public Task RequestAsync(ShareTextRequest r) => Print($"[share] {r.Title}: {string.Join(" ", new[] { r.Text, r.Uri }.Where(s => s != null))}");
        public Task RequestAsync(ShareFileRequest r) => Print($"[share] {r.Title}: {r.File?.FullPath}");
        public Task RequestAsync(ShareMultipleFilesRequest r) => Print($"[share] {r.Title}: {string.Join(", ", r.Files?.Select(f => f.FullPath) ?? [])}");
    }
}
