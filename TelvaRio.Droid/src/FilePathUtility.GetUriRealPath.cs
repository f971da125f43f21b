using System;
using Android.Net;
using Android.Content;
using Android.OS;
using Android.Provider;
using Java.IO;
using Android.Database;

namespace TelvaRio.Droid
{
    partial class FilePathUtility
    {
        /// <summary>
        /// Returns "" rather than null when nothing resolves. Each step runs only while ret is
        /// still empty, so the first match wins: file path, then document id, then content query.
        /// </summary>
        public static string GetUriRealPath(Context ctx, Android.Net.Uri uri)
        {
            string ret = "";

            if(ctx != null && uri != null)
            {
                if(string.IsNullOrEmpty(ret) && IsFileUri(uri))
                    ret = uri.Path;

                // A document uri is also a content uri, so this step runs before the content step,
                // which then only fills what it left empty.
                if(string.IsNullOrEmpty(ret) && IsDocumentUri(ctx, uri))
                {
                    // This code will work for document uri.
                    // More about document uri check this page https://developer.android.com/guide/topics/providers/document-provider.html
                    // Uri document like this : content://com.android.providers.downloads.documents/document/12 , first path segment is "document".
                    string documentId = DocumentsContract.GetDocumentId(uri);
                    string uriAuthority = uri.Authority;
                    if(IsMediaDoc(uriAuthority))
                    {
                        // A media document id is expected in the form "type:id"; any other shape
                        // leaves ret empty.
                        string[] splits = documentId.Split(':');
                        if(splits.Length == 2)
                        {
                            string mediaType = splits[0];
                            string realDocId = splits[1];

                            // Images is the default, so any media type other than image, video or
                            // audio is looked up among images.
                            Android.Net.Uri externalUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                            if("image".Equals(mediaType))
                                externalUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                            else if("video".Equals(mediaType))
                                externalUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                            else if("audio".Equals(mediaType))
                                externalUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;

                            long mediaId;
                            if(long.TryParse(realDocId, out mediaId))
                            {
                                // The id went through long.TryParse, so only a number is placed in
                                // the clause. For example "image:42" gives "_id = 42".
                                string whereClause = "_id = " + mediaId;

                                ret = GetImageRealPath(ctx.ContentResolver, externalUri, whereClause);
                            }
                        }
                    }
                    else if(IsDownloadDoc(uriAuthority))
                    {
                        Android.Net.Uri externalUri = Android.Net.Uri.Parse("content://downloads/public_downloads");
                        // Only a numeric download id is looked up; any other id is left to the
                        // content step.
                        long downloadId;
                        if(long.TryParse(documentId, out downloadId))
                            ret = GetImageRealPath(ctx.ContentResolver, Android.Content.ContentUris.WithAppendedId(externalUri, downloadId), null);
                    }
                    else if(IsExternalStoreDoc(uriAuthority))
                    {
                        string[] splits = documentId.Split(':');
                        if(splits.Length == 2)
                        {
                            string type = splits[0];
                            string realDocId = splits[1];

                            // Only the primary volume is mapped, for example "primary:Docs/a.pdf"
                            // becomes the external storage directory plus "/Docs/a.pdf"; other
                            // volumes stay empty.
                            if("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                                ret = Android.OS.Environment.ExternalStorageDirectory + "/" + realDocId;
                        }
                    }
                }

                if(string.IsNullOrEmpty(ret) && IsContentUri(uri))
                {
                    // For these providers the last path segment is returned as is, with no query
                    // made.
                    if(IsThirdPartyProvider(uri.Authority))
                        ret = uri.LastPathSegment;
                    else
                        ret = GetImageRealPath(ctx.ContentResolver, uri, null);

                    // Falls back to the raw encoded path, so any content uri with a path yields
                    // something non-empty here.
                    if(string.IsNullOrEmpty(ret) && !string.IsNullOrEmpty(uri.EncodedPath))
                        ret = uri.EncodedPath;
                }
            }

            return ret;
        }

        // Check whether this uri represent a document or not.
        private static bool IsDocumentUri(Context ctx, Android.Net.Uri uri)
        {
            bool ret = false;
            if(ctx != null && uri != null)
                ret = DocumentsContract.IsDocumentUri(ctx, uri);
            return ret;
        }

        // Check whether this uri is a content uri or not.
        //  content uri like content://media/external/images/media/1302716
        public static bool IsContentUri(Android.Net.Uri uri)
        {
            bool ret = false;
            if(uri != null)
            {
                string uriSchema = uri.Scheme;
                if("content".Equals(uriSchema, StringComparison.OrdinalIgnoreCase))
                    ret = true;
            }
            return ret;
        }

        // Check whether this uri is a file uri or not.
        //  file uri like file:///storage/41B7-12F1/DCIM/Camera/IMG_20180211_095139.jpg
        private static bool IsFileUri(Android.Net.Uri uri)
        {
            bool ret = false;
            if(uri != null)
            {
                string uriSchema = uri.Scheme;
                if("file".Equals(uriSchema, StringComparison.OrdinalIgnoreCase))
                    ret = true;
            }
            return ret;
        }

        // Check whether this document is provided by ExternalStorageProvider. 
        private static bool IsExternalStoreDoc(string uriAuthority)
        {
            bool ret = ("com.android.externalstorage.documents".Equals(uriAuthority, StringComparison.OrdinalIgnoreCase));
            return ret;
        }

        // Check whether this document is provided by DownloadsProvider. 
        private static bool IsDownloadDoc(string uriAuthority)
        {
            bool ret = ("com.android.providers.downloads.documents".Equals(uriAuthority, StringComparison.OrdinalIgnoreCase));
            return ret;
        }

        // Check whether this document is provided by MediaProvider. 
        private static bool IsMediaDoc(string uriAuthority)
        {
            bool ret = ("com.android.providers.media.documents".Equals(uriAuthority, StringComparison.OrdinalIgnoreCase));
            return ret;
        }

        private static bool IsThirdPartyProvider(string uriAuthority)
        {
            bool ret = false;

            if("com.google.android.apps.photos.content".Equals(uriAuthority,
                StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if("com.microsoft.skydrive.content.external".Equals(uriAuthority,
                StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return ret;
        }

        /// <summary>
        /// Swallows every query error and returns "", so a denied or failing provider looks the
        /// same as no match.
        /// </summary>
        public static string GetImageRealPath(ContentResolver contentResolver, Android.Net.Uri uri, string whereClause)
        {
            string ret = "";

            // Query the uri with condition.
            ICursor cursor = null;
            try
            {
                cursor = contentResolver.Query(uri, null, whereClause, null, null);
                if(cursor != null)
                {
                    bool moveToFirst = cursor.MoveToFirst();
                    if(moveToFirst)
                    {
                        // Get columns name by uri type.
                        string columnName = "_display_name";

                        // A uri in one of the three media collections, the root or an item of it,
                        // reads the path column; every other uri reads the display name column,
                        // which gives a name, not a path.
                        if(uri.ToString().StartsWith(MediaStore.Images.Media.ExternalContentUri.ToString()))
                            columnName = "_data";
                        else if(uri.ToString().StartsWith(MediaStore.Audio.Media.ExternalContentUri.ToString()))
                            columnName = "_data";
                        else if(uri.ToString().StartsWith(MediaStore.Video.Media.ExternalContentUri.ToString()))
                            columnName = "_data";

                        int imageColumnIndex = cursor.GetColumnIndex(columnName);
                        // GetColumnIndex returns -1 when the column is missing, and that case
                        // leaves the result empty.
                        if(imageColumnIndex > -1)
                            ret = cursor.GetString(imageColumnIndex);
                    }
                }
            }
            catch(Exception) { }
            finally
            {
                if(cursor != null)
                    cursor.Close();
            }
            return ret;
        }
    }
}
