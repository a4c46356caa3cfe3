using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace Melsano.WebPKI.API
{
    public static class PathUtil
    {
        /// <summary>
        /// Blocks all executable extensions, scripts, controls and unknown or unsafe formats.
        /// Useful when filtering files to be shown on upload fields.
        /// </summary>
        public static readonly List<string> extensionsWhitelist = new List<string>
        {
            // Documents
            ".pdf",
            ".docx",
            ".xlsx",
            ".doc",
            ".xls",
            ".odt",
            ".ods",
            ".txt",
            ".rtf",
            ".xml",

            // Images
            ".jpg",
            ".jpeg",
            ".png",
            ".gif",
            ".bmp",
            ".tiff",
            ".svg",
            ".ico"
        };

        // Characters unsafe in all OS filesystems
        private static readonly HashSet<char> InvalidFileNameChars =
                    new HashSet<char>(Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }));

        // Matches 'reserved' filenames (e.g. CON, PRN, COM1)
        private static readonly Regex ReservedFileNameRegex =
            new Regex(@"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        // Characters unsafe in all OS filesystems
        private static readonly HashSet<char> InvalidFolderNameChars =
                    new HashSet<char>(Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '|', '?', '*' }));

        // Known dangerous extensions
        private static readonly HashSet<string> DangerousExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".bat", ".cmd", ".sh", ".csh", ".ksh", ".bash", ".pl", ".py", ".rb", ".ps1",
            ".js", ".vbs", ".jse", ".wsf", ".wsh", ".hta", ".html", ".htm", ".xhtml",
            ".php", ".php3", ".php4", ".php5", ".phtml", ".asp", ".aspx", ".ashx",
            ".cgi", ".config", ".exe", ".dll", ".scr", ".pif", ".sh3", ".iso", ".img",
            ".msi", ".application", ".appx", ".appxbundle", ".app",
            ".apk", ".ipa",
            ".cs", ".java", ".class", ".jsp", ".svg"
        };

        /// <summary>
        /// Returns a file path that does not exist, adding a numeric suffix if needed.
        /// </summary>
        public static string GetNonExistingFileName(string filePath)
        {
            // Suffixes start at 1, so "a.txt" becomes "a_1.txt", then "a_2.txt", until a free name
            // is found.
            int number = 1;

            string fileAvailablePath = filePath;
            FileInfo fileInfo = new FileInfo(filePath);
            FileInfo tmpFileInfo = new FileInfo(filePath);
            // Existence is only checked here, so another process may create the same file before
            // the caller writes it.
            while (tmpFileInfo.Exists)
            {
                fileAvailablePath = Path.Combine(fileInfo.Directory.FullName, $"{Path.GetFileNameWithoutExtension(fileInfo.Name)}_{number}{fileInfo.Extension}");
                tmpFileInfo = new FileInfo(fileAvailablePath);
                number++;
            }

            return fileAvailablePath;
        }

        /// <summary>
        /// Sanitizes a filename based on rules from OWASP ESAPI
        /// and Microsoft Windows/.Net filename constraints.
        /// Returns the default name if the filename should not be trusted.
        /// </summary>
        public static string SanitizeFilename(string filename, string defaultName = "file", int maxLength = 200)
        {
            try
            {
                // Any failure during sanitizing yields the default name rather than an exception.
                return SanitizeFilenameInternal(filename, defaultName, maxLength);
            }
            catch
            {
                return defaultName;
            }
        }

        private static string SanitizeFilenameInternal(string filename, string defaultName, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return defaultName;
            }
            // A non-positive limit falls back to 200.
            if (maxLength <= 0)
            {
                maxLength = 200;
            }

            // Fully unencode, to check for obfuscated attacks.
            {
                string old;
                // Decoding repeats until nothing changes, so "%252F" goes to "%2F" and then to
                // "/", and is then treated as a separator.
                do
                {
                    old = filename;
                    filename = Uri.UnescapeDataString(filename);
                }
                while (filename != old);

            }

            // Normalize to detect look alikes bypass
            filename = filename.Normalize(NormalizationForm.FormC);

            // Convert paths to filename only and normalize directory separators
            filename = filename.Replace('\\', '/');
            // Only the text after the last separator is kept, so "a/../b.txt" becomes "b.txt".
            int lastSlash = filename.LastIndexOf('/');
            if (lastSlash >= 0)
            {
                filename = filename.Substring(lastSlash + 1);
            }

            // Remove ASCII control chars from filenames (ESAPI list)
            filename = Regex.Replace(filename, @"[\x00-\x1F\x7F]", string.Empty);

            // Replace unsafe and invalid filesystem characters with underline
            var sb = new StringBuilder(filename.Length);
            foreach (char c in filename)
            {
                // The set adds the Windows-invalid characters to the platform list, so results
                // stay valid on Windows whatever the host.
                sb.Append(InvalidFileNameChars.Contains(c) ? '_' : c);
            }
            filename = sb.ToString();

            // Untrust names that are all dots or end with dot
            filename = filename.TrimStart('.');
            filename = filename.TrimEnd('.', ' ');

            // Ensure filename is not a Windows reserved name (i.e. CON, PRN, AUX, NUL, COM[1-9]+ and LPT[1-9]+)
            string withoutExtension = Path.GetFileNameWithoutExtension(filename);
            if (!string.IsNullOrEmpty(withoutExtension) && ReservedFileNameRegex.IsMatch(withoutExtension))
            {
                // A middle dot prefix turns "CON.txt" into "·CON.txt", which is no longer
                // reserved.
                filename = "·" + filename;
            }

            // Filename cannot end with "."
            withoutExtension = Path.GetFileNameWithoutExtension(filename);
            if (!string.IsNullOrEmpty(withoutExtension) && Regex.IsMatch(withoutExtension, @"\.+$"))
            {
                filename = Regex.Replace(filename, @"\.+$", "·");
            }
            
            // Trim dangerous chars from filename before slicing and check for valid filename
            filename = Regex.Replace(filename, @"^([.])\1*", "·");
            // Runs after the previous replacement, so the leading dots it targets are already gone
            // in most cases.
            filename = Regex.Replace(filename, @"^([.])\1+", ".");
            // Trimming happens before the length cut, so a truncated name can still end in an
            // underscore or space.
            filename = filename.TrimEnd('_', ' ');

            // Apply filename length limit maximum, truncating the filename extension if needed
            // but preserving it whenever possible
            if (filename.Length > maxLength)
            {
                string tempExtension = Path.GetExtension(filename);
                string tempFilename = Path.GetFileNameWithoutExtension(filename);
                // Example: maxLength 10 and ".pdf" leave 6 characters for the base name; if the
                // extension alone is 10 or longer, the whole name is simply cut at 10.
                int newFilenameLength = maxLength - tempExtension.Length;
                if (newFilenameLength > 0)
                {
                    filename = tempFilename.Substring(0, Math.Min(tempFilename.Length, newFilenameLength)) + tempExtension;
                }
                else
                {
                    filename = filename.Substring(0, maxLength);
                }
            }

            // Final check
            if (string.IsNullOrWhiteSpace(filename) || filename == ".")
            {
                return defaultName;
            }
            return filename;
        }

        /// <summary>
        /// Sanitizes a folder path to prevent path traversal and directory hierarchy attacks.
        /// Removes control chars, normalizes separators, and replaces unsafe filesystem chars.
        /// Does NOT touch file extensions.
        /// </summary>
        public static string SanitizeFolderPath(string path, int maxLength = 200)
        {
            try
            {
                // ArgumentException passes through unchanged; every other failure is wrapped as an
                // ArgumentException for "folder".
                return SanitizeFolderPathInternal(path, maxLength);
            }
            catch(ArgumentException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new ArgumentException("An error on sanitizing values has occurred", "folder", exception);
            }
        }

        private static string SanitizeFolderPathInternal(string path, int maxLength)
        {
            // Unlike file names, an empty folder path is rejected instead of given a default.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("An error on sanitizing values has occurred", "folder");
            }
            if (maxLength <= 0)
            {
                maxLength = 200;
            }

            // Fully unencode, to check for obfuscated attacks.
            {
                string old;
                // Decoded repeatedly so encoded separators and ".." become visible before
                // splitting.
                do
                {
                    old = path;
                    path = Uri.UnescapeDataString(path);
                }
                while (path != old);
            }

            // Normalize to detect look alikes bypass
            path = path.Normalize(NormalizationForm.FormC);

            // Remove ASCII control chars from path (ESAPI list)
            path = Regex.Replace(path, @"[\x00-\x1F\x7F]", string.Empty);

            // Normalize directory separators
            path = path.Replace('\\', '/');

            // Split into segments and sanitize each one
            string[] rawSegments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            List<String> filteredSegments = new List<string>();

            // Empty segments are dropped by the split, so a leading separator or "//" never makes
            // the result absolute.
            foreach (var seg in rawSegments)
            {
                string filename = seg;

                // Skip segments that are nothing but traversal or directory markers
                if (filename == ".")
                {
                    continue;
                }

                // ".." segments are dropped instead of resolved, so "a/../b" becomes "a/b" and
                // cannot climb above the base folder.
                if (filename == "..")
                {
                    continue;
                }

                // Replace unsafe and invalid filesystem characters with underline
                var sb = new StringBuilder(filename.Length);
                foreach (char c in filename)
                {
                    // The folder set omits '/' and '\', but the path was already split on them so
                    // no separator remains in a segment.
                    sb.Append(InvalidFolderNameChars.Contains(c) ? '_' : c);
                }
                filename = sb.ToString();

                // Untrust names that are all dots or end with dots/spaces
                filename = filename.TrimStart('.');
                filename = filename.TrimEnd('.', ' ');

                // Ensure segment is not a Windows reserved name
                if (!string.IsNullOrEmpty(filename) && ReservedFileNameRegex.IsMatch(filename))
                {
                    filename = $"·{filename}";
                }

                // Directory name cannot end with "."
                if (!string.IsNullOrEmpty(filename) &&
                    Regex.IsMatch(filename, @"\.+$"))
                {
                    filename = Regex.Replace(filename, @"\.+$", "·");
                }

                // Final segment cleanups
                filename = Regex.Replace(filename, @"^([.])\1*", "·");
                filename = Regex.Replace(filename, @"^([.])\1+", ".");
                filename = filename.TrimEnd('_', ' ');

                // Apply max length
                if (filename.Length > maxLength)
                {
                    // The limit applies to each segment, not to the combined path.
                    filename = filename.Substring(0, maxLength);
                }

                // Segments that sanitize to nothing are skipped rather than kept as empty parts.
                if (!string.IsNullOrWhiteSpace(filename))
                {
                    filteredSegments.Add(filename);
                }
            }

            // Reject path if empty
            if (filteredSegments.Count == 0)
            {
                throw new ArgumentException("An error on sanitizing values has occurred", "folder");
            }

            // Joined with the platform separator; every segment is relative, so Path.Combine never
            // restarts at a root.
            return Path.Combine(filteredSegments.ToArray());
        }

        /// <summary>
        /// Returns true if a file name that is safe to produce and save.
        /// </summary>
        public static bool IsFileExtensionSafe(string filename)
        {
            // Nulls or whitespaces are not safe
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }

            // Extract extension
            var ext = Path.GetExtension(filename);

            // No extension is allowed, treat as safe
            if (string.IsNullOrEmpty(ext))
            {
                // A name without an extension is accepted.
                return true; 
            }

            // Check against blacklist (case-insensitive)
            return !DangerousExtensions.Contains(ext);
        }

        /// <summary>
        /// Returns all visible files in a directory.
        /// </summary>
        public static IEnumerable<string> GetDirectoryVisibleFiles(string directory)
        {
            string[] files = Directory.GetFiles(directory);

            // Files whose name starts with a dot count as hidden; the Windows hidden attribute is
            // not checked.
            return files == null ? null : files.ToList().FindAll(file => !new FileInfo(file).Name.StartsWith("."));
        }
    }
}
