/*
 * Helper routines used around a web view for document downloads, storage permission, query strings
 * and cookie strings. IsDocumentDownload issues an HTTP GET and matches the response content type
 * against a fixed whitelist of four document types. It derives a file name from
 * Content-Disposition through DeriveFilename and appends the whitelist extension when that name
 * lacks it. GetIteratedNonExistingFilePath finds a free local path by numbering the name, and
 * OnWriteStoragePermissionGranted runs a caller action only once write-storage permission is held.
 * The parsing helpers turn a URI query into a dictionary and a semicolon-separated cookie string
 * into CookieModel objects, each with a Try variant that swallows exceptions and returns false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Melsano.WebPkiApp.Base.Models;
using Xamarin.Forms;
using Melsano.Xam.Common;
using Xamarin.Essentials;
using Melsano.Xam.XLogger;
using Newtonsoft.Json.Linq;
using Melsano.WebPkiApp.Base;
using Org.BouncyCastle.Utilities;
using System.Globalization;
using Plugin.FirebasePushNotification;
using System.Net.Http.Headers;

namespace Melsano.WebPkiApp.Base
{
    /// <summary>
    /// Utility class for WebView
    /// </summary>
    public static class WebViewUtil
    {
        // ------------------
        // helpers
        // ------------------
        private static readonly List<MimeType> downloadMimeTypesWhiteList
                = new List<MimeType>()
            {
                new MimeType
                {
                    // Entry order matters: IsDocumentDownload takes the first entry whose content
                    // type equals, or is contained in, a response content type, and it appends
                    // that entry's Extension to file names lacking it.
                    Extension = ".pdf",
                    ContentType = "application/pdf"
                },
                new MimeType
                {
                    Extension = ".p7s",
                    ContentType = "application/pkcs7-signature"
                },
                new MimeType
                {
                    Extension = ".xml",
                    ContentType = "application/xml"
                },
                new MimeType
                {
                    Extension = ".zip",
                    ContentType = "application/zip"
                }
            };

        /// <summary>
        /// Computed once for the current platform; DeriveFilename removes every character found in
        /// this list.
        /// </summary>
        private static List<char> invalidPathChars = Path.GetInvalidFileNameChars().ToList();

        /// <summary>
        /// Check if URL is valid document download link
        /// </summary>
        /// <param name="url">the URL to check</param>
        /// <param name="mimeType">detected mime type</param>
        /// <param name="fileName">Content-Disposition filename</param>
        /// <returns>is download url</returns>
        public static bool IsDocumentDownload(string url, out MimeType mimeType, out string fileName)
        {
            // Stays false if the request or a header read throws, since the empty catch below
            // swallows any exception.
            bool isDocumentDownload = false;
            mimeType = null;
            fileName = null;
            using (var webClient = new HttpClient())
            {
                try
                {
                    // Blocks on the asynchronous GET, so the response is fetched before its
                    // headers are inspected; the client is disposed when the using block ends.
                    var res = webClient.GetAsync(url).GetAwaiter().GetResult();
                    var contentTypes = res.Content.Headers.GetValues("Content-Type")?.Select(t => t.ToLower());
                    // The assignment inside the expression also sets mimeType to the first
                    // matching entry, for example "application/pdf; charset=binary" matches the
                    // PDF entry through Contains.
                    isDocumentDownload = (mimeType = downloadMimeTypesWhiteList.FirstOrDefault(m => contentTypes.Any(t => t == m.ContentType || t.Contains(m.ContentType)))) != null;

                    fileName = DeriveFilename(res.Content);
                    // Example: a response without Content-Disposition yields "Untitled", which
                    // becomes "Untitled.pdf" for a PDF, while a name already ending in ".PDF" is
                    // kept because the comparison ignores case.
                    if (mimeType != null && !fileName.EndsWith(mimeType.Extension, StringComparison.OrdinalIgnoreCase))
                        fileName = fileName + mimeType.Extension;

                    if (!isDocumentDownload)
                        Logger.Debug("ContentTypes not detected document: " + String.Join("; ", contentTypes ?? new List<string>()));
                }
                catch { }
            }
            return isDocumentDownload;
        }

        /// <summary>
        /// Derives the filename by parsing Content-Disposition.
        /// </summary>
        public static string DeriveFilename(HttpContent httpContent)
        {
            // FileName is preferred, and FileNameStar is used only when FileName is null.
            var filename = httpContent?.Headers?.ContentDisposition?.FileName ?? httpContent?.Headers?.ContentDisposition?.FileNameStar;
            // Match .ToString()
            // `filename*=UTF-8''test.p7s` => `"UTF-8''test.p7s"`.
            filename = Regex.Match(filename ?? string.Empty, "^\"(.*)\"$") is Match m && m.Success ? m.Groups[1].Value : filename;
            // A null or empty name, including an empty pair of quotes, falls back to "Untitled".
            var derivedFilename = !string.IsNullOrEmpty(filename) ? filename : "Untitled";

            // Removes rather than replaces forbidden characters, e.g. "a/b.pdf" becomes "ab.pdf";
            // a name made only of such characters ends up empty.
            var sanitizedFilename = new String(derivedFilename.Where(c => !invalidPathChars.Contains(c)).ToArray());

            Logger.Debug($"Derived filename: {derivedFilename}");
            if (derivedFilename != sanitizedFilename)
                Logger.Debug($"Sanitized filename: {sanitizedFilename}");
            return sanitizedFilename;
        }

        /// <summary>
        /// Request access to storage
        /// </summary>
        /// <param name="onGranted">Action invoked when read from storage is granted</param>
        /// <returns></returns>
        public static async Task OnWriteStoragePermissionGranted(Action onGranted)
        {
            // request only if we not already have permission
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            // The request and the alert run on the main thread, and the lambda updates the
            // captured status, which the check below reads after the await completes.
            if (status != PermissionStatus.Granted)
            {
                // only on main thread
                await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                    if (status != PermissionStatus.Granted)
                    {
                        // Choosing the settings button opens the settings screen but leaves status
                        // not granted, so onGranted is not invoked in this call.
                        if (await Shell.Current.DisplayAlert(String.Empty, WebPkiAppConnector.Resources.StorageRequired, WebPkiAppConnector.Resources.OkGoToSettigns, WebPkiAppConnector.Resources.Cancel))
                        {
                            AppInfo.ShowSettingsUI();
                        }
                    }
                });
            }

            // Reached both when permission was already held and after a fresh grant in the request
            // above.
            if (status == PermissionStatus.Granted)
            {
                onGranted?.Invoke();
            }
        }

        #region HandleDownloadFile

        /// <summary>
        /// Try to find available file path by iterating filename
        /// </summary>
        /// <param name="filePath">The filepath to iterate for availability</param>
        /// <returns></returns>
        public static string GetIteratedNonExistingFilePath(string filePath)
        {
            // Example: if "/d/a.pdf" exists, candidates are "/d/a-1.pdf", "/d/a-2.pdf" and so on,
            // each built from the original base name so numbers never stack; a path without an
            // extension yields "/d/a-1".
            var fileInfo = new FileInfo(filePath);
            var newFileName = new FileInfo(fileInfo.FullName);
            int iteration = 1;
            while (newFileName.Exists)
            {
                newFileName = new FileInfo($"{fileInfo.FullName.Substring(0, fileInfo.FullName.Length - fileInfo.Extension.Length)}-{iteration++}{fileInfo.Extension}");
            }
            return newFileName.FullName;
        }

        #endregion HandleDownloadFile

        #region Parsing

        /// <summary>
        /// Try to parse query parameters from string, returns false on any error 
        /// </summary>
        /// <param name="uri">uri with query parameters</param>
        /// <param name="queryParams">parsed query parameters</param>
        /// <param name="keysIgnoreCase">keys should be ignore case compared when accessing</param>
        /// <returns></returns>
        public static bool TryGetQueryParameters(Uri uri, out Dictionary<string, string> queryParams, bool keysIgnoreCase = false)
        {
            // Any exception from GetQueryParameters, such as a null uri or a relative Uri whose
            // Query is unavailable, gives false with queryParams left null.
            queryParams = null;
            try
            {
                queryParams = GetQueryParameters(uri, keysIgnoreCase);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Parse query parameters from string
        /// </summary>
        /// <param name="uri">uri with query parameters</param>
        /// <param name="keysIgnoreCase">keys should be ignore case compared when accessing</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetQueryParameters(Uri uri, bool keysIgnoreCase = false)
        {
            // The comparer only affects key matching; with ignore case, keys differing only in
            // case collapse into one entry and the last value wins.
            var queryParams = keysIgnoreCase ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>();
            // Query includes the leading "?", so a lone "?" counts as empty and returns an empty
            // dictionary.
            if (string.IsNullOrEmpty(uri.Query) || string.IsNullOrEmpty(uri.Query.Substring(1)))
                return queryParams;

            foreach (var v in uri.Query.Substring(1).Split('&'))
            {
                // Example: "?a=1&b=x%20y&c&d=" yields a="1" and b="x y", while "c" and "d=" leave
                // one part once empty entries are removed and are skipped.
                var s = v.Split("=".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
                if (s.Length == 2)
                {
                    // Only values are unescaped, keys stay as written, and a repeated key keeps
                    // its last value.
                    queryParams[s[0]] = Uri.UnescapeDataString(s[1]);
                }
            }
            return queryParams;
        }

        /// <summary>
        /// Try to pattern match jscookie library formatted cookies
        /// </summary>
        /// <param name="rawCookies">js cookie value "cookie1=value; expires=2; cookie2=value; expires=2"</param>
        /// <param name="cookies">parsed cookies</param>
        /// <returns>success</returns>
        public static bool TryParseCookies(String rawCookies, out List<CookieModel> cookies)
        {
            // Any exception from ParseCookies returns false with cookies left null.
            cookies = null;
            try
            {
                cookies = ParseCookies(rawCookies);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Pattern match jscookie library formatted cookies
        /// </summary>
        /// <param name="rawCookie">js cookie value "cookie1=value; expires=2; cookie2=value; expires=2"</param>
        /// <returns></returns>
        public static List<CookieModel> ParseCookies(String rawCookie)
        {
            var cookies = new List<CookieModel>();
            if (string.IsNullOrEmpty(rawCookie))
                return cookies;

            CookieModel currentCookie = null;
            // Empty segments such as those from ";;" are dropped; each attribute segment applies
            // to the most recently started cookie.
            var arr = rawCookie.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (arr.Length == 0)
                return cookies;

            // The first segment must be a name=value pair; otherwise an empty list is returned
            // even if later segments hold cookies.
            var l = arr[0].Split("=".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
            if (l.Length != 2)
                return cookies;

            string key = l[0].Trim();
            string value = l[1].Trim();
            currentCookie = new CookieModel(key, value);
            // Example: "a=1; path=/; secure; b=2; max-age=60" gives cookie a with Path "/" and
            // Secure, then cookie b with MaxAge 60.
            for (int j = 1; j < arr.Length; j++)
            {
                var keyValue = arr[j].Trim().Split("=".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
                if (keyValue.Length == 0) continue;

                var k = keyValue[0].Trim();
                // Flags are checked before the length test, so a bare "secure" works and
                // "secure=x" also sets the flag.
                if (k.Equals("secure", StringComparison.OrdinalIgnoreCase)) //secure is a flag
                {
                    currentCookie.Secure = true;
                    continue;
                }
                if (k.Equals("httpOnly", StringComparison.OrdinalIgnoreCase)) //httpOnly is a flag
                {
                    currentCookie.HttpOnly = true;
                    continue;
                }

                // A bare key that is not a flag, like "foo", is ignored rather than starting a new
                // cookie.
                if (keyValue.Length != 2) continue;
                var v = keyValue[1].Trim();

                if (k.Equals("expires", StringComparison.OrdinalIgnoreCase))
                {
                    // A value not matching CookieModel.JSDateFormat leaves Expires unchanged; a
                    // date without an offset is read as UTC.
                    if (DateTimeOffset.TryParseExact(v, CookieModel.JSDateFormat, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal, out DateTimeOffset date))
                        currentCookie.Expires = date.UtcDateTime;
                    continue;
                }
                if (k.Equals("max-age", StringComparison.OrdinalIgnoreCase))
                {
                    if (long.TryParse(v, out long age))
                        currentCookie.MaxAge = age;
                    continue;
                }
                if (k.Equals("domain", StringComparison.OrdinalIgnoreCase))
                {
                    currentCookie.Domain = v;
                    continue;
                }
                if (k.Equals("path", StringComparison.OrdinalIgnoreCase))
                {
                    currentCookie.Path = v;
                    continue;
                }
                // The SameSite value is read but discarded.
                if (k.Equals("sameSite", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Any other name=value pair closes the current cookie and starts a new one, so a
                // cookie named like an attribute, e.g. "path", is taken as an attribute of the
                // previous cookie.
                cookies.Add(currentCookie);
                currentCookie = new CookieModel(k, v);
            }
            // The last cookie is added after the loop, so once the first pair is valid the list
            // holds at least one entry.
            cookies.Add(currentCookie);
            return cookies;
        }

        #endregion Parsing
    }

    /// <summary>
    /// Pairs a file extension, written with its leading dot, with a content type, as in the
    /// download whitelist.
    /// </summary>
    public class MimeType
    {
        public string Extension { get; set; }
        public string ContentType { get; set; }
    }

    /// <summary>
    /// Adds a file Path to the extension and content type pair.
    /// </summary>
    public class FileMimeType : MimeType
    {
        public string Path { get; set; }
    }
}
