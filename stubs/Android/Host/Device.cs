// The stand-in phone: a UI thread with a message queue (and a SynchronizationContext on it), the app's
// lifecycle, what the app hands to the system (browser, chooser, permission prompts, camera, home
// screen) and the network, all driven from a console that prints the screen after each command.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using ZXing.Mobile;

namespace Android.Host
{
    public sealed class Device
    {
        private const int QuietMilliseconds = 800;
        private static int _busy;
        private static long _lastActivity = Environment.TickCount64;
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly List<string> _events = new List<string>();
        private readonly HashSet<string> _granted = new HashSet<string>();
        private readonly HashSet<string> _denied = new HashSet<string>();
        private readonly List<WebView> _webViews = new List<WebView>();
        private readonly Thread _ui;
        private volatile bool _executing;
        private Activity _activity;
        private bool _started;
        private bool _resumed;
        private int? _chooserRequest;
        private (int Code, string[] Permissions)? _permissionRequest;
        private MobileBarcodeScanner _scanner;

        public Device(string dataDir = null)
        {
            DataDir = dataDir ?? System.Environment.GetEnvironmentVariable("DEVICE_DATA") ?? Path.Combine(AppContext.BaseDirectory, "device-data");
            Directory.CreateDirectory(DataDir);
            Current = this;
            _ui = new Thread(Loop) { IsBackground = true, Name = "main" };
            _ui.Start();
        }

        public static Device Current { get; private set; }

        public static bool Online { get; private set; } = true;

        public static bool IsUiThread => Current != null && Thread.CurrentThread == Current._ui;

        public string DataDir { get; }

        /// <summary>Counts work in flight (requests, page loads), so the console waits for it.</summary>
        public static void Busy(int delta)
        {
            Interlocked.Add(ref _busy, delta);
            Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
        }

        public void Post(Action action) => _queue.Add(action);

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Run(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null) throw error;
        }

        internal void Background(Func<Task> work)
        {
            Busy(1);
            Task.Run(work).ContinueWith(_ => Busy(-1));
        }

        internal void Background(Action work) => Background(() => { work(); return Task.CompletedTask; });

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                _executing = true;
                try
                {
                    action();
                }
                finally
                {
                    _executing = false;
                    Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
                }
            }
        }

        /// <summary>Waits until the UI queue is empty, nothing is in flight and all has been still for a while.</summary>
        public void WaitQuiet(int timeoutMilliseconds = 30000)
        {
            var end = Environment.TickCount64 + timeoutMilliseconds;
            while (Environment.TickCount64 < end)
            {
                Thread.Sleep(50);
                if (_queue.Count == 0 && !_executing && Volatile.Read(ref _busy) == 0 &&
                    Environment.TickCount64 - Interlocked.Read(ref _lastActivity) > QuietMilliseconds)
                    return;
            }
        }

        public void Report(string line)
        {
            lock (_events) _events.Add(line);
        }

        #region The app's lifecycle

        /// <summary>Starts the activity as the launcher does: created, started, resumed.</summary>
        public void Launch(Activity activity, Intent intent)
        {
            _activity = activity;
            Post(() =>
            {
                activity.PerformCreate(intent);
                ToForeground();
            });
        }

        private void ToForeground()
        {
            if (!_started) _activity.PerformStart();
            _started = true;
            if (!_resumed) _activity.PerformResume();
            _resumed = true;
        }

        private void ToBackground(bool stop = true)
        {
            if (_resumed) _activity.PerformPause();
            _resumed = false;
            if (stop && _started) _activity.PerformStop();
            _started = _started && !stop;
        }

        /// <summary>A shared item reaches the single-task activity as a new intent.</summary>
        private void Deliver(Intent intent)
        {
            ToBackground();
            _activity.PerformNewIntent(intent);
            ToForeground();
        }

        #endregion

        #region What the app hands to the system

        internal void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionMain && intent.Categories.Contains(Intent.CategoryHome))
            {
                Report("home screen");
                Post(() => ToBackground());
            }
            else if (intent.Action == Intent.ActionView)
            {
                // Opening the browser is only reported here. On Android the app would be paused
                // and stopped while the browser is in front.
                Report("browser opened: " + intent.Data);
            }
            else
            {
                Report("activity started: " + intent.Action);
            }
        }

        internal void StartActivityForResult(Intent intent, int requestCode)
        {
            // Any intent started for a result is treated as the chooser. Android would launch
            // whatever activity the intent names.
            _chooserRequest = requestCode;
            Report("chooser opened: " + intent.GetStringExtra(Intent.ExtraTitle));
            Post(() => ToBackground());
        }

        internal void RequestPermissions(string[] permissions, int requestCode)
        {
            _permissionRequest = (requestCode, permissions);
            Report("permission asked: " + string.Join(", ", permissions));
            Post(() => ToBackground(false));
        }

        internal bool IsGranted(string permission)
        {
            lock (_granted) return _granted.Contains(permission);
        }

        internal bool IsDenied(string permission)
        {
            lock (_granted) return _denied.Contains(permission);
        }

        internal void OpenCamera(MobileBarcodeScanner scanner)
        {
            _scanner = scanner;
            Report("camera opened: " + scanner.TopText);
            Post(() => ToBackground());
        }

        internal void CloseCamera(MobileBarcodeScanner scanner)
        {
            if (_scanner != scanner) return;
            _scanner = null;
            Report("camera closed");
            Post(ToForeground);
        }

        internal void WebViewCreated(WebView view)
        {
            lock (_webViews) _webViews.Add(view);
        }

        private WebView CurrentWebView
        {
            get
            {
                lock (_webViews)
                {
                    _webViews.RemoveAll(v => v.IsDestroyed);
                    return _webViews.LastOrDefault(v => v.Parent != null && v.IsShown);
                }
            }
        }

        #endregion

        #region The console

        /// <summary>Reads commands until "quit" or the end of input, printing the screen after each.</summary>
        public void Console(TextReader input, TextWriter output)
        {
            output.Write(Execute("screen"));
            output.Flush();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit") break;
                output.Write("> " + line + "\n" + Execute(line));
                output.Flush();
            }
        }

        public string Execute(string command)
        {
            WaitQuiet();
            var space = command.IndexOf(' ');
            var verb = space < 0 ? command : command.Substring(0, space);
            var argument = space < 0 ? "" : command.Substring(space + 1).Trim();
            string answer = null;
            Run(() => answer = Perform(verb, argument));
            if (verb == "wait") Thread.Sleep(int.Parse(argument));
            WaitQuiet();
            var screen = "";
            Run(() => screen = Screen());
            return (answer == null ? "" : "! " + answer + "\n") + screen;
        }

        private string Perform(string verb, string argument)
        {
            switch (verb)
            {
                case "tap":
                case "hold":
                case "type":
                    var parts = argument.Split(' ', 2);
                    var view = FindShown(parts[0]);
                    if (view == null) return "no view " + parts[0] + " on the screen";
                    if (verb == "tap" && !view.PerformClick()) return parts[0] + " does nothing when tapped";
                    if (verb == "hold") view.PerformLongClick();
                    if (verb == "type")
                    {
                        if (!(view is EditText field)) return parts[0] + " is not a text field";
                        field.DispatchTouch();
                        field.Text = parts.Length > 1 ? parts[1] : "";
                    }
                    return null;
                case "back":
                    _activity.OnBackPressed();
                    return null;
                case "share":
                    if (!File.Exists(argument)) return "no file " + argument;
                    var send = new Intent(Intent.ActionSend).SetType(MimeType(argument));
                    send.PutExtra(Intent.ExtraStream, Net.Uri.FromFile(new Java.IO.File(argument)));
                    Deliver(send);
                    return null;
                case "share-text":
                    Deliver(new Intent(Intent.ActionSend).SetType("text/plain").PutExtra(Intent.ExtraText, argument));
                    return null;
                case "pick":
                case "pick-cancel":
                    if (_chooserRequest == null) return "no chooser is open";
                    if (verb == "pick" && !File.Exists(argument)) return "no file " + argument;
                    var request = _chooserRequest.Value;
                    _chooserRequest = null;
                    var picked = verb == "pick" ? new Intent { Data = Net.Uri.FromFile(new Java.IO.File(argument)) } : null;
                    _activity.PerformActivityResult(request, picked == null ? Result.Canceled : Result.Ok, picked);
                    ToForeground();
                    return null;
                case "allow":
                case "deny":
                    if (_permissionRequest == null) return "no permission is asked";
                    var (code, permissions) = _permissionRequest.Value;
                    _permissionRequest = null;
                    lock (_granted)
                    {
                        foreach (var permission in permissions)
                        {
                            if (verb == "allow") _granted.Add(permission);
                            else _denied.Add(permission);
                        }
                    }
                    var results = permissions.Select(_ => verb == "allow" ? Permission.Granted : Permission.Denied).ToArray();
                    _activity.OnRequestPermissionsResult(code, permissions, results);
                    ToForeground();
                    return null;
                case "scan":
                    var scanner = _scanner;
                    if (scanner == null) return "the camera is not open";
                    Background(() => scanner.Read(argument));
                    return null;
                case "net":
                    Online = argument == "on";
                    var connectivity = (Net.ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
                    connectivity.Notify(Online);
                    return null;
                case "web":
                    var web = CurrentWebView;
                    if (web == null) return "no page on the screen";
                    web.Navigate(argument);
                    return null;
                case "home":
                    Report("home screen");
                    ToBackground();
                    return null;
                case "open":
                    ToForeground();
                    return null;
                case "wait":
                    return int.TryParse(argument, out _) ? null : "wait takes milliseconds";
                case "screen":
                    return null;
                default:
                    return "unknown command " + verb;
            }
        }

        private static string MimeType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".txt": return "text/plain";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".doc": return "application/msword";
                case ".docx": return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                default: return "application/octet-stream";
            }
        }

        /// <summary>The topmost view on the screen with that id name.</summary>
        private View FindShown(string idName)
        {
            var id = ResourceTable.Identifier("id", idName);
            return id == 0 || _activity?.Content == null ? null : _activity.Content.Descendants().LastOrDefault(v => v.Id == id && v.IsShown);
        }

        /// <summary>Each visible fragment with its visible views, then what happened outside the app.</summary>
        public string Screen()
        {
            var text = new StringBuilder("--- screen" + (_resumed ? "" : " (app in background)") + " ---\n");
            if (_activity?.Content != null)
            {
                var roots = (_activity as FragmentActivity)?.SupportFragmentManager.Added
                    .Where(f => f.View != null).ToDictionary(f => f.View, f => f) ?? new Dictionary<View, Fragment>();
                Describe(_activity.Content, roots, text, "");
            }
            lock (_events)
            {
                foreach (var line in _events) text.Append("* ").Append(line).Append('\n');
                _events.Clear();
            }
            return text.ToString();
        }

        private static void Describe(View view, Dictionary<View, Fragment> roots, StringBuilder text, string indent)
        {
            if (view.Visibility != ViewStates.Visible) return;
            if (roots.TryGetValue(view, out var fragment))
            {
                text.Append('[').Append(fragment.GetType().Name).Append("]\n");
                indent = "  ";
            }
            var name = view.Id == 0 ? null : ResourceTable.NameOrNull(view.Id);
            switch (view)
            {
                case WebView web:
                    text.Append(indent).Append($"web: {web.Url} [{web.StatusCode}] \"{web.Title}\"\n");
                    if (web.Scripts.Count > 0) text.Append(indent).Append("script: ").Append(Regex.Replace(web.Scripts[^1], @"\s+", " ")).Append('\n');
                    break;
                case TextView textView when name != null:
                    text.Append(indent).Append($"{name}: \"{textView.Text?.TrimEnd('\n')}\"\n");
                    break;
                case ProgressBar when name != null:
                    text.Append(indent).Append(name).Append(": (in progress)\n");
                    break;
                case ImageView when name != null:
                    text.Append(indent).Append(name).Append(": (button)\n");
                    break;
            }
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++) Describe(group.GetChildAt(i), roots, text, indent);
            }
        }

        #endregion

        private sealed class UiContext : SynchronizationContext
        {
            private readonly Device _device;

            public UiContext(Device device)
            {
                _device = device;
            }

            public override void Post(SendOrPostCallback d, object state) => _device.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _device.Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
