/*
 * Static Android helpers for fonts on text views, UTF-8 decoding that drops a byte order mark,
 * readable file sizes, opening links, click binding and a cancellable delayed action. Both
 * SetupTextView overloads share BindClickEventsAndIconMoon, which uses ApplyIconMoonFont, and
 * FireActionOnce builds on DelayDo so only the latest scheduled action stays alive. The
 * system-service properties and the link opener work through the application context rather than
 * an activity.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TelvaRio.Droid.Fragements;

namespace TelvaRio.Droid
{
    public static class Utility
    {
        private const string IconMoonFontPath = "fonts/icomoon.ttf";
        private const string AlrightSansFontPath = "fonts/alrightsans-regular-v4.otf";

        public static void ApplyIconMoonFont(TextView view)
        {
            var tf = Typeface.CreateFromAsset(view.Context.Assets, IconMoonFontPath);
            view.SetTypeface(tf, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Gives the app's font to every text view of the tree that still has the default one, so
        /// the icon font set on icon views stays.
        /// </summary>
        public static void ApplyFont(Context context, ViewGroup root)
        {
            var tf = Typeface.CreateFromAsset(context.Assets, AlrightSansFontPath);
            for (var i = 0; i < root.ChildCount; i++)
            {
                var child = root.GetChildAt(i);
                if (child is ViewGroup group)
                    ApplyFont(context, group);
                else if (child is TextView text && text.Typeface == Typeface.Default)
                    text.SetTypeface(tf, TypefaceStyle.Normal);
            }
        }

        public static void ApplyFontMono(TextView view)
        {
            // Uses the system monospace face at a fixed 12 sp, whatever size the layout set.
            var tf = Typeface.Create(Typeface.Monospace, TypefaceStyle.Normal);
            view.SetTypeface(tf, TypefaceStyle.Normal);
            view.SetTextSize(ComplexUnitType.Sp, 12);
        }

        /// <summary>
        /// Converts the supplied byte array of UTF8 data to a .NET string.
        /// </summary>
        /// <param name="data">A byte array</param>
        /// <returns>A .NET string</returns>
        public static string GetUtf8String(byte[] data)
        {
            // When data begins with the UTF-8 byte order mark, those bytes are skipped so the mark
            // does not become a character. Data shorter than the mark fails StartsWith and is
            // decoded whole.
            var utf8Preamble = Encoding.UTF8.GetPreamble();

            return StartsWith(data, utf8Preamble)
                ? Encoding.UTF8.GetString(data, utf8Preamble.Length, data.Length - utf8Preamble.Length)
                : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Compares bytes pairwise over the length of otherArray, so an empty otherArray always
        /// yields true.
        /// </summary>
        public static bool StartsWith(this byte[] thisArray, byte[] otherArray)
        {
            if (thisArray != null && thisArray.Length < otherArray.Length)
                return false;

            for (var i = 0; i < otherArray.Length; i++)
                if (thisArray[i] != otherArray[i])
                    return false;

            return true;
        }

        public static string GetFileSizeString(double sizeInBytes)
        {
            string[] SizeSuffixes = { "B", "KB", "MB", "GB" };

            int i;
            // Divides by 1024 until the value is below 1024 or the last suffix is reached. For
            // example, 1536 passes once and gives "1.5 KB", while 5 × 1024⁴ bytes stops at GB and
            // gives "5120 GB". The format keeps at most two decimals.
            for (i = 0; sizeInBytes >= 1024 && i + 1 < SizeSuffixes.Length; i++, sizeInBytes /= 1024)
            {
            }
            return String.Format("{0:0.##} {1}", sizeInBytes, SizeSuffixes[i]);
        }

        public static void OpenLinkInDefaultBrowser(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            // Android requires the new-task flag when an activity is started from the application
            // context rather than from an activity.
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }

        #region Widgets
        public static TextView SetupTextView(this BaseFragment frg, int viewId, System.Action onClick, bool iconMoon = false, bool longClick = false)
        {
            var textView = frg.FindViewById<TextView>(viewId);
            BindClickEventsAndIconMoon(textView, onClick, iconMoon, longClick);
            return textView;
        }

        public static TextView SetupTextView(this Activity activity, int viewId, System.Action onClick, bool iconMoon = false, bool longClick = false)
        {
            var textView = activity.FindViewById<TextView>(viewId);
            BindClickEventsAndIconMoon(textView, onClick, iconMoon, longClick);
            return textView;
        }

        /// <summary>
        /// Handlers are added, never replaced, so binding the same view twice runs onClick twice
        /// per click. A null onClick binds nothing.
        /// </summary>
        private static void BindClickEventsAndIconMoon(TextView view, System.Action onClick, bool iconMoon, bool longClick)
        {
            if (onClick != null)
            {
                if (longClick)
                {
                    view.LongClick += (sender, args) => onClick();
                }
                else
                {
                    view.Click += (sender, args) => onClick();
                }
            }

            if (iconMoon)
                ApplyIconMoonFont(view);
        }
        #endregion

        public static ConnectivityManager AppConnectivityManager => (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
        public static InputMethodManager AppInputMethodManager => (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);

        /// <summary>
        /// The continuation gets the same token, so cancelling before the delay ends keeps the
        /// action from running. The source is returned so the caller can cancel it.
        /// </summary>
        private static CancellationTokenSource DelayDo(System.Action action, int timeout)
        {
            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            var taskDelay = Task.Delay(timeout, ct);
            taskDelay.ContinueWith(t => action(), ct);

            return tokenSource;
        }

        /// <summary>
        /// Each call cancels the previously scheduled action and starts a new timer, storing its
        /// source back through ref. Calls at 0 ms and 200 ms with a 500 ms timeout run the action
        /// once, about 700 ms in. Cancelling after the action has started does not stop it.
        /// </summary>
        public static void FireActionOnce(System.Action action, int timeout, ref CancellationTokenSource cts)
        {
            if (cts != null)
                cts.Cancel();
            cts = DelayDo(action.Invoke, timeout);
        }
    }
}
