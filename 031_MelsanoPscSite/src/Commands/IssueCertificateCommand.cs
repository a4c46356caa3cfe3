/*
 * Runs one managed-certificate issuance against the Amplia certificate management service from the
 * console and stores the result. RunAsync loads the PKI license, starts an issue with the order
 * number and secrets, and shows the PIN policy. It then generates the key under the chosen PIN and
 * computes a TOTP from the OTP client the service returns. Next it completes the issue and
 * persists the result through CertificateRepository. The session from the start call threads
 * through key generation and completion, and completion needs the OTP client that key generation
 * returns, so the calls must run in this order.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Pki;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;
using OtpNet;

namespace Melsano.Psc.Site.Commands
{
    [Command("issue-cert", "Issues an Amplia managed certificate given an issue secret")]
    public class IssueCertificateCommand : ICommand
    {
        private readonly IAmpliaCertificateManagementService certificateManagementService;
        private readonly CertificateRepository certificateRepository;
        private readonly IOptions<PkiSuiteConfig> pkiSuiteConfig;

        public IssueCertificateCommand(IAmpliaCertificateManagementService certificateManagementService,
                                       CertificateRepository certificateRepository,
                                       IOptions<PkiSuiteConfig> pkiSuiteConfig)
        {
            this.certificateManagementService = certificateManagementService;
            this.certificateRepository = certificateRepository;
            this.pkiSuiteConfig = pkiSuiteConfig;
        }

        public async Task RunAsync(List<string> args)
        {
            // This runs before any service call; the configured license must be valid Base64, or
            // Convert.FromBase64String throws a FormatException.
            PkiConfig.LoadLicense(Convert.FromBase64String(pkiSuiteConfig.Value.SdkLicense));

            // ElementAtOrDefault yields null for absent positions, so any trailing argument may be
            // omitted.
            string? orderNumber = args.ElementAtOrDefault(0);
            string? issueSecret = args.ElementAtOrDefault(1);
            string? additionalIssueSecret = args.ElementAtOrDefault(2);
            string? certificatePin = args.ElementAtOrDefault(3);

            if (string.IsNullOrEmpty(orderNumber) || string.IsNullOrEmpty(issueSecret))
            {
                Console.WriteLine("Syntax: issue-cert <order number> <issue secret> [<additional issue secret>] [<pin>]");
                return;
            }

            Console.WriteLine("Starting issue...");
            // The additional secret is passed through even when null; a response with Success
            // false aborts the command with its failure reason.
            var startIssueResponse = await this.certificateManagementService.StartIssueAsync(orderNumber, issueSecret, additionalIssueSecret);
            if (!startIssueResponse.Success)
            {
                throw new Exception($"Cannot start issue. Failure reason: {startIssueResponse.Failure}");
            }
            Console.WriteLine("");
            Console.WriteLine("Pin Policy Requirements: ");
            Console.WriteLine("");
            Console.WriteLine($"Min Length: {startIssueResponse.PinPolicy!.MinLength}");
            Console.WriteLine($"Max Length: {startIssueResponse.PinPolicy!.MaxLength}");
            Console.WriteLine($"Min Lowercase: {startIssueResponse.PinPolicy!.MinLowercaseLetters}");
            Console.WriteLine($"Min Uppercase: {startIssueResponse.PinPolicy!.MinUppercaseLetters}");
            Console.WriteLine($"Min Digits: {startIssueResponse.PinPolicy!.MinDigits}");
            Console.WriteLine($"Min Special: {startIssueResponse.PinPolicy!.MinSpecialCaracters}");
            Console.WriteLine("");

            var issueSession = startIssueResponse.Session;

            // Ask PIN if not provided
            if (string.IsNullOrEmpty(certificatePin))
            {
                // Whatever line the user types, including an empty one, becomes the PIN; it is not
                // checked here against the policy printed above.
                certificatePin = getStringFromCommandLine("Enter the desired PIN (pay attention to the policy requirements):");
            }

            // Generate key and OTP client
            Console.WriteLine("Generating key...");

            var genKeyRes = await this.certificateManagementService.GenerateKeyAsync(issueSession, certificatePin);

            // Generate OTP
            Console.WriteLine("Getting OTP value...");

            var client = genKeyRes.GeneratedOtpClient;
            // The TOTP generator is rebuilt from the service's parameters: seed, step length,
            // digest and code size, with the digest mapped by convertToOtpHashMode.
            var otpClient = new Totp(client.Seed, client.StepSeconds, convertToOtpHashMode(client.DigestAlgorithm), client.CodeSize);

            // The code is computed for the time the service reported, not the local clock, so the
            // step counter matches the service's. Example: with 30-second steps, Unix time 90
            // falls in step 3.
            var otp = otpClient.ComputeTotp(client.CurrentDate.UtcDateTime);

            // Complete issue (generate/store certificate keys, get signing certificate, CA chain, CRLs, etc.)
            Console.WriteLine("Completing issue...");

            ManagedCertificate managedCert = await this.certificateManagementService.CompleteIssueAsync(
                issueSession,
                client.Id,
                otp,
                PinOrPuk.FromPin(certificatePin));

            Console.WriteLine("Subject: " + managedCert.SubjectDisplayName);
            Console.WriteLine("Identifier: " + managedCert.SubjectIdentifier);

            // Persist certificate data
            Console.WriteLine("Persisting...");

            // The order number is stored alongside the managed certificate; the returned record
            // supplies the local id and thumbprint printed next.
            var mc = await this.certificateRepository.CreateAsync(managedCert, orderNumber);

            Console.WriteLine($"CertificateId: {mc.Id}");
            Console.WriteLine("Thumbprint: " + mc.Thumbprint);
            Console.WriteLine("Done.");
            Console.WriteLine("");
            Console.WriteLine("Save the information below to use the certificate:");
            Console.WriteLine("");
            Console.WriteLine("Order number: " + orderNumber);
            Console.WriteLine($"Managed Certificate Id: {managedCert.Id}");
            Console.WriteLine("Certificate Pin: " + certificatePin);
            Console.WriteLine("Generated Puk: " + genKeyRes.GeneratedPuk);
            Console.WriteLine($"Otp Client Id: {client.Id}");
            Console.WriteLine("Otp Client Seed: " + client.SeedBase32);
            Console.WriteLine($"Otp Client Code Size: {client.CodeSize}");
            Console.WriteLine($"Otp Client Step Seconds: {client.StepSeconds}");
            Console.WriteLine($"Otp Client Digest Algorithm: {client.DigestAlgorithm}");
        }

        private string getStringFromCommandLine(string messasge)
        {
            Console.WriteLine(messasge);
            return Console.ReadLine()!;
        }

        /// <summary>
        /// Maps the three supported digests one to one. Any other value throws, which aborts the
        /// command after the key has already been generated.
        /// </summary>
        private OtpHashMode convertToOtpHashMode(DigestAlgorithms digestAlgorithm)
        {
            switch (digestAlgorithm)
            {
                case DigestAlgorithms.Sha1: return OtpHashMode.Sha1;
                case DigestAlgorithms.Sha256: return OtpHashMode.Sha256;
                case DigestAlgorithms.Sha512: return OtpHashMode.Sha512;
            }
            throw new Exception($"Digest Algorithm not supported: {digestAlgorithm}");
        }
    }
}
