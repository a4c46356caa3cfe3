using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Pki.Util;
using BCX509 = Org.BouncyCastle.Asn1.X509;
using BCOcsp = Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using Melsano.Pki.Util.Licensing;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
	/// <summary>
	/// Class that holds the data for a single response entry in the OCSP response
	/// </summary>
	internal class OcspResponseEntry
	{
        /// <summary>
        /// Gets or sets certificate id
        /// </summary>
        internal CertificateId CertificateId { get; set; }

        /// <summary>
        /// Gets or sets status of the certificate
        /// </summary>
        internal OcspCertificateStatus Status { get; set; }

        /// <summary>
        /// Gets or sets Revocation Reason
        /// </summary>
        internal RevocationReasons RevocationReason { get; set; }

        /// <summary>
        /// Gets or sets Revocation Date
        /// </summary>
        internal Nullable<DateTimeOffset> RevocationDate { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="certificateId">Certificate id of this entry</param>
        /// <param name="status">Status of this entry</param>
        /// <param name="revocationDate">Revocation date</param>
        /// <param name="revocationReason">Revocation reason</param>
        public OcspResponseEntry(
            CertificateId certificateId, 
            OcspCertificateStatus status,
            Nullable<DateTimeOffset> revocationDate = null,
            RevocationReasons revocationReason = RevocationReasons.Unspecified
            )
        {
            // The certificate id is required because genTbsResponseDataEncoded calls GetAsn1 on it
            // for every entry.
            if (certificateId == null)
            {
                throw new ArgumentNullException("id" + Strings.NotAllowedBeNull);
            }
            
            // A revoked entry must carry a date, because ToAsn1 reads RevocationDate.Value for
            // revoked entries. Good and unknown entries may leave it null.
            if (status == OcspCertificateStatus.Revoked && (!revocationDate.HasValue))
            {
                    throw new Exception("Data de revogação não informada");
            }
            
            // The reason is stored for every status, but ToAsn1 only writes it into the revoked
            // form.
            this.CertificateId = certificateId;
            this.Status = status;
            this.RevocationReason = revocationReason;
            this.RevocationDate = revocationDate;
        }

		/// <summary>
		/// Builds a BouncyCastle status structure for a given status of Pki
		/// </summary>
		/// <returns>The ASN1 encodeable corresponding the given OcspCertificateStatus</returns>
		public BCOcsp.CertStatus ToAsn1()
		{
			// Turns the status into a CertStatus choice. Good uses the empty constructor, unknown
			// carries a null value, and revoked carries the date and reason.
			if (Status == OcspCertificateStatus.Good)
			{
				return new CertStatus();
			}
			else if (Status == OcspCertificateStatus.Unknown)
			{
				// The enum value is cast straight to the choice tag, so the numbers in
				// OcspCertificateStatus must match the tags used in the response format.
				return new CertStatus((int)Status, DerNull.Instance);
			}
			else if (Status == OcspCertificateStatus.Revoked)
			{
				// The revocation time is converted to UTC, because a generalized time is written
				// here without an offset. For example, 10:00 at -03:00 becomes 13:00Z.
				RevokedInfo info = new RevokedInfo(
					new DerGeneralizedTime(RevocationDate.Value.UtcDateTime),
					new CrlReason((int)RevocationReason)
				);
				// The revocation reason is likewise cast straight to its CRL reason code, so the
				// RevocationReasons values must match those codes.
				return new CertStatus((int)Status, info);
			}
			else
			{
				// This is only reached if the enum gains a value that is not handled above.
				throw new Exception("Status de certificado OCSP inválido: " + Status.ToString());
			}
		}
	}

    /// <summary>
    /// OCSP response generator.
    /// </summary>
    public class OcspResponseGenerator
    {
        /// <summary>
        /// A new generator starts as Successful. Any other status makes Generate return an unsigned
        /// response with no body.
        /// </summary>
        private OcspStatus ResponseStatus;
        /// <summary>
        /// This is null when only the issuer certificate is set. In that case the signature must
        /// come from SetPrecomputedSignature.
        /// </summary>
        private PKCertificateWithKey SigningCredentials;
        private PKCertificate IssuerCertificate;
        private List<OcspResponseEntry> Entries;
        private DateTimeOffset ThisUpdate;
        private DateTimeOffset NextUpdate;
        private SignatureAlgorithm SignatureAlgAndValue;
        private InclusionLevel IssuerCertificateInclusion;
        /// <summary>
        /// Once set, this is never rebuilt: genTbsResponseDataEncoded returns early. Changes to
        /// entries or times made after the first GenerateToSignBytes or Generate call are ignored.
        /// </summary>
        private byte[] TbsResponseDataEncoded;
        /// <summary>
        /// When this is null, Generate signs with SigningCredentials. When it is set, the bytes are
        /// used as they stand.
        /// </summary>
        private byte[] Signature;

        /// <summary>
        /// Initializes an OCSP response generator.
        /// </summary>
        public OcspResponseGenerator()
        {
            // The licence is checked both here and again in verifyParameters before any encoding
            // is done.
            LicenseManager.Check(Features.CA);
            ResponseStatus = OcspStatus.Successful;
            Entries = new List<OcspResponseEntry>();
        }

        /// <summary>
        /// Sets the response status for this response.
        /// </summary>
        /// <param name="status">The response status</param>
        public void SetResponseStatus(OcspStatus status)
        {
            ResponseStatus = status;
        }
        /// <summary>
        /// Sets the thisUpdate for this response.
        /// </summary>
        /// <param name="thisUpdate">The thisUpdate value for this response</param>
        public void SetThisUpdate(DateTimeOffset thisUpdate)
        {
            ThisUpdate = thisUpdate;
        }

        /// <summary>
        /// Sets the nextUpdate for this response.
        /// </summary>
        /// <param name="nextUpdate">The nextUpdate value for this response</param>
        public void SetNextUpdate(DateTimeOffset nextUpdate)
        {
            NextUpdate = nextUpdate;
        }

        /// <summary>
        /// Sets the thisUpdate and nextUpdate for this response.
        /// </summary>
        /// <param name="timeToNextUpdate">The time from now to return on the nextUpdate</param>
        public void SetThisAndNextUpdateFromNow(TimeSpan timeToNextUpdate)
        {
            // thisUpdate comes from PkiTimeProvider, so tests can control it. nextUpdate is that
            // time plus the span; for example, 12:00 plus 4 hours gives 16:00.
            ThisUpdate = PkiTimeProvider.Now;
            NextUpdate = ThisUpdate + timeToNextUpdate;
        }

        /// <summary>
        /// Sets the signature algorithm for this response.
        /// </summary>
        /// <param name="signatureAlg">Signature algorithm</param>
        public void SetSignatureAlgorithm(SignatureAlgorithm signatureAlg)
        {
            SignatureAlgAndValue = signatureAlg;
        }

		/// <summary>
		/// Sets the issuer certificate and its key, used to sign the OCSP response.
		/// </summary>
		/// <param name="issuerWithKey">The issuer certificate</param>
		public void SetIssuer(PKCertificateWithKey issuerWithKey)
		{
			// The certificate is taken from the credentials, so a null argument throws here rather
			// than later.
			SigningCredentials = issuerWithKey;
			IssuerCertificate = issuerWithKey.Certificate;
		}

		/// <summary>
		/// Sets the issuer certificate for the OCSP response.
		/// Use this when the signature is computed separately
		/// </summary>
		/// <param name="issuer">The issuer certificate</param>
		public void SetIssuer(PKCertificate issuer)
		{
			// This overload leaves SigningCredentials untouched. When SigningCredentials is null,
			// Generate needs a precomputed signature and tbs bytes.
			IssuerCertificate = issuer;
		}

        /// <summary>
        /// Set which certificates will be included in final OCSP Response Object
        /// </summary>
        /// <param name="inclusionLevel">Inclusion level to be included</param>
        public void SetIssuerCertificateInclusion(InclusionLevel inclusionLevel)
        {
            IssuerCertificateInclusion = inclusionLevel;
        }

        /// <summary>
        /// Sets a precomputed signature that will be used when generating, allowing
        /// computing the signature separately from the response generation.
        /// </summary>
        /// <param name="signature">The signature</param>
        /// <param name="transferData">The transfer data</param>
        public void SetPrecomputedSignature(byte[] signature, byte[] transferData)
        {
            // The transfer data carries the exact tbs bytes that were signed elsewhere, so it must
            // come from GenerateToSignBytes on the same response.
            if (transferData == null)
            {
                throw new ArgumentNullException("transferData, do gerador de OCSP" + Strings.NotAllowedBeNull);
            }

            RevocationArtifactTransferData ocspData = RevocationArtifactTransferData.GetInstance(transferData);
            // The tbs bytes, algorithm and issuer are replaced with the ones from the transfer
            // data. This keeps the signature matching what it was computed over, whatever was set
            // on this instance before.
            TbsResponseDataEncoded = ocspData.TbsData;
            SignatureAlgAndValue = ocspData.SignatureAlg;
            // The signature is checked for null only after the tbs bytes and algorithm have
            // already been overwritten.
            Signature = signature ?? throw new ArgumentNullException("assinatura de OCSP" + Strings.NotAllowedBeNull);
            IssuerCertificate = ocspData.IssuerCertificate;
        }

		/// <summary>
		/// AddOcspResponseEntry to responseGenerator for ocsp containing good status
		/// </summary>
		/// <param name="certificateId">Certificate id of this entry</param>
		public void AddGoodStatusResponseEntry(
			CertificateId certificateId)
		{
			// Entries are written in the order they were added. Duplicate ids are not filtered
			// out.
			Entries.Add(new OcspResponseEntry(
				certificateId, 
				OcspCertificateStatus.Good));
		}

		/// <summary>
		/// AddOcspResponseEntry to responseGenerator for ocsp containing unknown status
		/// </summary>
		/// <param name="certificateId">Certificate id of this entry</param>
		public void AddUnknownStatusResponseEntry(
			CertificateId certificateId)
		{
			Entries.Add(new OcspResponseEntry(
				certificateId, 
				OcspCertificateStatus.Unknown));
		}

		/// <summary>
		/// AddOcspResponseEntry to responseGenerator for ocsp containing revoked status
		/// </summary>
		/// <param name="certificateId">Certificate id of this entry</param>
		/// <param name="revocationDate">Revocation date</param>
		/// <param name="revocationReason">Revocation reason</param>
		public void AddRevokedStatusResponseEntry(
			CertificateId certificateId,
			DateTimeOffset revocationDate,
			RevocationReasons revocationReason)
		{
			Entries.Add(new OcspResponseEntry(
				certificateId, 
				OcspCertificateStatus.Revoked,
				revocationDate,
				revocationReason));
		}

        /// <summary>
        /// Generates the bytes to sign. This could be used with transfer purposes
        /// when it is desirable to compute the signature in a different process or tier,
        /// or in a remote machine.
        /// </summary>
        /// <param name="transferData">Where to return the transfer data</param>
        /// <returns>The bytes to sign</returns>
        public byte[] GenerateToSignBytes(out byte[] transferData)
        {
            // Passing onGenerate false lets this run without credentials or a signature. Only the
            // issuer and a matching algorithm are needed.
            verifyParameters();

            // This freezes the tbs bytes on this instance. A later Generate on the same object
            // reuses them instead of rebuilding.
            genTbsResponseDataEncoded();

            // The issuer, tbs bytes and algorithm travel together, so the signing side can hand
            // them back through SetPrecomputedSignature unchanged.
            var ocspData = new RevocationArtifactTransferData(IssuerCertificate, TbsResponseDataEncoded, SignatureAlgAndValue);
            transferData = ocspData.Encode();

            // These are the raw DER bytes of ResponseData. The caller signs them with the digest
            // of SignatureAlgAndValue.
            return TbsResponseDataEncoded;
        }

        /// <summary>
        /// Generates the OCSP response.
        /// </summary>
        /// <returns>The OCSP response generated</returns>
        public byte[] Generate()
        {
            // A non-successful status is returned before verifyParameters runs. No issuer,
            // algorithm or entries are required in that case.
            if (ResponseStatus != OcspStatus.Successful)
            {
                // return a simple OCSP response (that failed) before anything because this doesn't need any signature at all
                var responseStatus = new OcspResponseStatus((int)ResponseStatus);
                var ocspResponse = new BCOcsp.OcspResponse(responseStatus, null);
                return new BC.Ocsp.OcspResp(ocspResponse).GetEncoded();
            }

            // Parameters are verified only after the status check, because unsigned error
            // responses need none of them.
            verifyParameters(true);

            // When SetPrecomputedSignature has been called, these bytes come from the transfer
            // data and must not be rebuilt, or the signature would no longer match.
            if (TbsResponseDataEncoded == null)
            {
                // tbsResponseData was not computed yet
                genTbsResponseDataEncoded();
            }

            // Signing happens here only when no precomputed signature was supplied.
            // verifyParameters has already ensured that SigningCredentials exists in that case.
            if (Signature == null)
            {
                // sign with the digest algorithm of our signature algorithm
                Signature = SigningCredentials.GetSignatureCsp(SignatureAlgAndValue.DigestAlgorithm).SignData(TbsResponseDataEncoded);
            }

            // generate the certs sequence that could be null
            Asn1Sequence certificateSequence = getCertificatesSequence();

            // get our BasicOCSPResponse object from the encoded form of our ResponseData
            var basicResponseObject = new BC.Ocsp.BasicOcspResp(new BCOcsp.BasicOcspResponse(
                BCOcsp.ResponseData.GetInstance(InternalUtil.ToAsn1Object(TbsResponseDataEncoded)), SignatureAlgAndValue.GetAsn1(), new DerBitString(Signature), certificateSequence));

            // get the DER of that
            var basicResponseDer = new DerOctetString(basicResponseObject.GetEncoded());

            // finally build our OCSPResponse
            var responseBytes = new ResponseBytes(OcspObjectIdentifiers.PkixOcspBasic, basicResponseDer);

            // The status here is always Successful, because other statuses returned earlier.
            var responseStatus2 = new OcspResponseStatus((int)ResponseStatus);
            var ocspResponse2 = new BCOcsp.OcspResponse(
                responseStatus2,
                responseBytes
            );

            // ok, we are done building the response object(!)
            return new BC.Ocsp.OcspResp(ocspResponse2).GetEncoded();
        }

        /// <summary>
        /// Generate a sequence containing certificates requested on <see cref="SetIssuerCertificateInclusion"/>
        /// </summary>
        /// <returns>Certificates sequence that will be include in final OCSP</returns>
        private Asn1Sequence getCertificatesSequence()
        {
            // The result stays null for InclusionLevel.None and when the switch throws. A null
            // sequence leaves the certs field out of BasicOcspResponse.
            DerSequence sequence = null;
            try
            {
                switch (IssuerCertificateInclusion)
                {
                    case InclusionLevel.SigningCertificateOnly:
                        // SigningCertificateOnly places the issuer certificate alone into the
                        // certs field.
                        sequence = new DerSequence(IssuerCertificate.GetAsn1Object());
                        break;

                    case InclusionLevel.CertificateAuthoritiesOnly:
                        // CertificateAuthoritiesOnly keeps only the chain members marked as CA, in
                        // the chain's own order.
                        sequence = new DerSequence(IssuerCertificate.GetCertificateChain().Where(c => c.IsCA).Select(c => c.GetAsn1Object()).ToArray());
                        break;

                    case InclusionLevel.WholeChain:
                        sequence = new DerSequence(IssuerCertificate.GetCertificateChain().Select(c => c.GetAsn1Object()).ToArray());
                        break;

                    case InclusionLevel.None:
                        // nothing to do
                        break;
                }
            }
            catch
            {
                // nothing to do
            }

            // The caller gets either the chosen certificates or null, never an exception from this
            // method.
            return sequence;
        }

        /// <summary>
        /// Computes the DER encoded structure that is signed as the OCSPResponse.
        /// </summary>
        private void genTbsResponseDataEncoded()
		{
			// This guard keeps tbs bytes supplied by SetPrecomputedSignature or an earlier call
			// from being replaced.
			if (TbsResponseDataEncoded != null)
			{
				return;
			}

            // thisUpdate is used as the thisUpdate of every single response. An unset value
            // encodes DateTimeOffset's default.
            DerGeneralizedTime producedAt = new DerGeneralizedTime(ThisUpdate.UtcDateTime);
            DerGeneralizedTime nextUpdate = NextUpdate == default(DateTimeOffset) ? null : new DerGeneralizedTime(NextUpdate.UtcDateTime);
            // producedAt is taken from the system clock at build time, not from PkiTimeProvider.
            DerGeneralizedTime responseTime = new DerGeneralizedTime(DateTimeOffset.UtcNow.UtcDateTime);
            Asn1EncodableVector responseEntries = new Asn1EncodableVector();
            // With no entries, an empty responses sequence is encoded.
            foreach (OcspResponseEntry entry in Entries)
            {
                // The final null means no per-entry extensions are written.
                SingleResponse singleResponse = new SingleResponse(
                    entry.CertificateId.GetAsn1(),
                    entry.ToAsn1(),
                    producedAt,
                    nextUpdate,
                    null
                );
                responseEntries.Add(singleResponse);
            }

            // The responder id is built from the issuer's public key, so it identifies the
            // responder by key hash rather than by name.
            ResponseData tbsData = new ResponseData(new BC.Ocsp.RespID(
                new BC.X509.X509Certificate((BCX509.X509CertificateStructure)IssuerCertificate.GetAsn1Object())
                    .GetPublicKey()).ToAsn1Object(),
                responseTime,
                new DerSequence(responseEntries),
                null
            );

            // DER encoding is used so the signed bytes are reproducible when they are parsed back
            // in Generate.
            TbsResponseDataEncoded = tbsData.GetDerEncoded();
        }

        /// <summary>
        /// Checks if this instance possesses all needed properties to generate a valid OCSP response,
        /// throwing if any of them is missing.
        /// </summary>
        private void verifyParameters(bool onGenerate = false)
        {
            // this is valid for generation and for just computing the tbs data
            LicenseManager.Check(Features.CA);

            // Either source is enough for the issuer certificate, since SetIssuer with credentials
            // fills both.
            if (SigningCredentials == null && IssuerCertificate == null)
            {
                throw new InvalidOperationException("SigningCredentials ou IssuerCertificate " + Strings.MustBeSet);
            }
            if (SignatureAlgAndValue == null)
            {
                throw new InvalidOperationException("SignatureAlgAndValue " + Strings.MustBeSet);
            }
            // The signature algorithm's key algorithm must match the issuer key. For example, an
            // RSA issuer needs an RSA-based signature algorithm.
            if (SignatureAlgAndValue.PKAlgorithm != IssuerCertificate.SubjectPKAlgorithm)
            {
                throw new InvalidOperationException("SignatureAlgAndValue " + Strings.MustBeSet + " para um algoritmo compatível com o certificado do emissor");
            }
            // Only Generate enforces this. GenerateToSignBytes may run with nothing but an issuer
            // certificate.
            if (onGenerate && SigningCredentials == null)
            {
                // without signing credentials, the signature must have been precomputed
                bool precomputed = Signature != null && TbsResponseDataEncoded != null;
                if (!precomputed)
                {
                    throw new InvalidOperationException("IssuerCertificate should be set filled");
                }
            }
        }
    }    
}
