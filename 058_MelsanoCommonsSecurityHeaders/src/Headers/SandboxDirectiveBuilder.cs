/*
 * Builds the CSP sandbox directive from an on/off flag and a list of permission tokens. The Allow
 * methods only append tokens and return this for chaining; they do not enable the directive, so
 * Enable must also be called for anything to be emitted. Build ignores the shared general sources.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class SandboxDirectiveBuilder : CspDirectiveBuilderBase
{
    /// <summary>
    /// Tokens are kept in call order and never deduplicated: calling AllowForms twice writes
    /// allow-forms twice.
    /// </summary>
    internal List<string> Permissions { get; set; } = new();

    public SandboxDirectiveBuilder() : base("sandbox")
    {
    }

    /// <summary>
    /// Depends only on Enabled, so an enabled sandbox with no permissions still counts as having a
    /// value.
    /// </summary>
    internal override bool HasValue => Enabled;

    internal bool Enabled { get; set; }

    /// <summary>
    /// There are three outcomes. Disabled gives an empty string. Enabled with no tokens gives
    /// "sandbox" alone. Enabled after AllowForms and AllowScripts gives "sandbox allow-forms
    /// allow-scripts".
    /// </summary>
    internal override string Build(List<string> generalSources)
    {
        if (!Enabled)
        {
            return string.Empty;
        }
        if (!Permissions.Any())
        {
            return Directive;
        }
        return $"{Directive} {string.Join(" ", Permissions)}";
    }

    public SandboxDirectiveBuilder Enable()
    {
        Enabled = true;
        return this;
    }

    /// <summary>
    /// Turns output off without clearing Permissions, so a later Enable emits the tokens gathered
    /// before.
    /// </summary>
    public SandboxDirectiveBuilder Disable()
    {
        Enabled = false;
        return this;
    }

    public SandboxDirectiveBuilder AllowDownloads()
    {
        Permissions.Add("allow-downloads");
        return this;
    }

    public SandboxDirectiveBuilder AllowDownloadsWithoutUserActivation()
    {
        Permissions.Add("allow-downloads-without-user-activation");
        return this;
    }

    public SandboxDirectiveBuilder AllowForms()
    {
        Permissions.Add("allow-forms");
        return this;
    }

    public SandboxDirectiveBuilder AllowModals()
    {
        Permissions.Add("allow-modals");
        return this;
    }

    public SandboxDirectiveBuilder AllowOrientationLock()
    {
        Permissions.Add("allow-orientation-lock");
        return this;
    }

    public SandboxDirectiveBuilder AllowPointerLock()
    {
        Permissions.Add("allow-pointer-lock");
        return this;
    }

    public SandboxDirectiveBuilder AllowPopups()
    {
        Permissions.Add("allow-popups");
        return this;
    }

    public SandboxDirectiveBuilder AllowPopupsToEscapeSandbox()
    {
        Permissions.Add("allow-popups-to-escape-sandbox");
        return this;
    }

    public SandboxDirectiveBuilder AllowPresentation()
    {
        Permissions.Add("allow-presentation");
        return this;
    }

    public SandboxDirectiveBuilder AllowSameOrigin()
    {
        Permissions.Add("allow-same-origin");
        return this;
    }

    public SandboxDirectiveBuilder AllowScripts()
    {
        Permissions.Add("allow-scripts");
        return this;
    }

    public SandboxDirectiveBuilder AllowStorageAccessByUserActivation()
    {
        Permissions.Add("allow-storage-access-by-user-activation");
        return this;
    }

    public SandboxDirectiveBuilder AllowTopNavigation()
    {
        Permissions.Add("allow-top-navigation");
        return this;
    }

    public SandboxDirectiveBuilder AllowTopNavigationByUserActivation()
    {
        Permissions.Add("allow-top-navigation-by-user-activation");
        return this;
    }

    public SandboxDirectiveBuilder AllowTopNavigationToCustomProtocols()
    {
        Permissions.Add("allow-top-navigation-to-custom-protocols");
        return this;
    }

    /// <summary>
    /// Appends the given text verbatim with no check, for tokens not covered by the methods above.
    /// </summary>
    public SandboxDirectiveBuilder AddCustomPermission(string permission)
    {
        Permissions.Add(permission);
        return this;
    }
}
