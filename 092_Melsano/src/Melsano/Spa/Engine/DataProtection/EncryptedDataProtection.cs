/*
 * Empty class that is registered as a singleton only when data-protection keys are encrypted at
 * rest, so its registration marks that setup.
 */
#pragma warning disable 1591    // hide warning about Xml comments

using System.Security.Cryptography;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Spa.Engine.DataProtection
{
    public class EncryptedDataProtection
    {
    }
}
