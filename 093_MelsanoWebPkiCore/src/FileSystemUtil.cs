/*
 * Static helpers connect file models with Avalonia dialogs and the host operating system. They
 * convert filter and file models, undo percent-escaping of paths on non-Windows platforms, pick an
 * unused file name, and open files or folders with the platform's opener. OpenFile checks the
 * lowercased extension against a fixed list and hands any other file to OpenDirectory, so only
 * listed types are launched directly. Every platform choice is read from PlatformUtil.Platform.
 */
using Avalonia.Controls;
using Melsano.WebPki.CommonApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Melsano.WebPkiCore
{
    public static class FileSystemUtil
    {

        public static FileDialogFilter ToAvaloniaFilter(this FileFilterModel filter)
        {
            FileDialogFilter avaloniaFilter = new FileDialogFilter();
            avaloniaFilter.Name = filter.Description;
            // Extension may hold several entries split by comma or semicolon. Each entry is
            // trimmed and loses one leading dot, so " .pdf; p7s" becomes ["pdf", "p7s"]. A null or
            // empty Extension leaves Extensions null.
            avaloniaFilter.Extensions = string.IsNullOrEmpty(filter.Extension) ? null : filter.Extension.Split(new[] { ',', ';' }).ToList<string>().ConvertAll(e =>
            {
                var aux = e.Trim();
                return aux.StartsWith(".") ? aux.Substring(1) : aux;
            });

            return avaloniaFilter;
        }


        /// <summary>
        /// FileInfo.Length throws if the path does not name an existing file, so callers must pass
        /// one that exists.
        /// </summary>
        public static FileModel ToModel(string filePath) { 
            FileInfo fileInfo = new FileInfo(filePath);
            return new FileModel()
            {
                Name = fileInfo.Name,
                Path = fileInfo.FullName,
                Length = fileInfo.Length
            };
        }

        /// <summary>
        /// Entries are lowercase and keep the leading dot, matching FileInfo.Extension after
        /// OpenFile lowercases it.
        /// </summary>
        private static readonly List<string> extensionsWhitelist = new List<string>()
        {
            ".pdf",
            ".p7s",
            ".xml",
            ".txt",
            ".cer",
            ".crt",
            ".pfx",
            ".p12",
            ".p10",
            ".csr",
            ".doc",
            ".docx",
            ".png",
            ".jpg",
            ".jpeg",
            ".zip",
            ".gz",
            ".7z"
        };


        public static string GetUnscapedDirectory(string directory)
        {
            // On non-Windows the directory may arrive percent-escaped. The decoded form is used
            // only when it names an existing directory; otherwise the input is returned unchanged.
            // For example, "/home/a%20b" becomes "/home/a b" if that folder exists.
            if (PlatformUtil.Platform != Platforms.Windows)
            {
                string unescapedDirectory = Uri.UnescapeDataString(directory);
                if(Directory.Exists(unescapedDirectory))
                    return unescapedDirectory;
            } 

            return directory;
        }

        public static List<string> GetUnscapedFiles(IEnumerable<string> files)
        {
            List<string> unscapedFiles = new List<string>();
            foreach(string file in files)
            {
                // The decoded path wins only when it names an existing file; otherwise the
                // original string is checked.
                if (PlatformUtil.Platform != Platforms.Windows)
                {
                    string unescapedFile = Uri.UnescapeDataString(file);
                    if (File.Exists(unescapedFile))
                    {
                        unscapedFiles.Add(unescapedFile);
                        continue;
                    }
                }

                if (File.Exists(file))
                {
                    unscapedFiles.Add(file);
                }
                else
                {
                    // Missing files are logged but still returned, so the result keeps the input
                    // order and has one entry per input.
                    Logger.Error($"File not found: {file}");
                    unscapedFiles.Add(file);
                }
            }

            return unscapedFiles;
        }

        public static string GetNonExistingFileName(string fileName)
        {
            int counter = 1;
            string newName = fileName;

            var fileInfo = new FileInfo(fileName);
            var newFile = new FileInfo(fileName);
            // The original name is returned unchanged when no file has it. Otherwise the loop
            // tries name_(1).ext, name_(2).ext and so on in the same folder. If report.pdf and
            // report_(1).pdf exist, it returns report_(2).pdf. Each candidate is built from the
            // original base name, so suffixes never stack.
            while (newFile.Exists)
            {
                newName = Path.Combine(fileInfo.Directory.FullName, $"{Path.GetFileNameWithoutExtension(fileInfo.Name)}_({counter}){fileInfo.Extension}");
                newFile = new FileInfo(newName);
                counter++;
            }

            return newName;
        }

        public static void OpenFile(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            if(!fileInfo.Exists)
            {
                Logger.Error($"File not found: {path}");
                throw new WebPkiException("File not found", ErrorCodes.WEBEXTENSIONS_FILE_OPEN_ERROR);
            }

            // Lowercasing lets ".PDF" match. A file whose extension is not listed, or that has
            // none, gets its containing folder opened instead.
            if(!extensionsWhitelist.Contains(fileInfo.Extension.ToLower()))
            {
                Logger.Trace($"File to open '{path}' is not a white listed file. Trying to open it as a directory");
                OpenDirectory(path);
                return;
            }

            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;

            switch (PlatformUtil.Platform)
            {
                case Platforms.Windows:
                    // Windows opens the file through shell execution, so the default associated
                    // application handles it. The Process built above is used only on the other
                    // platforms.
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                    return;
                case Platforms.Linux:
                    process.StartInfo.FileName = "xdg-open";
                    break;
                case Platforms.Mac:
                    process.StartInfo.FileName = "open";
                    break;
            }

            // ArgumentList passes the path as one argument, so spaces in it need no quoting.
            process.StartInfo.ArgumentList.Add(path);
            process.Start();
        }

        public static void OpenDirectory(string path)
        {
            string? directoryPath = null;
            var fileInfo = new FileInfo(path);
            // An existing file opens its containing folder, while an existing directory opens
            // itself.
            if (fileInfo.Exists)
            {
                directoryPath = fileInfo.Directory.FullName;
            }
            else if (Directory.Exists(path))
            {
                directoryPath = path;
            }
            else
            {
                Logger.Error($"Directory not Found: {path}");
                throw new WebPkiException("Directory not found", ErrorCodes.WEBEXTENSIONS_FILE_OPEN_ERROR);
            }

            Process process = new Process();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardOutput = true;
            switch (PlatformUtil.Platform)
            {
                case Platforms.Windows:
                    process.StartInfo.FileName = "explorer.exe";
                    break;
                case Platforms.Linux:
                    process.StartInfo.FileName = "xdg-open";
                    break;
                case Platforms.Mac:
                    process.StartInfo.FileName = "open";
                    break;
            }

            process.StartInfo.ArgumentList.Add(directoryPath);
            process.Start();
        }


        public static IEnumerable<string> GetDirectoryVisibleFiles(string directoryPath)
        {
            var files = Directory.GetFiles(directoryPath);
            if (files == null)
                return null;
            // Hidden means only a name that starts with a dot; file attributes are not checked.
            // Subdirectories never appear because GetFiles lists files only.
            return files.ToList().FindAll(f => !new FileInfo(f).Name.StartsWith("."));
        }

        public static string GetInitialDirectory()
        {
            // Only Linux gets the desktop as its starting folder; every other platform returns
            // null.
            switch (PlatformUtil.Platform) {
                case Platforms.Linux:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                default:
                    return null;
            }
        }
    }
}
