/*
 * Builds client-side certificate objects and issue results from API response models. Certificate
 * holds parameters whose concrete type is only known at run time: they are decoded from the newer
 * model, and PKI Brazil data is also copied into the obsolete PkiBrazil property.
 * Certificate<TParameters> receives parameters that the model has already typed. The two
 * issue-result classes pair the issued certificate with its key material, and
 * CertificateInformation is a read-only view of certificate details.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.CertificateFormatting;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Information about a certificate.
    /// </summary>
    public class Certificate : BaseCertificate
    {
        /// <summary>
        /// Stays null when the certificate is built from the older model, or when the newer model
        /// has no parameters.
        /// </summary>
        public CertificateParameters Parameters { get; set; }
        [Obsolete]
        public Guid RepositoryId { get; set; }
        [Obsolete("Use GetParametersAs<PkiBrazilCertificateParameters>() instead or use newer methods that return typed certificates (Certificate<PkiBrazilCertificateParameters>)")]
        public PkiBrazilCertificateFields PkiBrazil { get; set; }

        internal Certificate(CertificateModel model) :
            base(model)
        {
            // The older model may lack PKI Brazil data, and then PkiBrazil stays null.
            if (model.PkiBrazil != null)
            {
                PkiBrazil = new PkiBrazilCertificateFields(model.PkiBrazil);
            }
        }

        internal Certificate(CertificateModel2 model) :
            base(model)
        {
            if (model.Parameters != null)
            {
                // Decode turns the raw model parameters into a subclass of CertificateParameters,
                // whose runtime type the check below tests.
                Parameters = CertificateParameters.Decode(model.Parameters);

                // Fills the obsolete PkiBrazil property from the decoded parameters, so callers
                // that still read it see the same data either way.
                if(Parameters is PkiBrazilCertificateParameters pkiBrazil)
                {
                    PkiBrazil = new PkiBrazilCertificateFields(pkiBrazil);
                }
            }
        }

        /// <summary>
        /// Returns the same Parameters instance when its runtime type is TParameters or derives
        /// from it; any other type throws InvalidOperationException, with a message naming the
        /// stored format and the requested type.
        /// </summary>
        public TParameters GetParametersAs<TParameters>() where TParameters : CertificateParameters
        {
            if(Parameters is TParameters certParams)
            {
                return certParams;
            }

            throw new InvalidOperationException($"Certificate parameters of type {Parameters.Format} cannot be cast to {typeof(TParameters).FullName}");
        }
    }

    /// <summary>
    /// The model already carries parameters of TParameters, so no decode or runtime type check
    /// takes place.
    /// </summary>
    public class Certificate<TParameters> : BaseCertificate where TParameters: CertificateParameters
    {
        public TParameters Parameters { get; set; }

        internal Certificate(CertificateModel2<TParameters> model) :
            base(model)
        {
            Parameters = model.Parameters;
        }
    }

    /// <summary>
    /// Pairs the PFX bytes from the response with a Certificate built from the response's model.
    /// </summary>
    public class IssuePkcs12CertificateResult
    {
        public byte[] PfxContent { get; }
        public Certificate Certificate { get; }

        internal IssuePkcs12CertificateResult(IssuePkcs12CertificateResponse response)
        {
            PfxContent = response.PfxContent;
            Certificate = new Certificate(response.Model);
        }
    }

    /// <summary>
    /// Exposes the same issued certificate and key material in several encodings: PKCS#12, DER and
    /// PEM forms of the certificate and public key, and PKCS#8 and PKCS#1 forms of the private key.
    /// </summary>
    public class IssueSoftwareCertificateResult
    {
        public Certificate Certificate { get; }
        public byte[] Pkcs12Der { get; }
        public byte[] CertificateDer { get; }
        public string CertificatePem { get; }
        public byte[] PublicKeyDer { get; }
        public string PublicKeyPem { get; }
        public byte[] PrivateKeyPkcs8Der { get; }
        public string PrivateKeyPkcs8Pem { get; }
        public byte[] PrivateKeyPkcs1Der { get; }
        public string PrivateKeyPkcs1Pem { get; }

        internal IssueSoftwareCertificateResult(IssueSoftwareCertificateResponse response)
        {
            Certificate = new Certificate(response.Model);
            Pkcs12Der = response.Pkcs12Der;
            CertificateDer = response.CertificateDer;
            CertificatePem = response.CertificatePem;
            PublicKeyDer = response.PublicKeyDer;
            PublicKeyPem = response.PublicKeyPem;
            PrivateKeyPkcs8Der = response.PrivateKeyPkcs8Der;
            PrivateKeyPkcs8Pem = response.PrivateKeyPkcs8Pem;
            PrivateKeyPkcs1Der = response.PrivateKeyPkcs1Der;
            PrivateKeyPkcs1Pem = response.PrivateKeyPkcs1Pem;
        }
    }

    /// <summary>
    /// Private setters make these details read-only outside the constructor. Unlike
    /// BaseCertificate, SerialNumber stays as the text received.
    /// </summary>
    public class CertificateInformation
    {
        public Name SubjectName { get; private set; }
        public string EmailAddress { get; private set; }
        public Name IssuerName { get; private set; }
        public string SerialNumber { get; private set; }
        public DateTimeOffset ValidityStart { get; private set; }
        public DateTimeOffset ValidityEnd { get; private set; }
        public List<string> CrlDistributionPoints { get; private set; }
        public List<string> OcspUris { get; private set; }
        public bool IsSelfSigned { get; private set; }
        public bool IsCA { get; private set; }

        internal CertificateInformation(CertificateInfo2 model)
        {
            SubjectName = new Name(model.SubjectName);
            EmailAddress = model.EmailAddress;
            IssuerName = new Name(model.IssuerName);
            SerialNumber = model.SerialNumber;
            ValidityStart = model.ValidityStart;
            ValidityEnd = model.ValidityEnd;
            CrlDistributionPoints = model.CrlDistributionPoints;
            OcspUris = model.OcspUris;
            IsSelfSigned = model.IsSelfSigned;
            IsCA = model.IsCA;
        }
    }
}
