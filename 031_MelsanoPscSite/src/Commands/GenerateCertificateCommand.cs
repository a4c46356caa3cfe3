/*
 * Creates a self-signed RSA certificate from command-line arguments and hands back its PFX, its
 * PEM-armored public certificate and its thumbprint. RunAsync checks the argument count and builds
 * a certificate request with fixed key usages. It signs the request with its own key, then either
 * writes each export to the given path or prints it through writeSection. All work is synchronous,
 * so the returned task is already complete.
 */
using Melsano.Spa.Engine.Commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Commands
{
    [Command("gen-cert", "Generates a self-signed certificate to sign OAuth tokens")]
    public class GenerateCertificateCommand : ICommand
    {
        const int KeyLength = 4096;
        const int ValidityYears = 10;
        const string ServerAuthenticationEnhancedKeyUsage = "1.3.6.1.5.5.7.3.1";
        const string ClientAuthenticationEnhancedKeyUsage = "1.3.6.1.5.5.7.3.2";
        /// <summary>
        /// These flags are added as a critical extension below, so a verifier that does not
        /// understand the extension must reject the certificate.
        /// </summary>
        const X509KeyUsageFlags KeyUsages =
            X509KeyUsageFlags.KeyEncipherment |
            X509KeyUsageFlags.DigitalSignature;

        static readonly OidCollection EnhancedKeyUsages = new OidCollection {
            new Oid(ServerAuthenticationEnhancedKeyUsage),
            new Oid(ClientAuthenticationEnhancedKeyUsage)
        };

        public Task RunAsync(List<string> args)
        {
            // Two to four arguments are accepted: the subject name and PFX password are required
            // and the two output paths are optional. One argument or five prints the syntax and
            // returns without creating anything.
            if (args.Count < 2 || args.Count > 4)
            {
                System.Console.WriteLine("Syntax: dotnet Melsano.Psc.Site.dll -- gen-cert <subject common name> <PFX file password> [<output PFX file path>] [<output CER file path>]");
                return Task.CompletedTask;
            }

            var subjectCn = args[0];
            var pfxPassword = args[1];
            // A missing path stays null, which later switches that export from a file write to
            // console output.
            var pfxFilePath = args.Count > 2 ? args[2] : null;
            var cerFilePath = args.Count > 3 ? args[3] : null;


            // Generate key
            var rsa = RSA.Create(KeyLength);

            // Build request
            var req = new CertificateRequest(
                new X500DistinguishedName("CN=" + subjectCn),
                rsa,
                HashAlgorithmName.SHA512,
                RSASignaturePadding.Pkcs1
            );
            req.CertificateExtensions.Add(new X509KeyUsageExtension(KeyUsages, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(EnhancedKeyUsages, false));
            // The subject key identifier is derived from the request's public key, so it matches
            // the RSA key generated above.
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));

            // Create certificate
            var cert = req.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(ValidityYears));

            // Export data
            var pfxData = cert.Export(X509ContentType.Pfx, pfxPassword);
            // The DER bytes are Base64-encoded with a line break every 76 characters and wrapped
            // in CERTIFICATE armor lines separated by CRLF.
            var cerString = "-----BEGIN CERTIFICATE-----\r\n" + Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END CERTIFICATE-----";

            // Save to files
            if (pfxFilePath != null)
                File.WriteAllBytes(pfxFilePath, pfxData);
            if (cerFilePath != null)
                File.WriteAllText(cerFilePath, cerString);

            // Display data
            writeSection("PFX", pfxFilePath != null ? "(saved on " + pfxFilePath + ")" : Convert.ToBase64String(pfxData));
            writeSection("Certificate", cerFilePath != null ? "(saved on " + cerFilePath + ")" : cerString);
            writeSection("Thumbprint", cert.Thumbprint);

            System.Console.WriteLine();

            return Task.CompletedTask;
        }

        void writeSection(string title, string content)
        {
            System.Console.WriteLine();
            System.Console.WriteLine("#");
            System.Console.WriteLine("# " + title);
            System.Console.WriteLine("#");
            System.Console.WriteLine(content);
        }


    }
}
