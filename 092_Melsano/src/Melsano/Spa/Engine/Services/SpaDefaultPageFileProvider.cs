/*
 * Passes every request straight to the SPA static file provider except /index.html. That page is
 * read once as UTF-8, and its {{DEPLOY_URL}} placeholder is replaced with the absolute CDN URI, or
 * removed when no valid URI is configured. The result is cached and served from memory. Directory
 * listings and change watching go straight to the wrapped provider.
 */
using System;
using System.Text;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.SpaServices.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Melsano.Spa.Engine.Services;

public class SpaDefaultPageFileProvider : IFileProvider
{
    protected readonly ISpaStaticFileProvider SpaStaticFileProvider;
    protected readonly IOptions<BindingsConfig> BindingsConfig;
    protected readonly ILogger<SpaDefaultPageFileProvider> Logger;

    protected byte[] DefaultPageCompiledContent;
    protected object DefaultPageCompiledContentMutex = new object();
    
    
    public SpaDefaultPageFileProvider(
        ISpaStaticFileProvider spaStaticFileProvider, 
        IOptions<BindingsConfig> bindingsConfig,
        ILogger<SpaDefaultPageFileProvider> logger
        )
    {
        SpaStaticFileProvider = spaStaticFileProvider;
        BindingsConfig = bindingsConfig;
        Logger = logger;
    }

    public virtual IDirectoryContents GetDirectoryContents(string subpath)
    {
        return SpaStaticFileProvider.FileProvider.GetDirectoryContents(subpath);
    }

    public virtual IFileInfo GetFileInfo(string subpath)
    {
        var fi = SpaStaticFileProvider.FileProvider.GetFileInfo(subpath);

        // The comparison is exact and case-sensitive, so any other spelling of the path gets the
        // unmodified file.
        if (subpath != "/index.html")
            return fi;

        // The outer check skips the lock once the page is cached, and the inner check stops two
        // threads that both saw null from building it twice.
        if (DefaultPageCompiledContent == null)
        {
            lock (DefaultPageCompiledContentMutex)
            {
                if (DefaultPageCompiledContent == null)
                {
                    var cdnUri = BindingsConfig.Value.GetCdnUri(UriKind.Absolute);
                    // A missing CDN URI is only logged, and the page is still built.
                    if (cdnUri == null)
                    {
                        Logger.LogInformation("Invalid CDN url: '{0}'", BindingsConfig.Value.CdnUrl);
                    }

                    string content;
                    using (var fis = fi.CreateReadStream())
                    {
                        using (var enz = new System.IO.StreamReader(fis, Encoding.UTF8))
                        {
                            content = enz.ReadToEnd();
                        }
                    }

                    var newContent = content.Replace("{{DEPLOY_URL}}", cdnUri?.AbsoluteUri ?? "");

                    DefaultPageCompiledContent = Encoding.UTF8.GetBytes(newContent);
                }
            }
        }

        // Name and timestamp come from the disk file, but the content is the cached copy, so
        // changes made to the file after the first build are not served.
        return new MemoryFileInfo(fi.Name, fi.LastModified, DefaultPageCompiledContent);

    }

    public virtual IChangeToken Watch(string filter)
    {
        return SpaStaticFileProvider.FileProvider.Watch(filter);
    }
}
