/*
 * Console command that finds a certificate from one reference argument and checks that a CMS
 * signer can be created for it. RunAsync loads the PKI SDK license from base64 configuration
 * before any PKI call. A missing argument prints the syntax and returns. The reference is matched
 * by id, thumbprint, serial, order number or subject identifier. If that fails and the reference
 * parses as hex, the bytes are retried as base64 text and then as a decimal integer. A reference
 * with no match throws. The certificate's details are printed before the signing test, and any
 * failure in that test propagates out of RunAsync.
 */
using Melsano.Psc.Api.Signatures;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Entities;
using Melsano.Pki;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Numerics;
using ToSignHashData = Melsano.Psc.Api.Signatures.ToSignHashData;
using Certificate = Melsano.Psc.Site.Entities.Certificate;
using Melsano.Spa.Engine;

namespace Melsano.Psc.Site.Commands;

[Command("test-cms-signature", "Tests CMS signature with a given certificate")]
public class TestCmsSignatureCommand : ICommand
{
	private readonly AppDbContext dbContext;
	private readonly SignatureService signatureService;
	private readonly CertificateService certificateService;
	private readonly IOptions<PkiSuiteConfig> pkiSuiteConfig;

	public TestCmsSignatureCommand(AppDbContext dbContext, SignatureService signatureService, CertificateService certificateService, IOptions<PkiSuiteConfig> pkiSuiteConfig)
	{
		this.dbContext = dbContext;
		this.signatureService = signatureService;
		this.certificateService = certificateService;
		this.pkiSuiteConfig = pkiSuiteConfig;
	}

	public async Task RunAsync(List<string> args)
	{
		PkiConfig.LoadLicense(Convert.FromBase64String(this.pkiSuiteConfig.Value.SdkLicense));

		var certRef = args.ElementAtOrDefault(0);

		if (String.IsNullOrEmpty(certRef)) {
			Console.WriteLine("Syntax: test-cms-signature <certificate id, serial number, thumbprint, order number, subject identifier or Amplia Id>");
			return;
		}
		var cert = await this.findCertificateAsync(certRef);
		// Hex fallback: "0A1B" gives bytes 0x0A,0x1B, tried first as base64 "Chs=" and then as
		// decimal "2587".
		if (cert == null && this.tryParseHexString(certRef, out var hexCertRefBytes)) {
			cert = await this.findCertificateAsync(Convert.ToBase64String(hexCertRefBytes));
			if (cert == null) {
				// Read as signed big-endian, so a leading byte of 0x80 or above gives a negative
				// number; "FF" becomes "-1".
				cert = await this.findCertificateAsync(new BigInteger(hexCertRefBytes, isUnsigned: false, isBigEndian: true).ToString());
			}
		}

		if (cert == null) {
			throw new Exception($"Certificate not found: '{certRef}'");
		}
		Console.WriteLine("Certificate found:");
		Console.WriteLine($"- Id                 : {cert.Id}");
		Console.WriteLine($"- Amplia Id          : {cert.ManagedCertificateId}");
		Console.WriteLine("- Serial number      : " + cert.SerialNumber);
		Console.WriteLine("- Thumbprint         : " + cert.Thumbprint);
		Console.WriteLine("- Order number       : " + cert.OrderNumber);
		Console.WriteLine("- Subject identifier : " + cert.SubjectIdentifier);
		Console.WriteLine("- Subject name       : " + cert.SubjectName);
		Console.WriteLine();

		Console.WriteLine("Testing CMS signature ...");
		await this.testCmsSignatureAsync(cert);

		Console.WriteLine();
		Console.WriteLine("CMS signature test successful!");
	}

	private async Task<Certificate?> findCertificateAsync(string certRef)
	{
		if (Guid.TryParse(certRef, out var certId)) {
			// A GUID may match either the local certificate id or the managed certificate id.
			return await this.dbContext.Certificates.FirstOrDefaultAsync(c => c.Id == certId || c.ManagedCertificateId == certId);
		} else {
			// Thumbprint and serial must match exactly, while order number and subject identifier
			// are compared in their DbNormalize form.
			return await this.dbContext.Certificates.FirstOrDefaultAsync(c =>
				c.Thumbprint == certRef ||
				c.SerialNumber == certRef ||
				c.NormalizedOrderNumber == certRef.DbNormalize() ||
				c.NormalizedSubjectIdentifier == certRef.DbNormalize());
		}
	}

	/// <summary>
	/// Any decoding exception counts as "not hex" and leaves bytes null.
	/// </summary>
	private bool tryParseHexString(string s, out byte[]? bytes)
	{
		try {
			bytes = PkiUtil.DecodeHexString(s);
			return true;
		} catch {
			bytes = null;
			return false;
		}
	}

	private async Task testCmsSignatureAsync(Certificate certificate)
	{
		var digestAlg = DigestAlgorithm.SHA256;
		// Hashes a fresh random GUID with SHA-256, so each run signs a different 32-byte hash.
		var toSignHash = new ToSignHashData
		{
			Id = Guid.NewGuid().ToString(),
			Alias = "test_hash",
			Hash = digestAlg.ComputeHash(Guid.NewGuid().ToByteArray()),
			HashAlgorithm = digestAlg.Oid,
			SignatureFormat = Api.SignatureFormats.Cms
		};

		// Only the policy is used; the trust arbitrator is discarded.
		var (_, policy) = await this.signatureService.GetTrustArbitratorAndPolicyAsync();
		var cert = await this.certificateService.GetPkCertificateAsync(certificate);

		// The signer itself is discarded: the test passes when creation does not throw.
		this.signatureService.CreateCmsSigner(toSignHash, cert, policy);
	}
}
