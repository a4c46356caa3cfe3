using Melsano.Signer.Site.DataProtection;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Exposes extension methods to configure <see cref="IDataProtectionBuilder"/> objects.
    /// </summary>
    public static class CustomDataProtectionBuilderExtensions
    {
        /// <summary>
        /// Configures the application to encrypt the key ring with the X.509 certificate with
        /// the specified thumbprint.
        /// </summary>
        /// <param name="builder">The <see cref="IDataProtectionBuilder"/> to configure.</param>
        /// <param name="thumbprint">The thumbprint of the certificate to use when encrypting keys.
        /// The certificate must be locatable via a <see cref="ICertificateResolver"/>.</param>
        /// <param name="validOnly">true if only valid certificates (e.g. time in validity period) should
        /// be used, false otherwise</param>
        /// <returns>A reference to the <see cref="IDataProtectionBuilder"/> after this operation
        /// has completed.</returns>
        public static IDataProtectionBuilder ProtectKeysWithCertificate(this IDataProtectionBuilder builder, string thumbprint, bool validOnly)
        {
            // With validOnly the built-in overload is used, which only accepts certificates the
            // framework considers valid; the rest of this method skips that check so expired or
            // otherwise invalid certificates still work.
            if (validOnly)
            {
                return Microsoft.AspNetCore.DataProtection.DataProtectionBuilderExtensions.ProtectKeysWithCertificate(builder, thumbprint);
            }
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (thumbprint == null)
            {
                throw new ArgumentNullException(nameof(thumbprint));
            }
            // Resolving once here makes startup fail fast when the thumbprint matches no
            // certificate in either store, rather than failing later on first key encryption.
            if (new CustomCertificateResolver().ResolveCertificate(thumbprint) == null)
            {
                throw new InvalidOperationException("A certificate with the thumbprint '" + thumbprint + "' could not be found.");
            }
            // TryAdd keeps an already registered resolver; the factory below resolves whichever
            // one is registered.
            builder.Services.TryAddSingleton<CustomCertificateResolver>();
            // Registered as an options configurator so the encryptor is built from the service
            // provider when KeyManagementOptions is first requested, not at registration time.
            builder.Services.AddSingleton<IConfigureOptions<KeyManagementOptions>>((IServiceProvider services) =>
            {
                // Logging is optional here; a missing factory falls back to a no-op logger instead
                // of throwing.
                var loggerFactory = services.GetService<ILoggerFactory>() ?? NullLoggerFactory.Instance;
                var certificateResolver = services.GetRequiredService<CustomCertificateResolver>();
                return new ConfigureOptions<KeyManagementOptions>((KeyManagementOptions options) =>
                {
                    options.XmlEncryptor = new CertificateXmlEncryptor(thumbprint, certificateResolver, loggerFactory);
                });
            });
            return builder;
        }

        /// <summary>
        /// Configures the application to encrypt the key ring with the symmetric encryption key with
        /// the specified value.
        /// </summary>
        /// <param name="builder">The <see cref="IDataProtectionBuilder"/> to configure.</param>
        /// <param name="encryptionKey">The hex or Base64 encoded symmetric encryption key to use when encrypting keys.</param>
        /// <returns>A reference to the <see cref="IDataProtectionBuilder"/> after this operation
        /// has completed.</returns>
        public static IDataProtectionBuilder ProtectKeysWithEncryptionKey(this IDataProtectionBuilder builder, string encryptionKey)
        {
            // The key string is decoded only when XmlEncryptor is constructed, so a malformed key
            // surfaces on first use of key management, not here.
            builder.Services.Configure<XmlEncryptorOptions>((XmlEncryptorOptions options) =>
            {
                options.EncryptionKey = encryptionKey;
            });
            builder.Services.AddSingleton<IConfigureOptions<KeyManagementOptions>>((IServiceProvider svcs) =>
            {
                return new ConfigureOptions<KeyManagementOptions>((KeyManagementOptions options) =>
                {
                    // XmlEncryptor resolves ISymmetricEncryptor from this provider, so that
                    // service must be registered elsewhere or construction throws.
                    options.XmlEncryptor = new XmlEncryptor(svcs);
                });
            });
            return builder;
        }
    }
}
