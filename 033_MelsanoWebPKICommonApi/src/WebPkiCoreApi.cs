/*
 * Request and response shapes for the signing operations. PDF, XML and CAdES requests share the
 * certificate, output, trust and timestamp fields of SignRequestBase. Data and hash requests
 * derive from BaseSignRequest instead, and SignHashesRequest derives from neither. The PDF, XML
 * and CAdES responses extend SignResponseBase. No type here runs logic beyond empty construction,
 * so every collection starts as null.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Melsano.Pki.Stores;
using System.Xml;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Cades;

namespace Melsano.WebPki.CommonApi
{
    public class SignRequestBase
    {
        public string Content { get; set; }
        public string FilePath { get; set; }
        public Byte[] CertificateThumbprint { get; set; }
        public FileOutputModel Output { get; set; }
        public List<TrustArbitratorModel> TrustArbitrators { get; set; }
        public bool ClearPolicyTrustArbitrators { get; set; }
        public TimestampRequesterModel TimestampRequester { get; set; }
        public RemoteDevice RemoteDevice { get; set; }
        /// <summary>
        /// The policy mappers in this document react to CertificateValidationLevels.Offline by
        /// leaving out embedded CRLs and certificates (CAdES), LTV data (PAdES) or X509Data
        /// certificates (XML).
        /// </summary>
        public CertificateValidationLevels CertificateValidationLevel { get; set; }

        public SignRequestBase()
        {
        }
    }

    public class SignPdfRequest : SignRequestBase
    {
        public PadesVisualRepresentationModel VisualRepresentation { get; set; }
        public List<PdfMarkModel> PdfMarks { get; set; }
        /// <summary>
        /// Nullable, so a value that was never sent stays distinct from an explicit false.
        /// </summary>
        public Nullable<bool> BypassMarksIfSigned { get; set; }
        public PadesPolicies Policy { get; set; }
        public String Reason { get; set; }
        public String Location { get; set; }
        public String SignerName { get; set; }
        public String CustomSignatureFieldName { get; set; }
        public Dictionary<string, string> Metadata { get; set; }
    }

    public class SignXmlRequest : SignRequestBase
    {
        public List<NamespaceModel> Namespaces { get; set; }
        public string SignatureElementId { get; set; }
        public XmlElementLocationModel SignatureElementLocation { get; set; }
        public XmlPolicies Policy { get; set; }
        public Melsano.Pki.Xml.XmlSignedEntityTypes SignerType { get; set; }
        public string SigningDescription { get; set; }
        public string ToSignElementId { get; set; }
        /// <summary>
        /// The XML target can be named by one id, a list of ids or an XPath; these are independent
        /// properties and nothing here enforces that only one is set.
        /// </summary>
        public List<string> ToSignElementsIds { get; set; }
        public string ToSignElementsXPath { get; set; }
        public XmlIdResolutionTableModel IdResolutionTable { get; set; }

        public SignXmlRequest()
        {
        }
    }

    public class SignCadesRequest : SignRequestBase
    {
        public string CmsToCosignFilePath { get; set; }
        /// <summary>
        /// The CMS to co-sign can be given as a path or as raw bytes, the same two forms Content
        /// and FilePath offer in the base class.
        /// </summary>
        public Byte[] CmsToCosignContent { get; set; }
        public CadesPolicies Policy { get; set; }
        public Boolean AutoDetectCosign { get; set; }
        public Boolean IncludeEncapsulatedContent { get; set; }
        public String SigningDescription { get; set; }

        public SignCadesRequest()
        {
        }
    }

    /// <summary>
    /// Derives from BaseSignRequest, not SignRequestBase, so it inherits none of the PDF/XML/CAdES
    /// fields from that class.
    /// </summary>
    public class SignDataRequest : BaseSignRequest
    {
        public byte[] Data { get; set; }

        public SignDataRequest()
        {
        }
    }

    /// <summary>
    /// Stands alone: it carries its own thumbprint and a list of Digest values instead of
    /// inheriting either request base.
    /// </summary>
    public class SignHashesRequest
    {
        public byte[] CertificateThumbprint { get; set; }
        public List<Digest> Hashes { get; set; }

        public SignHashesRequest()
        {
        }
    }

    public class SignHashBatchRequest : BaseSignRequest
    {
        /// <summary>
        /// Raw byte arrays, one per hash, with no per-entry algorithm field.
        /// </summary>
        public List<byte[]> Batch { get; set; }

        public SignHashBatchRequest()
        {
        }
    }

    public class SignHashRequest : BaseSignRequest
    {
        public byte[] Hash { get; set; }

        public SignHashRequest()
        {
        }
    }

    public class SignHashBatchResponse
    {
        public List<byte[]> Signatures { get; set; }

        public SignHashBatchResponse()
        {
        }
    }

    public class SignResponseBase
    {
        public SignatureInfo SignatureInfo { get; set; }
        /// <summary>
        /// IsValid sits beside the detailed results, which keep passed checks, errors and warnings
        /// in separate lists.
        /// </summary>
        public bool IsValid { get; set; }
        public ValidationResultsModel SigningCertificateValidationResults { get; set; }

        public SignResponseBase()
        {
        }
    }

    public class SignPdfResponse : SignResponseBase
    {
        /// <summary>
        /// The signed PDF's page count is the only field PDF responses add to the base.
        /// </summary>
        public int PagesCount { get; set; }

        public SignPdfResponse()
        {
        }
    }

    public class SignXmlResponse : SignResponseBase
    {
        public SignXmlResponse()
        {
        }
    }

    public class SignCadesResponse : SignResponseBase
    {
        public SignCadesResponse()
        {
        }
    }
}
