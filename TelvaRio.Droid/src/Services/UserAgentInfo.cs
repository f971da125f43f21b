/*
 * Describes the running app and Android device for a user-agent header. The version name is read
 * from the package manager once, when the object is built, while OS release and device model are
 * read from Build on each access. ToUserAgentString joins them in one fixed format.
 */
using Android.Content;
using Android.OS;
using TelvaRio.Adaptor.Interfaces;

namespace TelvaRio.Droid.Services
{
    class UserAgentInfo
        : IUserAgentInfo
    {
        private readonly string _applicationVersion;
        private const string ApplicationName = "TelvaRio";

        public UserAgentInfo()
        {
            var ctx = global::Android.App.Application.Context;
            // Flags of 0 request only the basic package info, which already carries VersionName.
            _applicationVersion = global::Android.App.Application.Context.PackageManager.GetPackageInfo(ctx.PackageName, 0).VersionName;
        }

        public string PlatformVersion => Build.VERSION.Release;

        public string Model => Build.Model;

        public string Application => ApplicationName;

        public string ApplicationVersion => _applicationVersion;

        public Platform Platform => Platform.Android;

        public string ToUserAgentString()
        {
            // Produces e.g. "TelvaRio/2.1 (Android 11; Pixel 5)", with Platform written by its
            // enum name.
            return string.Format("{0}/{1} ({2} {3}; {4})", Application, ApplicationVersion, Platform, PlatformVersion, Model);
        }
    }
}
