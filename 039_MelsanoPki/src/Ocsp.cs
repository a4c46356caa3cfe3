/*
 * Wraps an RFC 6960 BasicOCSPResponse from BouncyCastle, checks it against the certificate it
 * claims to cover, and adds helpers for OCSP references and request encoding. Every GetInstance
 * overload ends in the private constructor. That constructor keeps the basic response and its
 * first SingleResponse, and status, dates, certificate ID and embedded certificates are all read
 * from those two. Validate runs its checks in a fixed order: serial number, signature, issuer name
 * and key hashes, then responder authorization and the time window. It stops after any of the
 * first three fails. The signature step finds and caches the responder certificate that the
 * authorization step later reads, so the two must keep that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BC = Org.BouncyCastle;
using System.Text;
using Melsano.Pki.Stores;

namespace Melsano.Pki {

    /// <summary>
    ///
    /// <para xml:lang="pt-br">Objeto que representa o pacote de mensagem OCSP, em conformidade com o RFC 6960.</para>
    /// </summary>
    public partial class Ocsp
    {

        /// <summary>
        ///
        /// <para xml:lang="pt-br">Lista de Certificados PKI.</para>
        /// </summary>
        public List<PKCertificate> Certificates
        {
            // Decodes the embedded certificates on the first read and keeps the list, so every
            // later caller, getOcspIssuer and the embedded store included, gets this same list
            // object.
            get
            {
                if (_Certificates == null)
                {
                    _Certificates = getCertificates();
                }
                return _Certificates;
            }
        }
        List<PKCertificate> _Certificates;

        /// <summary>
        /// <para xml:lang="pt-br">SHA-1 do OCSP tbsResponseData</para>
        /// </summary>
        internal byte[] ThumbprintSHA1
        {
            get
            {
                if (_ThumbprintSHA1 == null)
                {
                    // Hashes the DER of the whole basic response that GetEncodedValue returns, and
                    // keeps the digest for later reads; GetHashCode derives its value from this
                    // digest.
                    _ThumbprintSHA1 = DigestAlgorithm.SHA1.ComputeHash(GetEncodedValue());
                }
                return _ThumbprintSHA1;
            }
        }
        byte[] _ThumbprintSHA1;

        /// <summary>
        /// <para xml:lang="pt-br">SHA-256 do OCSP tbsResponseData</para>
        /// </summary>
        internal byte[] ThumbprintSHA256
        {
            get
            {
                if (_ThumbprintSHA256 == null)
                {
                    // Same encoding as the SHA-1 thumbprint, hashed with SHA-256 and kept after
                    // the first read.
                    _ThumbprintSHA256 = DigestAlgorithm.SHA256.ComputeHash(GetEncodedValue());
                }
                return _ThumbprintSHA256;
            }
        }
        byte[] _ThumbprintSHA256;

        /// <summary>
        /// Set once by the constructor; a null argument throws there, so an existing instance
        /// always holds a response.
        /// </summary>
        private BC.Ocsp.BasicOcspResp ocspResponse;

        /// <summary>
        /// The first SingleResponse only; status, dates and CertID all come from it, so any further
        /// entries in the response are not read.
        /// </summary>
        private BC.Ocsp.SingleResp singleResponse;

        /// <summary>
        /// Written by Validate only when every check passes; a failed run leaves whatever value was
        /// there before.
        /// </summary>
        private ValidationResults _ValidationResult;

        /// <summary>
        /// Responder certificate found by getOcspIssuer. It stays null until some candidate
        /// verifies the signature, and validateIssuer reads it afterwards.
        /// </summary>
        private PKCertificate _OcspIssuer;

        #region Lazy loaded values

        private LazyLoadedValue _Sha1thumbprint;
        private LazyLoadedValue _Sha256thumbprint;
        private LazyLoadedValue _SignatureAlgorithmParameters;
        private LazyLoadedValue _SignatureValue;
        private LazyLoadedValue _CertificateStatus;

        #endregion

        #region Construtores

        private Ocsp(BC.Ocsp.BasicOcspResp ocspResponse)
        {
            // Both the null-argument exception and the IndexOutOfRangeException from an empty
            // Responses array are caught below and rethrown as one generic Exception, with the
            // first error kept as InnerException.
            try
            {
                if (ocspResponse == null)
                {
                    throw new ArgumentNullException(t.A(1625920257));
                }

                this.ocspResponse = ocspResponse;

                this.singleResponse = this.ocspResponse.Responses[0];
            }
            catch (Exception ex)
            {
                throw new Exception(t.A(1625920277), ex);
            }
        }

        /// <summary>
        /// <para xml:lang="pt-br">Retorna uma instância da classe Ocsp a partir de um array de bytes.</para>
        /// </summary>
        /// <param name="basicOcspRespContent">Os bytes do objeto OCSP.</param>
        /// <returns></returns>
        public static Ocsp Decode(byte[] basicOcspRespContent)
        {
            return GetInstance(basicOcspRespContent);
        }

        /// <summary>
        /// <para xml:lang="pt-br">Retorna uma instância da classe Ocsp a partir de um array de bytes.</para>
        /// </summary>
        /// <param name="der">Os bytes do objeto OCSP.</param>
        /// <returns></returns>
        internal static Ocsp GetInstance(byte[] der)
        {
            // Parses generic ASN.1 first and then converts it to BasicOcspResponse; malformed
            // bytes throw from BouncyCastle before the constructor runs.
            return GetInstance(BC.Asn1.Ocsp.BasicOcspResponse.GetInstance(BC.Asn1.Asn1Object.FromByteArray(der)));
        }

        internal static Ocsp GetInstance(BC.Asn1.Ocsp.BasicOcspResponse response)
        {
            var basicOcspResponse = new BC.Ocsp.BasicOcspResp(response);

            return new Ocsp(basicOcspResponse);
        }

        internal static Ocsp GetInstance(BC.Ocsp.BasicOcspResp response)
        {
            return new Ocsp(response);
        }

        internal BC.Ocsp.BasicOcspResp BasicResponse
        {
            get { return this.ocspResponse; }
        }

        internal static Ocsp GetInstance(BC.Asn1.Asn1Encodable obj)
        {
            // Only an object already typed as the ASN.1 BasicOcspResponse is accepted; any other
            // Asn1Encodable is rejected with ArgumentException.
            if (obj is BC.Asn1.Ocsp.BasicOcspResponse)
            {
                return GetInstance((BC.Asn1.Ocsp.BasicOcspResponse)obj);
            }
            throw new ArgumentException(t.A(1625920340));
        }

        #endregion

        public DateTimeOffset ThisUpdate => getThisUpdate();

        /// <summary>
        /// The next update, or null when the response gives none.
        /// </summary>
        public DateTimeOffset? NextUpdate => getNextUpdate();

        /// <summary>
        /// Requested through the lazy holder, with getCertificateStatus as the factory that reads
        /// the first SingleResponse.
        /// </summary>
        public OcspCertificateRevocationStatus CertificateStatus => _CertificateStatus.GetValue(getCertificateStatus);

        /// <summary>
        /// validateSN and validateIssuerNameAndKey compare the certificate against the serial,
        /// issuer name hash and issuer key hash in this CertID.
        /// </summary>
        internal BC.Ocsp.CertificateID CertificateId => singleResponse.GetCertID();

        /// <summary>
        /// The certificates embedded in the response.
        /// </summary>
        internal MemoryCertificateStore CertificateStore => getEmbeddedCertificateStore();

        #region Lazy loaded values getters

        /// <summary>
        /// Decodes each embedded certificate again from its DER. One that fails is logged by
        /// subject and left out, so the list can be shorter than the response's certificate set, or
        /// empty when none are embedded.
        /// </summary>
        List<PKCertificate> getCertificates()
        {
            var result = new List<PKCertificate>();
            foreach (var cert in ocspResponse.GetCerts())
            {
                try
                {
                    result.Add(PKCertificate.Decode(cert.GetEncoded()));
                }
                catch
                {
                    // ignore faulty certificates
                    Logger.Warning(t.A(1625918644), cert.SubjectDN.ToString());
                }
            }
            return result;
        }

        DateTimeOffset? getNextUpdate()
        {
            // A response without nextUpdate yields null, and validateDate then applies no upper
            // bound.
            if (singleResponse.NextUpdate == null)
            {
                return null;
            }
            // The BouncyCastle DateTime is paired with a zero offset, so it is read as UTC.
            return new DateTimeOffset(singleResponse.NextUpdate.Value, TimeSpan.Zero);
        }

        DateTimeOffset getThisUpdate()
        {
            return new DateTimeOffset(singleResponse.ThisUpdate, TimeSpan.Zero);
        }

        /// <summary>
        /// <para xml:lang="pt-br">Obtém os bytes DER do OCSP.</para>
        /// </summary>
        /// <returns></returns>
        public byte[] GetEncodedValue()
        {
            return ocspResponse.GetEncoded();
        }

        internal BC.Asn1.Asn1Encodable GetAsn1Encodable()
        {
            // Re-parses the encoded bytes, so the caller gets a new ASN.1 tree built from them
            // rather than the object held in ocspResponse.
            return BC.Asn1.Ocsp.BasicOcspResponse.GetInstance(BC.Asn1.Asn1Object.FromByteArray(GetEncodedValue()));
        }

        private OcspCertificateRevocationStatus getCertificateStatus()
        {
            if (singleResponse == null)
            {
                return null;
            }
            // BouncyCastle's raw status object, null for a good certificate, is mapped by
            // OcspCertificateRevocationStatus.
            return new OcspCertificateRevocationStatus(singleResponse.GetCertStatus());
        }

        #endregion

        internal ValidationResults Validate(Certificate certificate, CertificateValidationOptions validationOptions)
        {
            // The order matters because validateSignature fills _OcspIssuer and validateIssuer
            // then reads it. Moving validateIssuer earlier would reach it while that field is
            // still null.
            var vr = new ValidationResults();

            // The early returns keep a response for another serial, or one with a signature that
            // does not verify, from reaching the responder-chain validation.
            vr.MergeWith(validateSN(certificate));
            if (!vr.IsValid)
            {
                return vr;
            }

            vr.MergeWith(validateSignature(certificate));
            if (!vr.IsValid)
            {
                return vr;
            }

            vr.MergeWith(validateIssuerNameAndKey(certificate));
            if (!vr.IsValid)
            {
                return vr;
            }

            // validateIssuer and validateDate both run before IsValid is checked again, so one
            // result can carry errors from both.
            vr.MergeWith(validateIssuer(certificate, validationOptions));

            vr.MergeWith(validateDate(validationOptions));

            if (!vr.IsValid)
            {
                return vr;
            }

            _ValidationResult = vr;

            return vr;
        }

        #region Verificação/validação

        private ValidationResults validateSN(Certificate certificate)
        {
            var vr = new ValidationResults();

            // Both serials are first converted to BouncyCastle BigInteger byte form, so the same
            // number encodes the same way on both sides.
            if (!K.ByteArraySequenceEqual(certificate.SerialNumber.ToBCBigInteger().ToByteArray(), CertificateId.SerialNumber.ToByteArray()))
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse,
                    Language.GetString<OcspMessageKeys>(OcspMessageKeys.WrongSN)));
            }

            return vr;
        }

        private ValidationResults validateSignature(Certificate certificate)
        {
            var vr = new ValidationResults();

            // getOcspIssuer returns only a certificate whose key already verified the signature,
            // so null means no candidate did; the error message names the ResponderID.
            var issuer = getOcspIssuer(certificate);

            if (issuer == null)
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse,
                    Language.GetString<OcspMessageKeys>(OcspMessageKeys.IssuerNotFound, ocspResponse.ResponderId.id.ToAsn1Object().ToString())));
                return vr;
            }

            // The signature algorithm comes from the response's OID; the signed content is the
            // tbsResponseData bytes.
            var csp = issuer.GetSignatureCsp(SignatureAlgorithm.GetInstanceByOid(ocspResponse.SignatureAlgOid));
            var issuerIsValid = csp.VerifyData(ocspResponse.GetTbsResponseData(), ocspResponse.GetSignature());

            if (!issuerIsValid)
            {
                vr.AddError(
                    new ValidationItem(
                        ValidationItemTypes.InvalidOcspResponse, Language.GetString<OcspMessageKeys>(OcspMessageKeys.InvalidSignature)));
                return vr;
            }

            return vr;
        }

        private PKCertificate getOcspIssuer(Certificate certificate)
        {
            // The first certificate found is stored on the instance and returned on every later
            // call, whatever certificate is passed in.
            if (_OcspIssuer != null)
            {
                return _OcspIssuer;
            }

            var candidates = new List<PKCertificate>();

            // get OCSP embedded certificates before adding certificate.Issuer because this issuer may not be
            // the same that signed the OCSP response (corner case, but happened in practice)
            if (Certificates.Count == 1)
            {
                candidates.AddRange(Certificates);
                candidates.Add(certificate.Issuer);
            }
            else
            {
                candidates.Add(certificate.Issuer);
                candidates.AddRange(Certificates);
            }

            foreach (var c in candidates)
            {
                // Only RSA-keyed candidates are tried. The first whose key verifies
                // tbsResponseData against the signature wins; if none does, the field stays null.
                if (c.SubjectPublicKey is RSAPublicKey)
                {
                    var csp2 = c.GetSignatureCsp(SignatureAlgorithm.GetInstanceByOid(ocspResponse.SignatureAlgOid));
                    if (csp2.VerifyData(ocspResponse.GetTbsResponseData(), ocspResponse.GetSignature()))
                    {
                        _OcspIssuer = c;
                        break;
                    }
                }
            }

            return _OcspIssuer;
        }

        private ValidationResults validateIssuerNameAndKey(Certificate certificate)
        {
            var vr = new ValidationResults();

            // Uses the hash algorithm named in the CertID, so the recomputed values are comparable
            // with the responder's.
            var algorithm = DigestAlgorithm.GetInstanceByOid(CertificateId.HashAlgOid);
            var issuer = certificate.Issuer;
            // Recomputes the two CertID hashes from the issuer's encoded subject name and from its
            // public key data.
            var issuerNameHash = algorithm.ComputeHash(issuer.SubjectName.EncodedValue);
            var issuerKeyHash = algorithm.ComputeHash(issuer.SubjectPublicKey.GetKeyData());

            // The name is checked before the key, and only the first mismatch is reported.
            if (!K.ByteArraySequenceEqual(issuerNameHash, CertificateId.GetIssuerNameHash()))
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse, Language.GetString<OcspMessageKeys>(OcspMessageKeys.IssuerNameDoesNotMatch)));
                return vr;
            }
            if (!K.ByteArraySequenceEqual(CertificateId.GetIssuerKeyHash(), issuerKeyHash))
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse, Language.GetString<OcspMessageKeys>(OcspMessageKeys.IssuerKeyDoesNotMatch)));
                return vr;
            }

            return vr;
        }

        private ValidationResults validateDate(CertificateValidationOptions validationOptions)
        {
            var vr = new ValidationResults();
            // With no DateReference the current time is used, and the message keys below say which
            // of the two was compared.
            var dateTimeReference = validationOptions.DateReference ?? PkiTimeProvider.Now;

            // The threshold allows early responses. With a threshold of 5 minutes and thisUpdate
            // at 10:00, a reference of 9:56 gives 10:01 and passes, while 9:54 gives 9:59, which
            // is before 10:00, and fails.
            if (dateTimeReference + PkiConfig.OcspDateTimeThreshold < ThisUpdate)
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse,
                    Language.GetString<OcspMessageKeys>(validationOptions.DateReference == null ? OcspMessageKeys.CurrentDateBeforeReported : OcspMessageKeys.ReferenceDateBeforeReported, dateTimeReference)));

                return vr;
            }

            // With nextUpdate at 12:00 and a 5-minute threshold, a reference of 12:04 passes,
            // while 12:06 is past 12:05 and fails.
            if (NextUpdate != null && dateTimeReference > NextUpdate.Value + PkiConfig.OcspDateTimeThreshold)
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse,
                    Language.GetString<OcspMessageKeys>(validationOptions.DateReference == null ? OcspMessageKeys.CurrentDateExceedsNextUpdate : OcspMessageKeys.ReferenceDateExceedsNextUpdate, dateTimeReference)));
                return vr;
            }

            return vr;
        }

        /// <summary>
        /// <para xml:lang="pt-br">
        /// Verifica se o emissor validou que o respondedor OCSP é autorizado.
        /// </para>
        /// </summary>
        /// <returns></returns>
        private ValidationResults validateIssuer(Certificate certificate, CertificateValidationOptions validationOptions)
        {
            // _OcspIssuer was set by validateSignature before Validate gets here. Only a responder
            // other than the certificate's issuer, a delegated one, goes through the checks below.
            if (certificate.Issuer.Equals(_OcspIssuer))
            {
                // in this case, the validation is the same as the parent certificate
                return new ValidationResults();
            }

            var vr = new ValidationResults();

            // Builds the responder's chain from the caller's store so that its Issuer and
            // IssuerNotFound can be read.
            _OcspIssuer.TryFillChain(validationOptions.CertificateStore);

            if (_OcspIssuer.IssuerNotFound)
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.CertificateIssuerNotFound));
                return vr;
            }

            // A delegated responder must have been issued by the same CA as the certificate being
            // checked.
            if (!_OcspIssuer.Issuer.Equals(certificate.Issuer))
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse,
                    Language.GetString<OcspMessageKeys>(OcspMessageKeys.UnauthorizedResponder)));
                return vr;
            }

            // Requires the OCSP-signing extended key usage bit; other usages may be present
            // alongside it.
            if ((_OcspIssuer.ExtendedKeyUsage & ExtendedKeyUsage.OcspSigning) != ExtendedKeyUsage.OcspSigning)
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse,
                    Language.GetString<OcspMessageKeys>(OcspMessageKeys.IssuerExtKeyUsageUnauthorized)));
                return vr;
            }

            // A new options object based on the caller's, so the nocheck change below is set on it
            // rather than on the caller's instance.
            var ocspValidationOptions = new CertificateValidationOptions(validationOptions);

            X509Extension ext;
            // When the responder carries id-pkix-ocsp-nocheck, its own revocation status is not
            // checked during its validation.
            if (_OcspIssuer.Extensions.TryGet(BC.Asn1.Ocsp.OcspObjectIdentifiers.PkixOcspNocheck.Id, out ext))
            {
                ocspValidationOptions.ValidateRevocationStatus = false;
            }

            // Validates the responder with the adjusted options and nests its whole result as
            // either a passed check or an error.
            var issuerValidationResult = _OcspIssuer.Validate(ocspValidationOptions);

            if (issuerValidationResult.IsValid)
            {
                vr.AddPassedCheck(new ValidationItem(ValidationItemTypes.Success, issuerValidationResult));
            }
            else
            {
                vr.AddError(new ValidationItem(ValidationItemTypes.InvalidOcspResponse, issuerValidationResult));
            }

            return vr;
        }

        #endregion

        /// <summary>
        /// <inheritdoc />
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is Ocsp))
            {
                return false;
            }
            // Checked only after the type test, so a reference to the same instance returns true
            // without encoding anything.
            if (obj == this)
            {
                return true;
            }

            // Equality rests on the DER encodings of both responses, the same bytes GetHashCode
            // hashes, so equal responses get equal hash codes.
            return K.ByteArraySequenceEqual(GetEncodedValue(), ((Ocsp)obj).GetEncodedValue());
        }

        /// <summary>
        /// <para xml:lang="pt-br">
        /// Obtém o hashcode deste objeto.
        /// </para>
        /// </summary>
        public override int GetHashCode()
        {
            if (ocspResponse == null)
            {
                return base.GetHashCode();
            }

            // Derived from the SHA-1 digest of the full DER, kept after the first call.
            return InternalUtil.DeriveHashCodeFromByteArray(ThumbprintSHA1);
        }

        private MemoryCertificateStore getEmbeddedCertificateStore() {
            // Each read builds a new store over the embedded certificate list.
            return new MemoryCertificateStore(Certificates);
        }
    }

    /// <summary>
    /// <para xml:lang="pt-br">Descreve o status de revogação do certificado na resposta OCSP.</para>
    /// </summary>
    public class OcspCertificateRevocationStatus
    {
        internal OcspCertificateRevocationStatus(object certStatus)
        {
            // unknown
            Status = OcspCertificateStatus.Unknown;

            BC.Ocsp.RevokedStatus revoked = null;

            // BouncyCastle reports a good status as null, so null maps to Good. RevokedStatus maps
            // to Revoked, and UnknownStatus or any other object leaves Unknown.
            if (certStatus == null)
            {
                Status = OcspCertificateStatus.Good;
            }
            else if (certStatus is BC.Ocsp.RevokedStatus)
            {
                Status = OcspCertificateStatus.Revoked;
                revoked = (BC.Ocsp.RevokedStatus)certStatus;
            }
            else if (certStatus is BC.Ocsp.UnknownStatus)
            {
                Status = OcspCertificateStatus.Unknown;

            }

            // Reason and date are set only for a revoked status. The reason stays null when the
            // entry carries none, and the date is read as UTC.
            if (revoked != null)
            {
                if (revoked.HasRevocationReason)
                {
                    // The numeric reason code is cast directly, so RevocationReasons values must
                    // equal the CRL reason codes.
                    RevocationReason = (RevocationReasons)revoked.RevocationReason;
                }
                RevocationDate = new DateTimeOffset(revoked.RevocationTime, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// <para xml:lang="pt-br">Status oficial do certificado.</para>
        /// </summary>
        public OcspCertificateStatus Status { get; private set; }

        /// <summary>
        /// <para xml:lang="pt-br">
        /// Não nulo (null) se o status do certificado for
        /// <see cref="OcspCertificateStatus.Revoked"/>.
        /// Código da razão da revogação do certificado.</para>
        /// </summary>
        public RevocationReasons? RevocationReason { get; private set; }

        /// <summary>
        /// <para xml:lang="pt-br">
        /// Não nulo (null) se o status do certificado for
        /// <see cref="OcspCertificateStatus.Revoked"/>.
        /// Data/Hora da revogação do certificado.</para>
        /// </summary>
        public DateTimeOffset? RevocationDate { get; private set; }
    }

    /// <summary>
    /// <para xml:lang="pt-br">Objeto OcspReference, como definido na ESF</para>
    /// </summary>
    public class OcspReference
    {

        /// <summary>
        /// <para xml:lang="pt-br">Algoritmo de hash da resposta OCSP</para>
        /// </summary>	
        public DigestAlgorithm HashAlgorithm { get; internal set; }

        /// <summary>
        /// <para xml:lang="pt-br">Bytes do hash da resposta OCSP</para>
        /// </summary>
        public Byte[] HashValue { get; internal set; }

        /// <summary>
        /// <para xml:lang="pt-br">Data/Hora de geração da resposta OCSP</para>
        /// </summary>
        public DateTimeOffset IssuedTime { get; internal set; }

        /// <summary>
        /// <para xml:lang="pt-br">Nome do respondedor OCSP</para>
        /// </summary>
        public Name IssuerName { get; internal set; }

        /// <summary>
        /// <para xml:lang="pt-br">Identificador do certificado do respondedor OCSP</para>
        /// </summary>
        public byte[] KeyIdentifier { get; internal set; }

        internal OcspReference()
        {

        }

        internal static OcspReference GetInstance(BC.Asn1.Asn1Encodable obj)
        {
            // Accepts any encodable that OcspResponsesID.GetInstance can convert.
            return GetInstance(BC.Asn1.Esf.OcspResponsesID.GetInstance(obj));
        }

        internal static OcspReference GetInstance(BC.Asn1.Esf.OcspResponsesID ocspIdentifier)
        {
            var ocspReference = new OcspReference();

            // Hash algorithm and value identify the referenced OCSP response, and IssuedTime is
            // its producedAt.
            ocspReference.HashAlgorithm = DigestAlgorithm.GetInstanceByOid(ocspIdentifier.OcspRepHash.HashAlgorithm.Algorithm.Id);
            ocspReference.HashValue = ocspIdentifier.OcspRepHash.GetHashValue();
            ocspReference.IssuedTime = ocspIdentifier.OcspIdentifier.ProducedAt;

            // ResponderID is a CHOICE with tag 1 for byName and tag 2 for byKey. At most one of
            // IssuerName and KeyIdentifier gets set, and any other tag leaves both null.
            var respId = (BC.Asn1.DerTaggedObject)ocspIdentifier.OcspIdentifier.OcspResponderID.ToAsn1Object();

            if (respId.TagNo == 1)
            {
                ocspReference.IssuerName = Name.GetInstance(BC.Asn1.X509.X509Name.GetInstance(respId.GetObject()));
            }
            else if (respId.TagNo == 2)
            {
                ocspReference.KeyIdentifier = BC.Asn1.Asn1OctetString.GetInstance(respId.GetObject()).GetOctets();
            }

            return ocspReference;
        }


    }

    public static class OcspRequestEncoding
    {
        public static OcspRequestInfo Decode(byte[] request)
        {
            var ocspReq = new PkiOcspReq(request);

            // Keeps only each entry's CertID, in request order; the returned info holds nothing
            // else from the request.
            var reqList = ocspReq.GetRequestList().ToList();

            var info = new OcspRequestInfo
            {
                CertificateIds = reqList.ConvertAll(x => new CertificateId(x.GetCertID()))
            };

            return info;
        }

        internal static byte[] Encode(Certificate certificate, long? nonce = null)
        {
            // Wraps the single certificate in a list so that both overloads share one generation
            // path.
            return Encode(new List<Certificate> { certificate }, nonce);
        }

        internal static byte[] Encode(IEnumerable<Certificate> certificates, long? nonce = null)
        {
            var gen = new OcspRequestGenerator();

            // Adds one request entry per certificate, in enumeration order; an empty sequence adds
            // none.
            foreach (var cert in certificates) {
                gen.AddRequest(cert);
            }

            // The nonce extension is added only when a value is given.
            if (nonce != null) {
                gen.SetNonce(nonce.Value);
            }

            var request = gen.Generate();

            return request.GetDerEncoded();
        }

        internal static byte[] EncodeDummy()
        {

            var gen = new OcspRequestGenerator();
            // Built without a nonce, unlike OcspRequester's dummy request, which sets one from the
            // clock ticks.
            gen.DummyRequest();
            var request = gen.Generate();

            return request.GetDerEncoded();
        }
    }

    public class OcspRequestInfo
    {
        /// <summary>
        /// Filled by OcspRequestEncoding.Decode with one entry per request in the parsed message.
        /// </summary>
        public List<CertificateId> CertificateIds { get; set; }

    }


}
