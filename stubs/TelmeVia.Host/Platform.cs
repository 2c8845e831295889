// Stands in for the Android host: Xamarin.Forms' platform services on one UI thread (a queue that
// BeginInvokeOnMainThread and the timers post to), with RuntimePlatform "Android".
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TelmeVia.Host;

/// <summary>
/// The UI thread: runs what is posted to it, one at a time, as the app's SynchronizationContext, so
/// awaits in the app come back to it as they do on a phone. Work posted by timers and the animation
/// ticker is not counted as pending work.
/// </summary>
public sealed class UiThread : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State, bool Counted)> queue = new();
    readonly Thread thread;
    int pending;

    public UiThread()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == thread;

    public bool Idle => Volatile.Read(ref pending) == 0;

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var (callback, state, counted) in queue.GetConsumingEnumerable())
        {
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                Console.WriteLine("[error] " + e);
            }
            finally
            {
                if (counted)
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }
    }

    public override void Post(SendOrPostCallback d, object state)
    {
        Interlocked.Increment(ref pending);
        queue.Add((d, state, true));
    }

    public void PostUncounted(Action action) => queue.Add((_ => action(), null, false));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>
    /// Runs the function on the UI thread and waits for its result.
    /// </summary>
    public T Invoke<T>(Func<T> function)
    {
        if (IsCurrent)
        {
            return function();
        }
        var result = new TaskCompletionSource<T>();
        Post(_ =>
        {
            try
            {
                result.SetResult(function());
            }
            catch (Exception e)
            {
                result.SetException(e);
            }
        }, null);
        return result.Task.GetAwaiter().GetResult();
    }
}

public sealed class HostPlatform : IPlatformServices, ISystemResourcesProvider
{
    readonly UiThread ui;

    public HostPlatform(UiThread ui) => this.ui = ui;

    public bool IsInvokeRequired => !ui.IsCurrent;

    public string RuntimePlatform => Device.Android;

    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

    public Ticker CreateTicker() => new HostTicker(ui);

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    public string GetHash(string input) => GetMD5Hash(input);

    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

    public Color GetNamedColor(string name) => Color.Default;

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Caption => 12,
        NamedSize.Medium => 16,
        NamedSize.Large => 20,
        NamedSize.Subtitle => 18,
        NamedSize.Title => 22,
        NamedSize.Header => 24,
        _ => 14,
    };

    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(0, 0));

    public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
    {
        using var client = new HttpClient();
        return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
    }

    public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

    public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

    public void QuitApplication() => Console.WriteLine("[quit]");

    /// <summary>
    /// Calls back on the UI thread after each interval while the callback answers true.
    /// </summary>
    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => ui.PostUncounted(() =>
        {
            if (!callback())
            {
                timer.Dispose();
            }
        }), null, interval, interval);
    }

    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>
/// The app's private storage (Xamarin.Forms keeps its image cache there): a folder in the temp folder.
/// </summary>
sealed class FolderStorage : IIsolatedStorageFile
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "telmevia-storage");

    static string Full(string path) => Path.Combine(root, path);

    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
        return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}

sealed class HostTicker : Ticker
{
    readonly UiThread ui;
    Timer timer;

    public HostTicker(UiThread ui) => this.ui = ui;

    protected override void EnableTimer() =>
        timer = new Timer(_ => ui.PostUncounted(() => SendSignals()), null, 0, 16);

    protected override void DisableTimer() => timer?.Dispose();
}

/// <summary>
/// Counts the app's HTTP requests that are under way (all of HttpClient's, through its diagnostic
/// events), so the host can wait until the app has its answers. The SignalR stream, which stays
/// open, is not counted; the hub counts as busy from its connect until its start is answered, so
/// the app's start, which waits for the hub, is not taken for quiet.
/// </summary>
public sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    readonly ConcurrentDictionary<object, byte> inFlight = new();
    readonly object hubStarting = new();

    public HttpWatch() => DiagnosticListener.AllListeners.Subscribe(this);

    public bool Idle => inFlight.IsEmpty;

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener")
        {
            listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) is not HttpRequestMessage request)
        {
            return;
        }
        var path = request.RequestUri?.AbsolutePath ?? "";
        if (path.EndsWith("/signalr/connect"))
        {
            // The stream's request stops once its headers are in; a connect that failed ends the wait.
            if (e.Key.EndsWith(".Start"))
            {
                inFlight[hubStarting] = 0;
            }
            else if (e.Key.EndsWith(".Stop") && (e.Value.GetType().GetProperty("Response")?.GetValue(e.Value) as HttpResponseMessage)?.IsSuccessStatusCode != true)
            {
                inFlight.TryRemove(hubStarting, out _);
            }
            return;
        }
        if (e.Key.EndsWith(".Start"))
        {
            inFlight[request] = 0;
        }
        else if (e.Key.EndsWith(".Stop"))
        {
            inFlight.TryRemove(request, out _);
            if (path.EndsWith("/signalr/start"))
            {
                inFlight.TryRemove(hubStarting, out _);
            }
        }
    }

    public void OnCompleted()
    {
    }

    public void OnError(Exception error)
    {
    }
}
