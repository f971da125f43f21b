/*
 * Maps file names and extensions to MIME types through a fixed table keyed by lowercase extensions
 * without a dot. GetFileExtension cuts a name from its last dot, and GetMimeTypeFromExtension
 * lowercases that text, drops one leading dot and looks it up. GetMimeType chains the two. An
 * unknown, empty or null extension gives an empty string rather than an exception, and the upload
 * code treats an empty result as an unsupported file type.
 */
using System;
using System.Collections.Generic;

namespace TelvaRio.Adaptor.Utils
{
    /// <summary>
    /// MimeAssistant.
    /// </summary>
    public static class MimeAssistant
    {
        /// <summary>The mime types dictionary</summary>
        private static readonly Dictionary<string, string> MimeTypesDictionary = new Dictionary<string, string>
        {
            {"pdf", "application/pdf"},
            {"doc", "application/msword"},
            {"dot", "application/msword"},
            {"docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document"},
            {"rtf", "application/rtf"},
            {"xls", "application/vnd.ms-excel"},
            {"xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"},
            {"xlt", "application/vnd.ms-excel"},
            {"xltx", "application/vnd.openxmlformats-officedocument.spreadsheetml.template"},
            {"xltm", "application/vnd.ms-excel.template.macroEnabled.12"},
            {"xlsm", "application/vnd.ms-excel.sheet.macroEnabled.12"},
            {"csv", "text/csv"},
            {"ppt", "application/vnd.ms-powerpoint"},
            {"pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation"},
            {"pptm", "application/vnd.ms-powerpoint.presentation.macroEnabled.12"},
            {"pot", "application/vnd.ms-powerpoint"},
            {"potx", "application/vnd.openxmlformats-officedocument.presentationml.template"},
            {"pps", "application/vnd.ms-powerpoint"},
            {"ppsx", "application/vnd.openxmlformats-officedocument.presentationml.slideshow"},
            {"vsd", "application/vnd.visio"},
            {"vss", "application/vnd.visio"},
            {"vst", "application/vnd.visio"},
            {"vdx", "application/vnd.visio"},
            {"vsx", "application/vnd.visio"},
            {"vtx", "application/vnd.visio"},
            {"vdw", "application/vnd.visio"},
            {"vsdx", "application/vnd.visio"},
            {"vstx", "application/vnd.visio"},
            {"vssx", "application/vnd.visio"},
            {"vsdm", "application/vnd.visio"},
            {"vssm", "application/vnd.visio"},
            {"vstm", "application/vnd.visio"},
            {"odt", "application/vnd.oasis.opendocument.text"},
            {"ods", "application/vnd.oasis.opendocument.spreadsheet"},
            {"odp", "application/vnd.oasis.opendocument.presentation"},
            {"jpeg", "image/jpeg"},
            {"jpg", "image/jpeg"},
            {"png", "image/png"},
            {"bmp", "image/bmp"},
            {"gif", "image/gif"},
            {"tif", "image/tiff"},
            {"tiff", "image/tiff"},
            {"txt", "text/plain"},
            {"mht", "text/plain"},
            {"eml", "text/plain"},
            {"ini", "text/plain"},
            {"cfg", "text/plain"},
            {"pub", "application/x-mspublisher"},
            {"svg", "image/svg+xml"},
            {"xbm", "image/x-xbitmap"},
            {"xht", "application/xhtml+xml"},
            {"xhtml", "application/xhtml+xml"},
            {"xsl", "application/xml"},
            {"xml", "application/xml"},
            {"log", "text/plain"},
            {"dwg", "application/acad"},
            {"htm", "text/html"},
            {"xslt", "application/xslt+xml"}
        };

        /// <summary>Gets the MIME type from extension.</summary>
        /// <param name="extension">The extension.</param>
        /// <returns>The MIME type, or an empty string if unknown.</returns>
        public static string GetMimeTypeFromExtension(string extension)
        {
            // Lowercasing comes first because the dictionary uses the default case-sensitive
            // comparer and every key is lowercase. A null extension stays null here and falls
            // through to the empty result.
            extension = extension?.ToLower();

            if (!string.IsNullOrEmpty(extension))
            {
                // Both ".pdf" and "pdf" are accepted, so ".PDF" becomes ".pdf", then "pdf", and
                // yields "application/pdf". Only one dot is removed, so "..pdf" leaves ".pdf" and
                // finds no key.
                if (extension.StartsWith("."))
                {
                    extension = extension.Remove(0, 1);
                }

                // An extension of just "." is left empty after the dot is stripped. The empty
                // string matches no key, so it also gets "".
                if (MimeTypesDictionary.ContainsKey(extension))
                {
                    return MimeTypesDictionary[extension];
                }
            }

            // The empty string, never null, is the result for anything not found. Callers test it
            // with string.IsNullOrEmpty.
            return "";
        }

        /// <summary>Gets the extensions file MIME type.<br/>
        /// Calls GetMimeTypeFromExtension(); with GetFileExtension().
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The file MIME type.</returns>
        public static string GetMimeType(string fileName)
        {
            // The extension is lowercased here and again inside GetMimeTypeFromExtension. A null
            // fileName throws, because GetFileExtension calls LastIndexOf on it.
            return GetMimeTypeFromExtension(fileName.GetFileExtension().ToLowerInvariant());
        }

        /// <summary>Gets the extension from a file name.</summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns> The file extension </returns>
        public static string GetFileExtension(this string fileName)
        {
            var ext = string.Empty;
            // The search uses the last dot, so "report.final.PDF" gives ".PDF", not ".final.PDF".
            var fileExtPos = fileName.LastIndexOf(".", StringComparison.Ordinal);
            // A name with no dot keeps the empty extension. LastIndexOf returns -1 for it.
            if (fileExtPos >= 0)
            {
                // The slice keeps the dot and runs to the end of the name. For "a.docx",
                // fileExtPos is 1 and the length taken is 6 - 1 = 5, giving ".docx". A trailing
                // dot, as in "name.", gives just ".".
                ext = fileName.Substring(fileExtPos, fileName.Length - fileExtPos);
            }

            return ext;
        }
    }
}
