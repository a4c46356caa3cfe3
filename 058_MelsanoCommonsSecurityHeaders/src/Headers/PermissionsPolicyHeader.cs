/*
 * Produces the Permissions-Policy header either from a raw custom string or from every configured
 * directive.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

internal class PermissionsPolicyHeader : SetHeaderPolicy
{
    private readonly string value;

    public PermissionsPolicyHeader(string value)
    {
        this.value = value;
    }

    public override string Header => "Permissions-Policy";

    protected override string GetValue() => this.value;

    public static PermissionsPolicyHeader Build(PermissionsPolicyOptions options)
    {
        // A non-blank CustomValue takes priority, and the directives are then not consulted at
        // all.
        if (!string.IsNullOrWhiteSpace(options.CustomValue))
        {
            return new PermissionsPolicyHeader(options.CustomValue);
        }
        var builder = new PermissionsPolicyBuilder();
        // Directives are fed to the builder in the fixed order of
        // PermissionsPolicyOptions.Directives.
        options.Directives.ForEach(d => builder.AddDirective(d));
        return new PermissionsPolicyHeader(builder.Build());
    }
}
