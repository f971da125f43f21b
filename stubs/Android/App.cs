// Stand-in for Mono.Android's Android.App, Android.OS, Android.Net, Android.Provider, Android.Util,
// Android.Media, Android.Graphics and ZXing.Net.Mobile: the members the app calls, run by the
// stand-in device (Host/Device.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool HardwareAccelerated { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string DataMimeType { get; set; }
        public string[] Categories { get; set; }
        public string Icon { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1
    }

    public class Application : Context
    {
        public static Context Context { get; private set; }

        public Application(IntPtr handle, Runtime.JniHandleOwnership transfer)
        {
            Context = this;
            ResourceTable.Load(GetType().Assembly);
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        private View _content;

        public Intent Intent { get; set; }

        public Application Application => (Application)global::Android.App.Application.Context;

        public bool IsResumed { get; private set; }

        internal View Content => _content;

        public void SetContentView(int layoutResId)
        {
            _content = new LayoutInflater(this).Inflate(layoutResId, null, false);
            Device.Current.Post(() => _content.ViewTreeObserver.DispatchGlobalLayout());
        }

        public T FindViewById<T>(int id) where T : View => _content?.FindViewById<T>(id);

        /// <summary>Runs at once on the UI thread; from any other thread it is posted there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Device.IsUiThread) action();
            else Device.Current.Post(action);
        }

        public override void StartActivity(Intent intent) => Device.Current.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivityForResult(intent, requestCode);

        public void RequestPermissions(string[] permissions, int requestCode) => Device.Current.RequestPermissions(permissions, requestCode);

        public Permission CheckSelfPermission(string permission) => Device.Current.IsGranted(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>True once the person has refused the permission, as Android answers.</summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => Device.Current.IsDenied(permission);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
            IsResumed = true;
        }

        protected virtual void OnPause()
        {
            IsResumed = false;
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
        }

        /// <summary>
        /// This stub always passes null as savedInstanceState, unlike Android, which passes the
        /// saved Bundle when an activity is recreated.
        /// </summary>
        internal void PerformCreate(Intent intent)
        {
            Intent = intent;
            OnCreate(null);
        }

        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Honeycomb = 11,
        IceCreamSandwich = 14,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        P = 28
    }

    /// <summary>The stand-in device reports itself as Android 9.</summary>
    public static class Build
    {
        public static string Model => "Stand-in";

        public static class VERSION
        {
            /// <summary>
            /// This stub fixes SdkInt at P (28) and Release at "9" on any host, unlike Android,
            /// which reports the phone's own level. As a result, version checks such as the KitKat
            /// test in FilePathUtility always pass.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;

            public static string Release => "9";
        }
    }

    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Clear() => _values.Clear();

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        internal void Put(string key, object value) => _values[key] = value;
    }

    public interface IBinder
    {
    }

    public class OperationCanceledException : System.OperationCanceledException
    {
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Path.Combine(Device.Current.DataDir, "sdcard"));
    }
}

namespace Android.Net
{
    public class Uri : Content.IParcelable
    {
        private readonly System.Uri _uri;
        private readonly string _text;

        /// <summary>
        /// In this stub, text that is not an absolute uri leaves _uri null, so Scheme, Path and
        /// LastPathSegment give null. Android still parses such a relative string, giving "a/b" the
        /// path "a/b".
        /// </summary>
        private Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri);

        public string Scheme => _uri?.Scheme;

        public string Authority => _uri == null || _uri.IsFile ? null : _uri.Authority;

        public string Path => _uri == null ? null : System.Uri.UnescapeDataString(_uri.AbsolutePath);

        public string EncodedPath => _uri?.AbsolutePath;

        public string LastPathSegment => Path?.Split('/').LastOrDefault(s => s.Length > 0);

        public override string ToString() => _text;

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();
    }

    public class Network
    {
    }

    public class ConnectivityManager
    {
        private readonly List<NetworkCallback> _callbacks = new List<NetworkCallback>();

        /// <summary>As on a phone, the callback hears of the current network at once, on another thread.</summary>
        public void RegisterDefaultNetworkCallback(NetworkCallback networkCallback)
        {
            lock (_callbacks) _callbacks.Add(networkCallback);
            if (Device.Online) Notify(true, networkCallback);
        }

        internal void Notify(bool available, params NetworkCallback[] only)
        {
            NetworkCallback[] targets;
            lock (_callbacks) targets = only.Length > 0 ? only : _callbacks.ToArray();
            Device.Current.Background(() =>
            {
                foreach (var callback in targets)
                {
                    if (available) callback.OnAvailable(new Network());
                    else callback.OnLost(new Network());
                }
            });
        }

        public class NetworkCallback
        {
            public virtual void OnAvailable(Network network)
            {
            }

            public virtual void OnLost(Network network)
            {
            }
        }
    }
}

namespace Android.Net.Http
{
    public class SslError
    {
        public string Url { get; internal set; }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        public static class Images
        {
            public static class Media
            {
                public static Net.Uri ExternalContentUri { get; } = Net.Uri.Parse("content://media/external/images/media");
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Net.Uri ExternalContentUri { get; } = Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Net.Uri ExternalContentUri { get; } = Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }

    /// <summary>No document providers run on the stand-in device.</summary>
    public static class DocumentsContract
    {
        /// <summary>
        /// This stub checks only for a content scheme and a path starting with "/document/",
        /// ignoring the authority. Android also requires a documents provider registered for that
        /// authority.
        /// </summary>
        public static bool IsDocumentUri(Context context, Net.Uri uri)
        {
            return uri?.Scheme == "content" && uri.Path != null && uri.Path.StartsWith("/document/");
        }

        /// <summary>
        /// This stub returns the last path segment without any check. Android takes the segment
        /// after "document" and throws IllegalArgumentException for a uri that is not a document
        /// uri.
        /// </summary>
        public static string GetDocumentId(Net.Uri uri)
        {
            return uri.LastPathSegment;
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    /// <summary>Android's log, written to standard error.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string priority, string tag, string msg)
        {
            var line = $"{priority}/{tag}: {msg}";
            lock (Console.Error) Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.Media
{
    public enum SoundEffect
    {
        KeyClick = 0,
        KeypressStandard = 5
    }

    public class AudioManager
    {
        public void PlaySoundEffect(SoundEffect effectType, float volume)
        {
            Device.Current.Report("sound: " + effectType);
        }
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1
    }

    public class Typeface
    {
        private Typeface(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static Typeface Default { get; } = new Typeface("default");

        public static Typeface Monospace { get; } = new Typeface("monospace");

        /// <summary>
        /// This stub ignores the style and returns the family unchanged, unlike Android, which
        /// gives a styled variant such as Bold.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) => family;

        /// <summary>Fails as Android does when the asset is missing.</summary>
        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path)
        {
            mgr.Open(path).Dispose();
            return new Typeface(path);
        }
    }

    public class Bitmap : Content.IParcelable
    {
        private readonly byte[] _png;

        public Bitmap(byte[] png)
        {
            _png = png;
        }

        /// <summary>
        /// This stub ignores format and quality and writes the PNG bytes it was built with, unlike
        /// Android, which encodes to the requested format.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(_png, 0, _png.Length);
            return true;
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat();
            public static readonly CompressFormat Jpeg = new CompressFormat();
        }
    }

    public class Paint
    {
    }
}

namespace ZXing.Mobile
{
    /// <summary>The camera scanner; the device console's "scan TEXT" is what the camera reads.</summary>
    public class MobileBarcodeScanner
    {
        private Action<ZXing.Result> _onResult;

        public string TopText { get; set; }
        public string CancelButtonText { get; set; }
        public string CameraUnsupportedMessage { get; set; }

        public static void Initialize(Android.App.Application app)
        {
        }

        public void ScanContinuously(Action<ZXing.Result> scanHandler)
        {
            _onResult = scanHandler;
            Device.Current.OpenCamera(this);
        }

        public void Cancel()
        {
            _onResult = null;
            Device.Current.CloseCamera(this);
        }

        internal void Read(string text)
        {
            _onResult?.Invoke(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
        }
    }
}
