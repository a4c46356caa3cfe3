/*
 * Renders a certificate OtherName as HTML for the type that TypeId identifies.
 */
using Melsano.Pki;

namespace Melsano.TelreTo.Site.Services.OtherNameFormatter;

public interface IOtherNameFormatter
{
    string TypeId { get; }

    string GetDisplayHtml(OtherName otherName);
}
