/*
 * Extension methods that choose how data-protection keys are encrypted at rest. Each one registers
 * an IConfigureOptions<KeyManagementOptions> that sets XmlEncryptor when the options are built.
 * The certificate variant resolves the certificate once at registration, so a missing certificate
 * stops startup, and then wires a CertificateXmlEncryptor to CustomCertificateResolver. The key
 * and key-file variants store the key in XmlEncryptorOptions and install an XmlEncryptor built
 * from the service provider.
 */
#pragma warning disable CS1591  // Ignore missing XML response documentation

using System;
using System.Linq;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.DataProtection
{
    public static class CustomDataProtectionBuilderExtensions
    {
        public static IDataProtectionBuilder ProtectKeysWithCertificate(this IDataProtectionBuilder builder,
            string thumbprint, bool validOnly)
        {
            // With validOnly true, the library's own overload handles the thumbprint and none of
            // the code below runs.
            if (validOnly) // Only valid certificates can be used (i.e. no self-signed certificates, etc.)
                return builder.ProtectKeysWithCertificate(thumbprint);


            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            if (thumbprint == null)
                throw new ArgumentNullException(nameof(thumbprint));


            var customResolver = new CustomCertificateResolver();
            // Resolved here only to fail early. The certificate object is not kept, and the
            // encryptor receives just the thumbprint and the registered resolver.
            var certificate = customResolver.ResolveCertificate(thumbprint);

            if (certificate == null)
                throw new InvalidOperationException("A certificate with the thumbprint '" + thumbprint + "' could not be found.");

            // TryAdd keeps an existing CustomCertificateResolver registration, so calling this
            // method twice adds no second resolver.
            builder.Services.TryAddSingleton<CustomCertificateResolver>();
            builder.Services.AddSingleton<IConfigureOptions<KeyManagementOptions>>(
                services => {
                    // Logging is optional; without an ILoggerFactory the encryptor gets
                    // NullLoggerFactory.
                    var loggerFactory = services.GetService<ILoggerFactory>() ?? NullLoggerFactory.Instance;

                    var certificateResolver = services.GetRequiredService<CustomCertificateResolver>();

                    return new ConfigureOptions<KeyManagementOptions>(
                        options => {
                            options.XmlEncryptor = new CertificateXmlEncryptor(thumbprint, certificateResolver, loggerFactory);
                        });
                });

            return builder;
        }


        /// <summary>
        /// Encrypt with plain encryption key as pass phrase
        /// </summary>
        public static IDataProtectionBuilder ProtectKeysWithEncryptionKey(this IDataProtectionBuilder builder,
                string encryptionKey)
        {
            builder.Services.Configure<XmlEncryptorOptions>(options => {
                options.EncryptionKey = encryptionKey;
            });

            builder.Services.AddSingleton<IConfigureOptions<KeyManagementOptions>>(
                svcs => new ConfigureOptions<KeyManagementOptions>(
                            options => {
                                options.XmlEncryptor = new XmlEncryptor(svcs);
                            }
                ));

            return builder;
        }


        public static IDataProtectionBuilder ProtectKeysWithEncryptionKeyFile(this IDataProtectionBuilder builder,
                string encryptionKeyFile)
        {
            // The file is read lazily, when XmlEncryptorOptions are first resolved, not when this
            // method runs. Only its first line is used, trimmed. An empty file or a read failure
            // surfaces at that point as an exception naming the file, with the cause kept as the
            // inner exception.
            builder.Services.Configure<XmlEncryptorOptions>(options => {
                try
                {
                    options.EncryptionKey =
                        (System.IO.File.ReadLines(encryptionKeyFile).FirstOrDefault()
                            ?? throw new Exception("File is empty")).Trim();
                }
                catch(Exception ex)
                {
                    throw new Exception($"Error reading encryption key from '{encryptionKeyFile}'", ex);
                }
            });

            builder.Services.AddSingleton<IConfigureOptions<KeyManagementOptions>>(
                svcs => new ConfigureOptions<KeyManagementOptions>(
                            options => {
                                options.XmlEncryptor = new XmlEncryptor(svcs);
                            }
                ));

            return builder;
        }
    }
}
