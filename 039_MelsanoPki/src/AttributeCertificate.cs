/*
 * Decodes an RFC 5755 attribute certificate with BouncyCastle and exposes its holder, issuer,
 * attributes and extensions through the shared Certificate base. The constructor does all parsing
 * at once: it checks the license, keeps the DER re-encoding, copies each field into typed
 * properties and finally tries to fill a chain from the given store. Decode is the public entry
 * point. The PKI Brazil view is built lazily on first read, and the TBS and ASN.1 accessors hand
 * the parsed BouncyCastle structure back to base-class code.
 */
using System;
using System.Numerics;
using TorSTR = System.String;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
    using Melsano.Pki.Stores;
    using Melsano.Pki.Util.Licensing;
    using static Strings;


    /// <summary>
    /// Represents an RFC 5755 in version v2.
    /// </summary>  
    public class AttributeCertificate : Certificate
    {
     
        /// <summary>
        /// Each holder field stays null when the decoded Holder omits the matching element.
        /// </summary>
        private AttributeCertificateBaseCertificateId _HolderPKCertificate;
        private GeneralNames _HolderName;
        private Name _IssuerDN;
        private GeneralNames _IssuerName;
        private X509Attributes _Attributes;

        /// <summary>
        /// Filled on the first read of PkiBrazil and cached afterwards.
        /// </summary>
        private LazyLoadedValue<IcpBrasilAttributeCertificateFields> _PkiBrazil;

        private LazyLoadedValue _Extensions;
        private LazyLoadedValue _SignerCertificate;

        /// <summary>
        /// The parsed BouncyCastle form is kept for the signature algorithm, the TBS bytes and
        /// GetAsn1Object.
        /// </summary>
        private BC.Asn1.X509.AttributeCertificate _Asn1Certificate;

        protected internal AttributeCertificate(byte[] certContent, ICertificateStore certStore)
        {
            // The license check runs before any parsing, so unlicensed use fails even for valid
            // input.
            LicenseManager.Check(Features.Certificate);

            this._Asn1Certificate = BC.Asn1.X509.AttributeCertificate.GetInstance(InternalUtil.ToAsn1Object(certContent));
            // EncodedValue holds the DER re-encoding, not the caller's bytes, so input in another
            // valid encoding is normalized here.
            this.EncodedValue = this._Asn1Certificate.GetDerEncoded();
            if (this._Asn1Certificate.ACInfo.Holder.BaseCertificateID != null)
            {
                this.HolderPKCertificate = AttributeCertificateBaseCertificateId.GetInstance(this._Asn1Certificate.ACInfo.Holder.BaseCertificateID);
            }
            if (this._Asn1Certificate.ACInfo.Holder.EntityName != null)
            {
                this.HolderName = GeneralNames.GetInstance(this._Asn1Certificate.ACInfo.Holder.EntityName);
            }
            // Only the V2Form issuer choice is handled, and any other form fails this cast with
            // InvalidCastException.
            var issuer = (BC.Asn1.X509.V2Form)this._Asn1Certificate.ACInfo.Issuer.Issuer;
            this.IssuerName = GeneralNames.GetInstance(issuer.IssuerName);
            Name issuerDN;
            // The issuer names must include a directory name, which becomes IssuerDN. Otherwise
            // construction stops with an exception before the serial number or validity are read.
            if (!this.IssuerName.TryGetName(out issuerDN))
            {
                throw new Exception(AttributeCertificate_InvalidIssuerNameFieldMustBeDirectoryName);
            }

            this._IssuerDN = issuerDN;
            this.SerialNumber = this._Asn1Certificate.ACInfo.SerialNumber.ToNetBigInteger();
            this.ValidityStart = this._Asn1Certificate.ACInfo.AttrCertValidityPeriod.NotBeforeTime.ToDateTimeOffset();
            this.ValidityEnd = this._Asn1Certificate.ACInfo.AttrCertValidityPeriod.NotAfterTime.ToDateTimeOffset();
            this.SignatureValue = this._Asn1Certificate.SignatureValue.GetBytes();
            this.Attributes = X509Attributes.GetInstance(this._Asn1Certificate.ACInfo.Attributes);
            this.Extensions = X509Extensions.GetInstance(this._Asn1Certificate.ACInfo.Extensions);

            // Runs after all fields are set, and a null certStore from Decode is passed through
            // unchanged.
            this.TryFillChain(certStore);
        }

        /// <summary>
        ///  Gets the holder's ID, as an issuer and serial number pair of his public-key certificate.
        /// </summary>
        /// <remarks>null if the holder is defined by HolderName.</remarks>
        public AttributeCertificateBaseCertificateId HolderPKCertificate
        {
            get
            {
                return this._HolderPKCertificate;
            }
            protected set
            {
                this._HolderPKCertificate = value;
            }
        }

        /// <summary>
        ///  Gets the holder's name.
        /// </summary>
        /// <remarks>null if the holder is defined by HolderPKCertificate.</remarks>
        public GeneralNames HolderName
        {
            get
            {
                return this._HolderName;
            }
            protected set
            {
                this._HolderName = value;
            }
        }

        /// <summary>
        ///  Gets the an issuer's name.
        /// </summary>
        public GeneralNames IssuerName
        {
            get
            {
                return this._IssuerName;
            }
            protected set
            {
                this._IssuerName = value;
            }
        }

        /// <summary>
        /// Gets the collection of attribute objects carried in the attribute certificate.
        /// </summary>
        public X509Attributes Attributes
        {
            get
            {
                return this._Attributes;
            }
            protected set
            {
                this._Attributes = value;
            }
        }

        /// <summary>
        /// Gets a provider of Attribute Certificate fields specific to PKI Brazil.
        /// </summary>
        public IcpBrasilAttributeCertificateFields PkiBrazil
        {
            get
            {
                // The first read builds the PKI Brazil view from this certificate, and later reads
                // return the same cached object.
                if (!this._PkiBrazil.IsLoaded)
                {
                    this._PkiBrazil.Value = new IcpBrasilAttributeCertificateFields(this);
                }
                return this._PkiBrazil.Value;
            }
        }

        public override bool IsSelfSigned
        {
            // Always false, because an attribute certificate binds attributes to a holder and
            // carries no subject public key, so it cannot verify its own signature.
            get { return false; }
        }

        protected internal override Name IssuerDN
        {
            get
            {
                return this._IssuerDN;
            }
        }

        protected internal override byte[] GetTbsCertificateEncoded()
        {
            // Returns the DER of the AttributeCertificateInfo, the part the issuer's signature
            // covers, rather than the whole certificate.
            return this._Asn1Certificate.ACInfo.GetDerEncoded();
        }

        internal override BC.Asn1.Asn1Encodable GetAsn1Object()
        {
            return this._Asn1Certificate;
        }

        /// <summary>
        /// Decode an attribute certificate (.cer) from byte array.
        /// </summary>
        /// <param name="certContent">Attribute (.cer) as byte array</param>
        /// <param name="certStore">Certificate Store</param>
        public static AttributeCertificate Decode(byte[] certContent, ICertificateStore certStore = null)
        {
            return new AttributeCertificate(certContent, certStore);
        }


        internal override SignatureAlgorithm GetSignatureAlgorithm()
        {
            return SignatureAlgorithm.GetInstance(this._Asn1Certificate.SignatureAlgorithm);
        }


        /// <summary>
        /// Both display names take the directory name from the matching GeneralNames. The holder
        /// side reads HolderName, which is set only when the Holder carries an entity name.
        /// </summary>
        public override string SubjectDisplayName => GetHolderName();

        public override string IssuerDisplayName => GetIssuerName();

        private TorSTR GetHolderName()
        {
            return this.HolderName.GetName().DisplayName;
        }

        private TorSTR GetIssuerName()
        {
            return this.IssuerName.GetName().DisplayName;
        }

    }
}
