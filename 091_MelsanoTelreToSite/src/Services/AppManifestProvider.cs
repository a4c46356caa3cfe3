/*
 * Builds, once per instance, a JSON manifest of the running app: product name and version,
 * execution location, and a SHA-256 hash of every file under the content root, skipping
 * node_modules directories. It also holds one overall hash of the path-sorted file map.
 * GetManifestAsync uses double-checked locking on a semaphore so concurrent first callers build it
 * only once. Later calls return the cached string. A failed build caches "(error)" for the
 * instance's lifetime, while a failure during hashing leaves only Files and Hash unset.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    public class AppManifestProvider
    {
        /// <summary>
        /// The check runs after each entry is added with &gt;=, so a tree of exactly 10000 files
        /// already aborts.
        /// </summary>
        private const int MaxFiles = 10000;
        /// <summary>
        /// Matched by entry name at every depth, so any directory named node_modules is skipped.
        /// </summary>
        private static readonly string[] IgnoredDirs = new[] { "node_modules" };

        private string? manifest;
        private readonly IHostEnvironment hostEnvironment;
        private readonly IExecutionLocator executionLocator;
        private readonly ILogger<AppManifestProvider> logger;
        private readonly ISystemInfoProvider systemInfoProvider;
        /// <summary>
        /// Shared across files; it is used only from getManifest, which runs while initSemaphore is
        /// held, so one hash runs at a time.
        /// </summary>
        private readonly HashAlgorithm hasher = SHA256.Create();
        private readonly SemaphoreSlim initSemaphore = new SemaphoreSlim(1, 1);

        public AppManifestProvider(IHostEnvironment hostEnvironment, IExecutionLocator executionLocator, ILogger<AppManifestProvider> logger, ISystemInfoProvider systemInfoProvider)
        {
            this.hostEnvironment = hostEnvironment;
            this.executionLocator = executionLocator;
            this.logger = logger;
            this.systemInfoProvider = systemInfoProvider;
        }

        public async Task<string> GetManifestAsync()
        {
            // Fast path without locking; once set, manifest never returns to null.
            if (manifest is not null)
            {
                return manifest;
            }

            await initSemaphore.WaitAsync();
            try
            {
                // Checked again after acquiring the semaphore, because another caller may have
                // built the manifest while this one waited.
                if (manifest is null)
                {
                    try
                    {
                        manifest = JsonConvert.SerializeObject(getManifest(), Formatting.Indented);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Error generating app manifest");
                        // The placeholder is cached like a real manifest, so later calls on this
                        // instance return "(error)" without retrying.
                        manifest = "(error)";
                    }
                }
            }
            finally
            {
                initSemaphore.Release();
            }

            return manifest;
        }

        private AppManifestModel getManifest()
        {
            var sha256 = SHA256.Create();

            var systemInfo = systemInfoProvider.GetSystemInfo();
            var result = new AppManifestModel
            {
                ProductName = systemInfo.ProductName,
                ProductVersion = systemInfo.ProductVersion,
                ProductVersionAnnotation = (systemInfo as LegacySystemInfo)?.ProductVersionAnnotation,
                Location = executionLocator.GetCurrentLocation(),
            };

            // Try to produce a hash of all files
            try
            {
                // Paths are sorted before the dictionary is built so the serialized map is in path
                // order. If listing or any file read throws, Files is never assigned.
                result.Files = listDirectory("/").OrderBy(n => n).ToDictionary(f => f, f => getFileHash(f));
                // Hashes the compact JSON of the path-to-hash map, so changing any file's content
                // or adding or removing a file changes this value.
                result.Hash = EngineUtil.ConvertToHexString(
                    sha256.ComputeHash(
                        Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result.Files, Formatting.None))));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error computing app hash");
            }

            return result;
        }

        /// <summary>
        /// Builds paths by string concatenation from the root "/", producing entries such as
        /// "/app.dll" and "/wwwroot/index.html".
        /// </summary>
        private List<string> listDirectory(string directory)
        {
            var listingResult = new List<string>();
            foreach (var entry in hostEnvironment.ContentRootFileProvider.GetDirectoryContents(directory))
            {
                var subpath = directory + entry.Name;
                if (!entry.IsDirectory)
                {
                    listingResult.Add(subpath);
                }
                else if (!IgnoredDirs.Contains(entry.Name))
                {
                    listingResult.AddRange(listDirectory(subpath + "/"));
                }

                if (listingResult.Count >= MaxFiles)
                {
                    // Caught by the try in getManifest, which logs it and returns the manifest
                    // without Files or Hash.
                    throw new Exception($"Manifest computation aborted, too many files (max files: {MaxFiles})");
                }
            }

            return listingResult;
        }

        private string? getFileHash(string subpath)
        {
            // The read stream is disposed after hashing; this method returns a hex string whenever
            // it returns at all.
            using (var fileStream = hostEnvironment.ContentRootFileProvider.GetFileInfo(subpath).CreateReadStream())
            {
                return EngineUtil.ConvertToHexString(hasher.ComputeHash(fileStream));
            }
        }

        public class AppManifestModel
        {
            public string? ProductName { get; set; }
            public string? ProductVersion { get; set; }
            public string? ProductVersionAnnotation { get; set; }
            public string? Location { get; set; }
            public string? Hash { get; set; }
            public Dictionary<string, string?>? Files { get; set; }
        }
    }
}
