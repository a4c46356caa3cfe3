using Melsano.Pki;
using Melsano.WebPki.CommonApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.WebPkiCore
{
    public static class PathUtil
    {
        public static readonly List<string> extensionsWhitelist = new List<string>()
        {
            ".pdf", ".p7s", ".xml", ".txt", ".cer", ".crt", ".pfx", ".p12", ".p10", ".csr",
            ".doc", ".docx", ".png", ".jpg", ".jpeg", ".zip", ".gz", ".7z"
        };

        /// <summary>
        /// Returns the first name that does not exist yet, appending "_(n)" before the extension:
        /// "a.pdf" becomes "a_(1).pdf", then "a_(2).pdf". The check is not atomic, so another
        /// writer can still take the name before it is used.
        /// </summary>
        public static string GetNonExistingFileName(string fileName)
        {
            var count = 1;
            var unique = fileName;
            var fileInfo = new FileInfo(fileName);
            var newFile = new FileInfo(fileName);

            while (newFile.Exists)
            {
                unique = Path.Combine(fileInfo.Directory.FullName, $"{Path.GetFileNameWithoutExtension(fileInfo.Name)}_({count}){fileInfo.Extension}");
                newFile = new FileInfo(unique);
                count++;
            }

            return unique;
        }

        /// <summary>
        /// Platform invalid characters plus the Windows set, so names are rejected the same way on
        /// every OS; includes both separators.
        /// </summary>
        private static readonly HashSet<char> crossPlatformInvalidChars = new HashSet<char>(
            Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }));

        /// <summary>
        /// Windows device names, matched against the name without extension, e.g. "con.txt" or
        /// "COM1".
        /// </summary>
        private static readonly Regex reservedNamesRegex = new Regex(@"^(CON|PRN|AUX|NUL|COM\d|LPT\d)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Same as the filename set but without '/' and '\\', because folder paths keep their
        /// separators.
        /// </summary>
        private static readonly HashSet<char> crossPlatformInvalidSegmentChars = new HashSet<char>(
            Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '|', '?', '*' }));

        /// <summary>
        /// Never throws; any failure, including empty input or an empty result, yields
        /// fallbackName. A non-positive maxLength becomes 200.
        /// </summary>
        public static string SanitizeFilename(string fileName, string fallbackName = "file", int maxLength = 200)
        {
            try
            {
                return SanitizeFilenameInternal(fileName, fallbackName, maxLength);
            }
            catch
            {   
                // We never allow untreated exceptions to flow up! 
                return fallbackName;
            }
        }

        private static string SanitizeFilenameInternal(string fileName, string fallbackName, int maxLength)
        {
            // Null or empty filenames
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fallbackName;
            }

            // Set defaults
            if (maxLength <= 0)
            {
                maxLength = 200;
            }

            // Get the input, remove URL encoding and normalize Unicode characters
            string safeName;
            // Unescape repeatedly until stable, so double-encoded input such as "%252F" ends up as
            // "/" and is then handled as a separator.
            do
            {
                safeName = fileName;
                fileName = Uri.UnescapeDataString(fileName);
            } while (fileName != safeName);
            fileName = fileName.Normalize(NormalizationForm.FormC);

            // Remove path information (keep only the filename)
            // First normalize all path separators to forward slash
            fileName = fileName.Replace('\\', '/');
            // Then get only the last part after the final separator
            var lastSeparatorIndex = fileName.LastIndexOf('/');
            // Keeps only the last segment, so "../../x.pdf" becomes "x.pdf" and a trailing slash
            // leaves an empty name that falls back.
            if (lastSeparatorIndex >= 0)
            {
                fileName = fileName.Substring(lastSeparatorIndex + 1);
            }

            // Remove control characters, usually invisible
            fileName = Regex.Replace(fileName, @"[\x00-\x1F\x7F-\x9F]", string.Empty);

            // Unsafe file extensions must be blocked inside GUI logic

            // Replace invalid characters with '_'
            var fileNameCharsSanitized = new StringBuilder(fileName.Length);
            foreach (var c in fileName)
            {
                // Each invalid character becomes '_', e.g. "a:b?.pdf" becomes "a_b_.pdf".
                fileNameCharsSanitized.Append(crossPlatformInvalidChars.Contains(c) ? '_' : c);
            }
            fileName = fileNameCharsSanitized.ToString();

            // Trim leading or trailing whitespace or period
            fileName = fileName.TrimStart('.');
            // Windows drops trailing dots and spaces, and leading dots make hidden files on Unix,
            // so both are removed.
            fileName = fileName.TrimEnd(new char[] { '.', ' ' });

            // Check for names ending with 8.3 style suffixes
            var filenameNoExtension = Path.GetFileNameWithoutExtension(fileName);
            // Only names ending in "~digits" are rewritten, and then every "~digits" run is
            // changed: "report~1.pdf" becomes "report_1.pdf".
            if (!string.IsNullOrEmpty(filenameNoExtension) && Regex.IsMatch(filenameNoExtension, @"~\d+$"))
            {
                // Replace tildes with underscores to prevent tilde interpretation
                fileName = Regex.Replace(fileName, @"~(\d+)", "_$1");
            }

            // Reduce multiple underscores to prevent confusing patterns
            fileName = Regex.Replace(fileName, @"_{2,}", "_");

            // Ensure no hidden directories or directory-down traversals
            fileName = Regex.Replace(fileName, @"\.{2,}", ".");

            // Remove trailing underscores and whitespace
            fileName = fileName.TrimEnd(['_', ' ']);

            // Check for reserved device names, after the trimming, which can leave a bare one
            filenameNoExtension = Path.GetFileNameWithoutExtension(fileName);
            if (!string.IsNullOrEmpty(filenameNoExtension) && reservedNamesRegex.IsMatch(filenameNoExtension))
            {
                // Prefixing keeps the name but moves it off the device name: "nul.txt" becomes
                // "_nul.txt".
                fileName = "_" + fileName;
            }

            // Enforce maximum length
            if (fileName.Length > maxLength)
            {
                // Truncation keeps the extension when it fits: with maxLength 10,
                // "abcdefghijk.pdf" becomes "abcdefg.pdf". If the extension alone is too long, the
                // whole name is cut.
                var extension = Path.GetExtension(fileName);
                var filenameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);

                // Calculate how much space we have for the filename
                var availableLength = maxLength - extension.Length;

                if (availableLength > 0)
                {
                    fileName = filenameWithoutExtension.Substring(0, Math.Min(filenameWithoutExtension.Length, availableLength)) + extension;
                }
                else
                {
                    // If extension is too long, just truncate the whole thing
                    fileName = fileName.Substring(0, maxLength);
                }
            }

            // Final check for empty result
            if (string.IsNullOrWhiteSpace(fileName) || fileName == ".")
            {
                // A lone "." would name the current directory, so it is treated as empty.
                return fallbackName;
            }

            return fileName;
        }

        /// <summary>
        /// Sanitizes a local full folder path (directory chain), without including any file name.
        /// Unlike <see cref="SanitizeFilename"/>, this method preserves directory separators while
        /// sanitizing each path segment.
        /// </summary>
        /// <param name="folderPath">The incoming local folder path to sanitize.</param>
        /// <param name="maxSegmentLength">Maximum length allowed for each path segment.</param>
        /// <returns>A sanitized local folder path safe to use with System.IO APIs.</returns>
        public static string SanitizeFolderPath(string folderPath, int maxSegmentLength = 200)
        {
            // Callers only ever see ArgumentException; other failures are wrapped with the
            // original as inner exception.
            try
            {
                return SanitizeFolderPathInternal(folderPath, maxSegmentLength);
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid folder path.", nameof(folderPath), ex);
            }
        }

        /// <summary>
        /// Unlike the filename version, invalid or fully stripped input throws instead of falling
        /// back. The per-segment rules match SanitizeFilenameInternal, except that reserved names
        /// and "~n" are checked on the whole segment and cutting ignores extensions.
        /// </summary>
        private static string SanitizeFolderPathInternal(string folderPath, int maxSegmentLength)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                throw new ArgumentException("Invalid folder path.", nameof(folderPath));
            }

            if (maxSegmentLength <= 0)
            {
                maxSegmentLength = 200;
            }

            // Get the input and remove URL encoding and normalize Unicode characters
            string safePath;
            do
            {
                safePath = folderPath;
                folderPath = Uri.UnescapeDataString(folderPath);
            }
            while (folderPath != safePath);
            folderPath = folderPath.Normalize(NormalizationForm.FormC);

            // Remove control characters
            folderPath = Regex.Replace(folderPath, @"[\x00-\x1F\x7F-\x9F]", string.Empty);

            // Normalize separators on ALL platforms to make traversal checks reliable.
            folderPath = folderPath.Replace('\\', '/');

            // Empty segments are removed, so leading, doubled and trailing slashes vanish and the
            // result is always relative: "/home/u/../docs" becomes "home/u/docs".
            var rawSegments = folderPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var sanitizedSegments = new List<string>();

            foreach (var rawSegment in rawSegments)
            {
                // "." and ".." are dropped rather than resolved, so no segment can climb out of
                // the base folder.
                if (rawSegment == "." || rawSegment == "..")
                {
                    continue;
                }

                var safeFileName = rawSegment;

                // Replace invalid characters with '_'
                var fileNameCharsSanitized = new StringBuilder(safeFileName.Length);
                foreach (var c in safeFileName)
                {
                    fileNameCharsSanitized.Append(crossPlatformInvalidSegmentChars.Contains(c) ? '_' : c);
                }
                safeFileName = fileNameCharsSanitized.ToString();

                // Trim leading or trailing whitespace or period
                safeFileName = safeFileName.TrimStart('.');
                safeFileName = safeFileName.TrimEnd(new char[] { '.', ' ' });

                // Check for names ending with 8.3 style suffixes
                if (!string.IsNullOrEmpty(safeFileName) && Regex.IsMatch(safeFileName, @"~\d+$"))
                {
                    safeFileName = Regex.Replace(safeFileName, @"~(\d+)", "_$1");
                }

                // Reduce multiple underscores to prevent confusing patterns
                safeFileName = Regex.Replace(safeFileName, @"_{2,}", "_");

                // Ensure no hidden directories or directory-down traversals
                safeFileName = Regex.Replace(safeFileName, @"\.{2,}", ".");

                // Remove trailing underscores and whitespace
                safeFileName = safeFileName.TrimEnd(['_', ' ']);

                // Check for reserved device names, after the trimming, which can leave a bare one
                if (!string.IsNullOrEmpty(safeFileName) && reservedNamesRegex.IsMatch(safeFileName))
                {
                    safeFileName = "_" + safeFileName;
                }

                // Enforce maximum length
                if (safeFileName.Length > maxSegmentLength)
                {
                    safeFileName = safeFileName.Substring(0, maxSegmentLength);
                }

                if (!string.IsNullOrWhiteSpace(safeFileName))
                {
                    sanitizedSegments.Add(safeFileName);
                }
            }

            // Every segment was discarded, e.g. "/../.", which leaves no usable path.
            if (sanitizedSegments.Count == 0)
            {
                throw new ArgumentException("Invalid folder path.", nameof(folderPath));
            }

            // Build final path
            return Path.Combine(sanitizedSegments.ToArray());
        }

        // Extensions considered executable or script-capable across major OS platforms.
        // These should never be offered for automatic execution by a browser-based PKI UI.
        private static readonly HashSet<string> unsafeFileExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // Windows executables / installers / libraries
            ".exe",
            ".com",
            ".scr",
            ".pif",
            ".msi",
            ".msix",
            ".appx",
            ".appxbundle",
            ".dll",

            // macOS / Unix executables and libraries
            ".so",
            ".dylib",

            // Windows shells / scripts
            ".bat",
            ".cmd",
            ".ps1",
            ".vbs",
            ".vbe",
            ".js",
            ".jse",
            ".wsf",
            ".wsh",

            // Unix / macOS shell scripts
            ".sh",
            ".bash",
            ".csh",
            ".ksh",
            ".zsh",

            // Scripting languages
            ".py",
            ".pl",
            ".rb",

            // macOS bundles / disk images
            ".app",
            ".dmg",
            ".pkg",

            // Linux packages
            ".deb",
            ".rpm",
            ".appimage",
            ".run",

            // Java / cross-platform runtimes (can execute arbitrary code)
            ".jar",
            ".class",

            // Links or desktop launchers that can trigger execution
            ".lnk",
            ".url",
            ".desktop",
            ".reg",

            // Windows system / driver artifacts
            ".inf",
            ".sys",
            ".drv",
            ".cpl",

            // HTML applications
            ".hta"
        };

        /// <summary>
        /// Determines whether the provided filename's extension is considered safe
        /// for automatic opening or execution by a browser-based PKI implementation.
        ///
        /// Returns false for extensions known to represent executables, installers,
        /// scripts, or files that can cause code execution across Windows, macOS,
        /// and Linux, and for empty filenames.
        ///
        /// Files lacking an extension or having an extension that is not on the
        /// block-list return true.
        ///
        /// This is a client-side convenience check only and must never replace
        /// server-side MIME type validation or sandboxed file handling.
        /// </summary>
        /// <param name="fileName">The filename to validate.</param>
        /// <returns>True if the extension is safe for automatic opening; otherwise false.</returns>
        public static bool IsFileExtensionSafe(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            // An extension-less name passes, and so does a name with a trailing dot, because
            // GetExtension returns an empty extension for it.
            var extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
                return true;

            return !unsafeFileExtensions.Contains(extension);
        }

        /// <summary>
        /// List visible files in folder, excluding hidden files.
        /// </summary>
        public static IEnumerable<string> GetDirectoryVisibleFiles(string directoryPath)
        {
            string[] allFiles = Directory.GetFiles(directoryPath);
            // Directory.GetFiles throws rather than returning null; files starting with '.' are
            // treated as hidden on every platform, whatever their attributes.
            if (allFiles == null)
            {
                return null;
            }

            // Filter out hidden files
            return allFiles.ToList().FindAll(f =>
            {
                var fileInfo = new FileInfo(f);
                // check if file name should be removed:
                // if starts with '.'
                return fileInfo.Name.StartsWith(".") == false;
            });
        }
    }
}
