// Stand-in for Mono.Android's runtime glue (Android.Runtime, Java.IO): only the members the app calls.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the app's Resource class, so the device can read ids and names from it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// On a phone this copies the app's ids into library Resource classes; here every id is
        /// already the app's own, so there is nothing to copy.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public bool IsDirectory => System.IO.Directory.Exists(Path);

        public bool IsFile => System.IO.File.Exists(Path);

        public File ParentFile
        {
            get
            {
                var parent = System.IO.Path.GetDirectoryName(Path);
                return string.IsNullOrEmpty(parent) ? null : new File(parent);
            }
        }

        public override string ToString() => Path;
    }
}
