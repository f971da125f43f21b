// Stand-in for Mono.Android's Android.Content, Android.App and related namespaces: the members the app
// calls, each doing on the stand-in device what the phone does (see Host/Device.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;

namespace Android.Content
{
    public class Context
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string AudioService = "audio";

        private static readonly Dictionary<string, object> Services = new Dictionary<string, object>();

        public virtual AssetManager Assets { get; } = new AssetManager();

        public virtual Resources Resources { get; } = new Resources();

        public virtual string PackageName => ResourceTable.Manifest("package");

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Context ApplicationContext => App.Application.Context;

        public object GetSystemService(string name)
        {
            lock (Services)
            {
                if (!Services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ConnectivityService => new Net.ConnectivityManager(),
                        InputMethodService => new Views.InputMethods.InputMethodManager(),
                        AudioService => new Media.AudioManager(),
                        _ => null
                    };
                    Services[name] = service;
                }
                return service;
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void StartActivity(Intent intent)
        {
            Device.Current.StartActivity(intent);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public interface IParcelable
    {
    }

    public class Intent : IParcelable
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        private readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Net.Uri Data { get; set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public IList<string> Categories => _categories;

        /// <summary>
        /// This stub never leaves Extras null, unlike Android, whose Extras is null until an extra
        /// is put.
        /// </summary>
        public OS.Bundle Extras { get; } = new OS.Bundle();

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        /// <summary>
        /// This stub sets the type without clearing Data, unlike Android, where SetType also clears
        /// any uri set before.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            Extras.Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable[] value)
        {
            Extras.Put(name, value);
            return this;
        }

        public object GetParcelableExtra(string name) => Extras.Get(name);

        public string GetStringExtra(string name) => Extras.Get(name) as string;

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
        bool Commit();
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>Preferences kept as one JSON file in the device's data folder.</summary>
    internal sealed class FileSharedPreferences : ISharedPreferences
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _values;

        public FileSharedPreferences(string file)
        {
            _file = file;
            _values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                : new Dictionary<string, string>();
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        public string GetString(string key, string defValue)
        {
            lock (_values) return _values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly FileSharedPreferences _owner;
            private readonly List<(string Key, string Value, bool Remove)> _changes = new List<(string, string, bool)>();

            public Editor(FileSharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _changes.Add((key, value, false));
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Add((key, null, true));
                return this;
            }

            /// <summary>
            /// This stub writes to the file at once, as Commit does, whereas Android's Apply writes
            /// to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_owner._values)
                {
                    foreach (var (key, value, remove) in _changes)
                    {
                        if (remove) _owner._values.Remove(key);
                        else _owner._values[key] = value;
                    }
                    _changes.Clear();
                    Directory.CreateDirectory(Path.GetDirectoryName(_owner._file));
                    File.WriteAllText(_owner._file, JsonSerializer.Serialize(_owner._values));
                }
                return true;
            }
        }
    }

    /// <summary>No content providers run on the stand-in device: only file uris carry content.</summary>
    public class ContentResolver
    {
        /// <summary>
        /// This stub always returns null instead of asking a provider, so
        /// FilePathUtility.GetDataColumn resolves no content uri to a path here.
        /// </summary>
        public Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }

        public Stream OpenInputStream(Net.Uri uri)
        {
            if (uri.Scheme == "file")
                return File.OpenRead(uri.Path);
            throw new FileNotFoundException("No content provider: " + uri);
        }
    }

    public static class ContentUris
    {
        public static Net.Uri WithAppendedId(Net.Uri contentUri, long id)
        {
            return Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        /// <summary>
        /// This stub ignores flags and never throws, unlike Android, which throws
        /// PackageManager.NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            return new PackageInfo { PackageName = packageName, VersionName = ResourceTable.Manifest("versionName") };
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads the app's Assets folder.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(ResourceTable.Root, "Assets", fileName));
        }
    }

    public class Resources
    {
        /// <summary>
        /// This stub ignores defPackage, unlike Android, which uses it to look up a name that has
        /// no package of its own.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return ResourceTable.Identifier(defType, name);
        }

        public string GetString(int id)
        {
            return ResourceTable.String(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        bool IsNull(int columnIndex);
        void Close();
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        private static readonly Dictionary<string, Content.ISharedPreferences> Opened = new Dictionary<string, Content.ISharedPreferences>();

        public static Content.ISharedPreferences GetDefaultSharedPreferences(Content.Context context)
        {
            var file = Path.Combine(Device.Current.DataDir, "shared_prefs", context.PackageName + "_preferences.json");
            lock (Opened)
            {
                if (!Opened.TryGetValue(file, out var preferences))
                    Opened[file] = preferences = new Content.FileSharedPreferences(file);
                return preferences;
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class PermissionChecker
    {
        public const int PermissionGranted = 0;
        public const int PermissionDenied = -1;

        public static int CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return Device.Current.IsGranted(permission) ? PermissionGranted : PermissionDenied;
        }
    }
}
