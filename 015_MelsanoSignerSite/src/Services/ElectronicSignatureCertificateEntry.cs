/*
 * Holds a certificate and its private key as raw byte arrays, with the key in encrypted form; the
 * type only carries data and does no encoding, decryption or validation.
 */
using Melsano.Amplia.Api;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Signer.Site.Services;

public class ElectronicSignatureCertificateEntry
{
    public byte[] Certificate         { get; set; }
    public byte[] EncryptedPrivateKey { get; set; }
}
