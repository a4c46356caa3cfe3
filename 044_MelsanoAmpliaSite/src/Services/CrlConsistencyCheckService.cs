/*
 * Verifies a newly produced CRL against the database and the issuing CA's certificate. CheckAsync
 * loads the CA entity and its certificate and parses the CRL with BouncyCastle. It then runs six
 * checks in a fixed order: CRL number sequence, ThisUpdate near the current time, NextUpdate after
 * ThisUpdate, issuer name, RSA signature, and revoked-entry count. Each check either logs a passed
 * message or throws CrlConsistencyCheckFailedException, so the first failure stops the rest.
 * CheckAsync completes normally only when all six pass.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using System;
using X509Extensions = Org.BouncyCastle.Asn1.X509.X509Extensions;

namespace Melsano.Amplia.Site.Services;


public class CrlConsistencyCheckService(
    ILogger<CrlConsistencyCheckService> logger,
    ICACertificateStore caCertificateStore,
    EntitiesRepository entitiesRepository,
    ITimeProvider timeProvider) : ICrlConsistencyCheckService
{
    /// <summary>
    /// ThisUpdate may be up to this much older than the current time, on top of
    /// DateEncodingTolerance.
    /// </summary>
    private static readonly TimeSpan ThisUpdateTolerance = TimeSpan.FromSeconds(5);
    /// <summary>
    /// One second of slack added to both ends of the ThisUpdate window.
    /// </summary>
    private static readonly TimeSpan DateEncodingTolerance = TimeSpan.FromSeconds(1);


    public async Task CheckAsync(Guid caId, byte[] crlContent)
    {
        var ca = await entitiesRepository.GetRequiredCAAsync(caId);
        
        byte[] caCertContent = await caCertificateStore.GetAsync(ca);
        var caCert = X509CertificateLoader.LoadCertificate(caCertContent);
        
        var crl = new X509CrlParser().ReadCrl(crlContent);
        
        // See BC's X509V2CRLGenerator.java
        
        await checkCrlNumberAsync(ca, crl);
        checkThisUpdate(crl);
        checkNextUpdate(crl);
        checkIssuer(caCert, crl);
        checkSignature(caCert, crl);
        await checkRevokedCertificatesCountAsync(ca, crl);
    }


    private async Task checkCrlNumberAsync(CA ca, X509Crl crl)
    {
        var lastCrl = await entitiesRepository.GetLastCrlAsync(ca);
        
        // The number must continue the sequence: after a stored CRL numbered 41 the next must be
        // 42, and with no stored CRL it must equal the CA's InitialCrlNumber.
        int expectedCrlNumber = lastCrl != null ? lastCrl.Number + 1 : ca.InitialCrlNumber;
        // Reads the CRL Number extension, unwraps it and parses the DER INTEGER inside, so the
        // extension is expected to be present.
        var extensionValue = crl.GetExtensionValue(X509Extensions.CrlNumber);
        var extension = X509ExtensionUtilities.FromExtensionValue(extensionValue);
        int crlNumber = DerInteger.GetInstance(extension).Value.IntValue;

        if (!crlNumber.Equals(expectedCrlNumber)) {
            throw new CrlConsistencyCheckFailedException(
                $"CRL number check failed -- expected: {expectedCrlNumber}, actual: {crlNumber}");
        }
        
        logger.LogInformation(
            "CRL number check passed -- expected: {ExpectedValue}, actual: {ActualValue}", 
            expectedCrlNumber, crlNumber);
    }
    

    private void checkThisUpdate(X509Crl crl)
    {
        var now = timeProvider.Now.ToUniversalTime();
        // The accepted window is [now-6s, now+1s]. If the time provider reads 12:00:10, ThisUpdate
        // values from 12:00:04 to 12:00:11 pass.
        var minExpected = now - ThisUpdateTolerance - DateEncodingTolerance;
        var maxExpected = now + DateEncodingTolerance;
        var actual = crl.ThisUpdate.ToUniversalTime();

        if (actual < minExpected || actual > maxExpected) {
            throw new CrlConsistencyCheckFailedException(
                $"CRL ThisUpdate field check failed -- expected: [{minExpected},{maxExpected}], actual: {actual}");
        }
        
        logger.LogInformation(
            "CRL ThisUpdate field check passed -- expected: [{MinExpectedValue},{MaxExpectedValue}], actual: {ActualValue}", 
            minExpected, maxExpected, actual);
    }


    private void checkNextUpdate(X509Crl crl)
    {
        var thisUpdate = crl.ThisUpdate.ToUniversalTime();
        // Reading Value requires the CRL to carry a NextUpdate; an absent one throws
        // InvalidOperationException here.
        var nextUpdate = crl.NextUpdate.Value.ToUniversalTime();

        // ReSharper disable once InvertIf
        if (nextUpdate <= thisUpdate) {
            throw new CrlConsistencyCheckFailedException(
                $"CRL NextUpdate field check failed -- expected: ({thisUpdate},...), actual: {nextUpdate}");
        }

        logger.LogInformation(
            "CRL NextUpdate field check passed -- expected: ({MinExpectedValue},...), actual: {ActualValue}", 
            thisUpdate, nextUpdate);
    }


    private void checkIssuer(X509Certificate2 certificate, X509Crl crl)
    {
        byte[] crlIssuerDn = certificate.SubjectName.RawData; // <-- Yes, it's the Subject
        byte[] certSubject = crl.IssuerDN.GetEncoded();       // <-- Yes, it's the Issuer

        // ReSharper disable once InvertIf
        if (!crlIssuerDn.SequenceEqual(certSubject)) {
            throw new CrlConsistencyCheckFailedException(
                $"CRL issuer DN check failed -- expected: {Util.ConvertToHexString(crlIssuerDn)}, " +
                $"actual: {Util.ConvertToHexString(certSubject)}");
        }
        
        logger.LogInformation(
            "CRL issuer DN check passed -- expected: {ExpectedValue} actual: {ActualValue}",
            Util.ConvertToHexString(crlIssuerDn), 
            Util.ConvertToHexString(certSubject));
    }


    private void checkSignature(X509Certificate2 caCert, X509Crl crl)
    {
        var signatureAlgorithmOid = crl.SigAlgOid;
        // The hash algorithm comes from the CRL's own signature algorithm OID rather than being
        // fixed.
        var signatureAlgorithm = SignatureAlgorithm.GetInstanceByOid(signatureAlgorithmOid);
        var hashAlgorithm = signatureAlgorithm.DigestAlgorithm.HashAlgorithmName;
        
        // The signature covers the DER-encoded TBSCertList, so that is what gets hashed.
        var tbsCertList = crl.GetTbsCertList();
        var hasher = Melsano.Spa.Engine.EngineUtil.CreateHashAlgorithm(hashAlgorithm);
        var tbsCertListHash = hasher.ComputeHash(tbsCertList);
        
        var publicKey = caCert.PublicKey.GetRSAPublicKey();

        var signature = crl.GetSignature();
        // Verification uses the RSA key with PKCS#1 v1.5 padding, so only CRLs signed with that
        // scheme can pass.
        var isValid = publicKey.VerifyHash(
            tbsCertListHash, signature, hashAlgorithm, RSASignaturePadding.Pkcs1);
        
        if (!isValid) {
            throw new CrlConsistencyCheckFailedException(
                "CRL signature check failed -- tbsCertListHash: " + Util.ConvertToHexString(tbsCertListHash) + 
                ", signature: " + Util.ConvertToHexString(signature));
        }
        
        logger.LogInformation(
            "CRL signature check passed -- tbsCertListHash: {TbsCertListHash}, signature: {Signature}", 
            Util.ConvertToHexString(tbsCertListHash), Util.ConvertToHexString(signature));
    }


    private async Task checkRevokedCertificatesCountAsync(CA ca, X509Crl crl)
    {
        // The expected count is the CA's certificates that WhereIsRevoked selects as of the CRL's
        // ThisUpdate, so revocations are judged at the CRL's own time, not the current time.
        int expectedCount = await entitiesRepository.Certificates
            .Where(c => c.CAId == ca.Id)
            .WhereIsRevoked(crl.ThisUpdate)
            .CountAsync();
        
        // A null collection counts as zero, so a CRL with no entries matches a CA with no revoked
        // certificates.
        int actualCount = crl.GetRevokedCertificates()?.Count ?? 0;
        
        if (actualCount != expectedCount) {
            throw new CrlConsistencyCheckFailedException(
                $"CRL revoked certificates count failed -- expected: {expectedCount}, actual: {actualCount}");
        }
        
        logger.LogInformation(
            "CRL revoked certificates count passed -- expected: {ExpectedValue}, actual: {ActualValue}", 
            expectedCount, actualCount);
    }
}
