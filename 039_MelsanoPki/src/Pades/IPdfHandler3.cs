/*
 * Adds the supported PDF standard version to the second handler interface.
 */
using System;

namespace Melsano.Pki.Pades
{
    public interface IPdfHandler3 : IPdfHandler2, IPdfHandler
    {
        Version StandardVersion { get; }
    }
}
