/*
 * Reshapes the engine's system info into a LegacySystemInfo by splitting the product version at
 * its first space into a version and an annotation.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

public class AppSystemInfoProvider : EngineSystemInfoProvider {
    public AppSystemInfoProvider(IOptions<MelsanoSpaOptions> spaOptions, ApplicationManager appManager) : base(spaOptions, appManager) { }

    public override LegacySystemInfo GetSystemInfo() {
        var systemInfo = base.GetSystemInfo();

        // A split count of 2 keeps everything after the first space together, so "1.2.3 beta
        // build" gives "1.2.3" and "beta build". With no space, ElementAtOrDefault leaves the
        // annotation null.
        var versionParts = systemInfo.ProductVersion.Split(' ', 2);
        return new LegacySystemInfo {
            ProductName = systemInfo.ProductName,
            ProductVersion = versionParts.ElementAtOrDefault(0),
            SpaVersion = systemInfo.SpaVersion,
            ProductVersionAnnotation = versionParts.ElementAtOrDefault(1)
        };
    }
}
