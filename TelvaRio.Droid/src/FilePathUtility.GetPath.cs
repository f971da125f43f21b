/*
 * Turns an Android Uri into a file-system path, or gives null when it cannot. The public
 * GetPath(Uri) first tests, on KitKat or later, for a document uri and chooses a branch by its
 * authority. External-storage ids are split into a volume and a relative path. Downloads ids
 * become a public-downloads content uri, and media ids become a query on the MediaStore table for
 * their type. Other content uris and file uris are handled directly, and every content lookup goes
 * through GetDataColumn. The private GetPath(File, string) is used only for external-storage
 * volumes other than "primary".
 */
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
        /// Tries directory/fileName, and if that is not a file it retries with the same fileName
        /// from the parent directory, moving upward until the root. For example, from /storage with
        /// "sdcard1/Pictures/a.jpg" it tests /storage/sdcard1/Pictures/a.jpg, then
        /// /sdcard1/Pictures/a.jpg. It gives null once the start is not a directory or no parent is
        /// left.
        /// </summary>
        private static string GetPath(File directory, string fileName)
        {
            if(directory.IsDirectory)
            {
                // recursive call 
                File fil2 = new File(directory.Path + "/" + fileName);
                if(fil2.IsFile)
                {
                    return fil2.Path;
                }
                else
                {
                    if(directory.ParentFile != null)
                    {
                        // Call to self method to Recursive to the downward of the Directory. 
                        return GetPath(directory.ParentFile, fileName);
                    }
                }
            }
            return null;
        }

        public static string GetPath(Android.Net.Uri uri)
        {
            Android.Content.Context ctx = Android.App.Application.Context;
            bool isKitKat = Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;
            if(isKitKat && DocumentsContract.IsDocumentUri(ctx, uri))
            {
                // ExternalStorageProvider
                if(IsExternalStorageDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    // The document id is expected as type:path, so "primary:Download/a.pdf" gives
                    // type "primary" and fullPath "Download/a.pdf".
                    String[] split = docId.Split(':');
                    String type = split[0];
                    String fullPath = split[1];

                    File fileExternalStorage = Android.OS.Environment.ExternalStorageDirectory;
                    // For "primary" 
                    if("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                        return fileExternalStorage + "/" + fullPath;
                    else
                        return GetPath(fileExternalStorage.ParentFile, type + "/" + fullPath);
                }
                // DownloadsProvider
                else if(IsDownloadsDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    // A non-numeric id, as newer versions give, resolves to nothing.
                    long downloadId;
                    if(!long.TryParse(docId, out downloadId))
                        return null;
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId);
                    return GetDataColumn(ctx, contentUri, null, null);
                }
                // MediaProvider
                else if(IsMediaDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    String[] split = docId.Split(':');
                    String type = split[0];

                    Android.Net.Uri contentUri = null;
                    // The type is compared case-sensitively here. A type other than image, video
                    // or audio leaves contentUri null.
                    if("image".Equals(type))
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if("video".Equals(type))
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if("audio".Equals(type))
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }

                    // The part after the colon selects one row by _id, so "image:57" reads the
                    // _data of row 57 in the images table.
                    String selection = "_id=?";
                    String[] selectionArgs = new String[] { split[1] };

                    return GetDataColumn(ctx, contentUri, selection, selectionArgs);
                }
            }
            else
            {
                // MediaStore (and general)
                if("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    // For a Google Photos uri, the last path segment is returned as the result
                    // without querying the provider.
                    if(IsGooglePhotosUri(uri))
                        return uri.LastPathSegment;

                    return GetDataColumn(ctx, uri, null, null);
                }
                // File
                else if("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    // For a file uri, the uri's own path is returned unchanged.
                    return uri.Path;
                }
            }

            return null;
        }

        /// <summary>
        /// Queries only the _data column of the uri and reads it from the first row. It gives null
        /// when there is no cursor, no row, or any exception, since the catch swallows every
        /// exception. The finally block closes the cursor on every path, including the early
        /// return.
        /// </summary>
        private static string GetDataColumn(Android.Content.Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            Android.Database.ICursor cursor = null;
            string[] projection = new string[] { "_data" };
            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if(cursor != null && cursor.MoveToFirst())
                {
                    int column_index = cursor.GetColumnIndex("_data");
                    // A row whose _data is null gives an empty string, so callers can tell "row
                    // found, no path" apart from null, which means no row.
                    string result = !cursor.IsNull(column_index) ? cursor.GetString(column_index) : "";
                    return result;
                }
            }
            catch(Exception) { }
            finally
            {
                if(cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /// <summary>
        /// The authority helpers match by exact, case-sensitive equality, so a null authority never
        /// matches.
        /// </summary>
        private static bool IsExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        private static bool IsDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        private static bool IsMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        /**
         * @return True if the URI is from Google Photos.
         */
        private static bool IsGooglePhotosUri(Android.Net.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }
    } // end class FilePathUtility
}
