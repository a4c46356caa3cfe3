/*
 * Bundles one options object per supported header into a single configuration set. Every header
 * property is get-only and created at construction, so callers configure each object in place
 * rather than replacing it. Enabled starts as true.
 */
using Melsano.Commons.SecurityHeaders.Headers;

namespace Melsano.Commons.SecurityHeaders.Configuration;

public class HeaderPolicySetOptions
{
    public bool Enabled { get; set; } = true;

    public ContentSecurityPolicyOptions Csp { get; } = new();

    public ReferrerPolicyOptions ReferrerPolicy { get; } = new();

    public RemoveHeadersOptions RemoveHeaders { get; } = new();

    public StrictTransportSecurityOptions StrictTransportSecurity { get; } = new();

    public PermissionsPolicyOptions PermissionsPolicy { get; } = new();

    public XContentTypeOptions XContentTypeOptions { get; } = new();

    public XFrameOptions XFrameOptions { get; } = new();

    public CrossOriginEmbedderPolicyOptions CrossOriginEmbedder { get; } = new();

    public CrossOriginOpenerPolicyOptions CrossOriginOpener { get; } = new();

    public CrossOriginResourcePolicyOptions CrossOriginResource { get; } = new();

    /// <summary>
    /// Applies strict choices to six settings and returns this for chaining;
    /// StrictTransportSecurity, RemoveHeaders and the three cross-origin options keep their current
    /// settings.
    /// </summary>
    public HeaderPolicySetOptions Strict()
    {
        Csp.DefaultSrc.None();
        Csp.FrameAncestors.None();
        PermissionsPolicy.Strict();
        XFrameOptions.Deny();
        XContentTypeOptions.NoSniff();
        ReferrerPolicy.NoReferrer();
        return this;
    }
}
