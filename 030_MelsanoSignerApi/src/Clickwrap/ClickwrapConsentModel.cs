/*
 * Carries only the version string of the clickwrap term being consented to.
 */
using System;

namespace Melsano.Signer.Api.Clickwrap;

public class ClickwrapConsentModel
{
    public string Version { get; set; }
}
