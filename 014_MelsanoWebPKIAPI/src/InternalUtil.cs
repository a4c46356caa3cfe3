/*
 * Extension methods that translate between the PKI library's objects and the web API's models, in
 * both directions. The ToModel overloads flatten certificates, validation results, digests, CAdES,
 * PAdES and XML signatures into models, recursing where results nest. The ToEntity methods turn
 * PAdES visual-representation and PDF-mark models into library objects. Along the way they replace
 * signer tags in text, parse CSS-style colors and normalize rotations. Images are loaded from
 * inline bytes or downloaded from an http(s) URL, and invalid or incomplete input raises
 * WebPkiException with an ErrorCodes value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melsano.Pki;
using System.Text.RegularExpressions;
using System.Net;
using Melsano.Pki.Pades;
using Melsano.Pki.Cades;
using Melsano.Pki.Xades;
using Melsano.Pki.Cms;
using System.Xml;
using Melsano.Pki.Xml;
using Melsano.Pki.Pdf;
using System.Drawing;
using System.Globalization;
using Melsano.Pki.Timestamp;

namespace Melsano.WebPKI.API
{
    static class InternalUtil
    {

        /// <summary>
        /// Copies display-oriented certificate fields into a CertificateModel, using the SHA-256
        /// thumbprint. A missing KeyUsage becomes the enum's default, so the model always holds an
        /// integer. The national sections are converted only when the certificate carries them;
        /// otherwise they stay null.
        /// </summary>
        public static CertificateModel ToModel(this PKCertificate certificate)
        {
            return new CertificateModel()
            {
                SubjectName = certificate.SubjectDisplayName,
                IssuerName = certificate.IssuerDisplayName,
                Email = certificate.EmailAddress,
                Thumbprint = certificate.ThumbprintSHA256,
                KeyUsage = (int)(certificate.KeyUsage != null ? certificate.KeyUsage : default(KeyUsage)),
                ValidityStart = certificate.ValidityStart,
                ValidityEnd = certificate.ValidityEnd,
                PkiBrazil = certificate.PkiBrazil != null ? ToModel(certificate.PkiBrazil) : null,
                PkiItaly = certificate.PkiItaly != null ? ToModel(certificate.PkiItaly) : null
            };
        }

        /// <summary>
        /// Maps ICP-Brasil fields one to one, except DateOfBirth, which is serialized with ToJSON.
        /// </summary>
        public static PkiBrazilModel ToModel(this IcpBrasilCertificateFields fields)
        {
            return new PkiBrazilModel()
            {
                CPF = fields.CPF,
                CNPJ = fields.Cnpj,
                Responsavel = fields.Responsavel,
                DateOfBirth = fields.DateOfBirth.ToJSON(),
                CertificateType = fields.CertificateType,
                IsAplicacao = fields.IsAplicacao,
                IsPessoaFisica = fields.IsPessoaFisica,
                IsPessoaJuridica = fields.IsPessoaJuridica,
                CompanyName = fields.CompanyName,
                Nis = fields.NIS,
                OabNumero = fields.OabNumero,
                OabUF = fields.OabUF,
                RgEmissor = fields.RGEmissor,
                RgEmissorUF = fields.RGEmissorUF,
                RgNumero = fields.RGNumero
            };
        }

        public static PkiItalyModel ToModel(this ItalyCertificateFields fields)
        {
            return new PkiItalyModel()
            {
                CodiceFiscale = fields.CodiceFiscale
            };
        }

        /// <summary>
        /// Converts all three lists of a ValidationResults with ConvertAll, which keeps their
        /// order. Each item goes through the ValidationItem overload, which calls back here for
        /// nested results, so the whole tree is copied.
        /// </summary>
        public static ValidationResultsModel ToModel(this ValidationResults vr)
        {
            return new ValidationResultsModel()
            {
                PassedChecks = vr.PassedChecks.ConvertAll(i => { return ToModel(i); }),
                Warnings = vr.Warnings.ConvertAll(i => { return ToModel(i); }),
                Errors = vr.Errors.ConvertAll(i => { return ToModel(i); })
            };
        }

        /// <summary>
        /// Inner results are converted only when present, which ends the recursion on leaf items.
        /// </summary>
        public static ValidationItemModel ToModel(this ValidationItem vi)
        {
            return new ValidationItemModel()
            {
                Type = vi.Type,
                Message = vi.Message,
                Detail = vi.Detail,
                InnerValidationResults = vi.InnerValidationResults != null ? ToModel(vi.InnerValidationResults) : null
            };
        }

        /// <summary>
        /// Splits the algorithm into its name and OID and keeps the raw digest bytes.
        /// </summary>
        public static DigestModel ToModel(this DigestAlgorithmAndValue digest) {
            return new DigestModel()
            {
                DigestAlgorithmName = digest.Algorithm.Name,
                DigestAlgorithmOid = digest.Algorithm.Oid,
                DigestValue = digest.Value
            };
        }

        /// <summary>
        /// Pairs an algorithm with a value so that a loose digest, such as a signer's message
        /// digest, can be converted through the DigestModel overload.
        /// </summary>
        public static DigestAlgorithmAndValue GetDigestAlgorithmAndValue(DigestAlgorithm alg, byte[] value)
        {
            return new DigestAlgorithmAndValue(alg, value);
        }

        /// <summary>
        /// Builds the library's visual representation from the model. The signer certificate is
        /// needed only to fill the text tags; the position must be present, while text and image
        /// may be absent.
        /// </summary>
        public static PadesVisualRepresentation2 ToEntity(this PadesVisualRepresentationModel model, PKCertificate signerCertificate) {
            return new PadesVisualRepresentation2()
            {
                Text = textFromModel(model.Text, signerCertificate),
                Position = visualPositionFromModel(model.Position),
                Image = imageFromModel(model.Image)
            };
        }

        /// <summary>
        /// A missing text model gives no text at all. A missing horizontal alignment falls back to
        /// centered.
        /// </summary>
        private static PadesVisualText textFromModel(PadesVisualTextModel model, PKCertificate signerCertificate)
        {
            if (model == null) {
                return null;
            }
            return new PadesVisualText() {
                FontSize = model.FontSize,
                CustomText = replaceTextTags(model.Text, signerCertificate),
                HorizontalAlign = model.HorizontalAlign != null ? 
                    model.HorizontalAlign.GetValueOrDefault() : 
                    PadesTextHorizontalAlign.Center,
                IncludeSigningTime = model.IncludeSigningTime
            };
        }

        /// <summary>
        /// Substitutes {{signerName}} and {{signerNationalId}} in the given text; any other tag is
        /// left untouched. For example, "Signed by {{signerName}}" with an ICP-Brasil Responsavel
        /// "Maria" becomes "Signed by Maria".
        /// </summary>
        private static String replaceTextTags(String text, PKCertificate signerCertificate)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Name precedence is the ICP-Brasil Responsavel, then the subject's common name, then
            // the full subject name as a string, each used only when the previous one is null or
            // empty.
            dict["signerName"] = !string.IsNullOrEmpty(signerCertificate.PkiBrazil?.Responsavel) ? 
                    signerCertificate.PkiBrazil.Responsavel :
                    !string.IsNullOrEmpty(signerCertificate.SubjectName.CommonName) ?
                        signerCertificate.SubjectName.CommonName :
                        signerCertificate.SubjectName.ToString();
            // National id precedence is the Brazilian CPF, then the Italian CodiceFiscale. With
            // neither, the tag is replaced by an empty string rather than left in the text.
            dict["signerNationalId"] = (signerCertificate.PkiBrazil?.CPF != null) ?
                    signerCertificate.PkiBrazil.CPF :
                    signerCertificate.PkiItaly?.CodiceFiscale != null ?
                        signerCertificate.PkiItaly.CodiceFiscale :
                        "";
            StringBuilder sb = new StringBuilder(text);
            foreach (KeyValuePair<string, string> kv in dict) {
                // Replace handles every occurrence of the tag, so a tag used twice is filled
                // twice.
                sb.Replace("{{" + kv.Key + "}}", kv.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Optional page optimization; when absent the result is null. A missing orientation
        /// defaults to portrait.
        /// </summary>
        private static PadesPageOptimization pageOptFromModel(PadesPageOptimizationModel model) {
            if (model == null) {
                return null;
            }
            return new PadesPageOptimization()
            {
                PaperSize = model.PaperSize,
                CustomPaperSize = model.CustomPaperSize,
                PageOrientation = model.PageOrientation != null ? model.PageOrientation.GetValueOrDefault() : Melsano.Pki.Pades.PageOrientations.Portrait
            };
        }

        /// <summary>
        /// Auto is tested before Manual, so a model that fills both gets automatic positioning.
        /// Page number, optimization and units are shared by both kinds.
        /// </summary>
        private static PadesVisualPositioning visualPositionFromModel(PadesVisualPositioningModel model) {
            if (model.Auto != null) {
                return new PadesVisualAutoPositioning() {
                    PageNumber = model.PageNumber,
                    PageOptimization = pageOptFromModel(model.PageOptimization),
                    MeasurementUnits = model.MeasurementUnits,
                    Container = model.Auto.Container,
                    SignatureRectangleSize = model.Auto.SignatureRectangleSize,
                    RowSpacing = model.Auto.RowSpacing
                };
            }
            if (model.Manual != null) {
                return new PadesVisualManualPositioning() {
                    PageNumber = model.PageNumber,
                    PageOptimization = pageOptFromModel(model.PageOptimization),
                    MeasurementUnits = model.MeasurementUnits,
                    SignatureRectangle = model.Manual
                };
            }
            // Neither positioning kind was given, so the request is rejected as a missing
            // parameter.
            throw new WebPkiException("PadesPositionModel must have either Auto or Manual fields filled", ErrorCodes.CommandParameterNotSet);
        }

        /// <summary>
        /// Loads the image bytes through resolveResource. Opacity stays null when unset, and both
        /// alignments default to centered.
        /// </summary>
        private static PadesVisualImage imageFromModel(PadesVisualImageModel model)
        {
            if (model == null) {
                return null;
            }
            String mimeType;
            byte[] resourceContent = resolveResource(model.Resource, out mimeType);
            return new PadesVisualImage()
            {
                Content = resourceContent,
                Opacity = model.Opacity != null ? (double?)model.Opacity.GetValueOrDefault() : null,
                HorizontalAlign = model.HorizontalAlign != null ? model.HorizontalAlign.GetValueOrDefault() : PadesHorizontalAlign.Center,
                VerticalAlign = model.VerticalAlign != null ? model.VerticalAlign.GetValueOrDefault() : PadesVerticalAlign.Center
            };
        }

        /// <summary>
        /// Inline content takes priority over a URL. The URL is used only when Content is null and
        /// the URL is non-empty. The MIME type is passed out exactly as supplied and is not derived
        /// from the bytes.
        /// </summary>
        private static byte[] resolveResource(ResourceContentOrReference resource, out String mimeType)
        {
            mimeType = resource.MimeType;
            if (resource.Content != null) {
                return resource.Content;
            } else if (!String.IsNullOrEmpty(resource.Url)) {
                Uri uri;
                // Relative URLs, unparsable strings and schemes other than http and https, for
                // example file, are rejected before any request is made.
                if (!Uri.TryCreate(resource.Url, UriKind.Absolute, out uri) ||
                    (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) {
                    throw new WebPkiException("The resource url must be an absolute http or https url", ErrorCodes.CommandInvalidParameter);
                }
                // Downloads synchronously. Network and HTTP failures surface as the WebClient's
                // own exceptions, not as WebPkiException.
                using (WebClient wc = new WebClient()) {
                    return wc.DownloadData(uri);
                }
            }

            throw new WebPkiException("The resource must contain either a content or a url", ErrorCodes.CommandParameterNotSet);
        }

        /// <summary>
        /// Builds a PdfMark from the model; missing or unrecognized colors turn into transparent
        /// through parseColor. Elements are converted only when the model lists any, each receiving
        /// the signer certificate for tag substitution.
        /// </summary>
        public static PdfMark ToEntity(this PdfMarkModel model, PKCertificate signerCertificate) {
            var mark = new PdfMark();
            mark.BackgroundColor = parseColor(model.BackgroundColor);
            mark.BorderColor = parseColor(model.BorderColor);
            mark.BorderWidth = model.BorderWidth;
            mark.Container = model.Container;
            mark.MeasurementUnits = model.MeasurementUnits;
            mark.PageOptimization = pageOptFromModel(model.PageOptimization);
            if (model.Elements != null) {
                mark.Elements = model.Elements.ConvertAll(e => elementFromModel(e, signerCertificate));
            }
            return mark;
        }

        /// <summary>
        /// Dispatches on ElementType to the text or image builder. Any other value is reported as
        /// an invalid parameter, naming the type in the message.
        /// </summary>
        private static PdfMarkElement elementFromModel(PdfMarkElementModel model, PKCertificate signerCertificate) {

            if (model.ElementType == PdfMarkElementType.Text) {
                return pdfTextFromModel(model, signerCertificate);

            } else if (model.ElementType == PdfMarkElementType.Image) {
                return pdfImageFromModel(model);
            }
            throw new WebPkiException("Unknown pdf mark element type " + model.ElementType.ToString(),
                ErrorCodes.CommandInvalidParameter);
        }

        /// <summary>
        /// Returns null when the element has no text sections. Each section's color defaults to
        /// black, not transparent, and its text goes through the same tag replacement as visual
        /// text.
        /// </summary>
        private static PdfMarkText pdfTextFromModel(PdfMarkElementModel model, PKCertificate signerCertificate)
        {
            if (model.TextSections == null) {
                return null;
            }
            var text = new PdfMarkText();
            text.RelativeContainer = model.RelativeContainer;
            text.Rotation = rotationFromInt(model.Rotation);
            if (text.Texts != null) {
                text.Texts.AddRange(model.TextSections.ConvertAll(t => new PdfTextSection() {
                    Color = t.Color == null ? Color.Black : parseColor(t.Color),
                    FontSize = t.FontSize,
                    Style = t.Style,
                    Text = replaceTextTags(t.Text, signerCertificate)
                }));
            }
            return text;
        }
        /// <summary>
        /// Returns null when the element has no image. The bytes come from resolveResource, and
        /// opacity defaults to 100 when unset.
        /// </summary>
        private static PdfMarkImage pdfImageFromModel(PdfMarkElementModel model)
        {
            if (model.Image == null) {
                return null;
            }
            String mimeType;
            byte[] resourceContent = resolveResource(model.Image.Resource, out mimeType);
            var image = new PdfMarkImage();
            image.RelativeContainer = model.RelativeContainer;
            image.Rotation = rotationFromInt(model.Rotation);
            image.ImageContent = resourceContent;
            image.Opacity = model.Image.Opacity != null ? model.Image.Opacity.GetValueOrDefault(): 100;
            return image;
        }

        /// <summary>
        /// Normalizes any integer angle into the range 0 to 359 and then requires a multiple of 90.
        /// For example, -90 becomes 270, 450 becomes 90, and 45 throws. The degree number itself is
        /// then cast to PdfMarkRotation.
        /// </summary>
        private static PdfMarkRotation rotationFromInt(int rotation)
        {
            rotation = rotation % 360;
            // C# remainder keeps the sign of the dividend, so negative angles need this shift to
            // land in range.
            if (rotation < 0) {
                rotation += 360;
            }
            if (rotation % 90 != 0) {
                throw new WebPkiException("Only rotations multiples of 90 degrees (0, 90, 180, 270) are allowed",
                    ErrorCodes.CommandInvalidParameter);
            }
            return (PdfMarkRotation)rotation;
        }

        /// <summary>
        /// Accepts #RRGGBB, #RGB, rgb(r,g,b) and rgba(r,g,b,a), with surrounding whitespace
        /// allowed. Null, empty and any other format give Color.Transparent rather than an error.
        /// </summary>
        private static Color parseColor(String s)
        {
            if (string.IsNullOrEmpty(s)) {
                return Color.Transparent;
            }

            // Hex forms ignore case. "#FF8000" gives red 255, green 128 and blue 0, fully opaque.
            Match m = Regex.Match(s, @"^\s*\#([A-F0-9]{2})([A-F0-9]{2})([A-F0-9]{2})\s*$", RegexOptions.IgnoreCase);
            if (m.Success) {
                return Color.FromArgb(255,
                    Convert.ToInt32(m.Groups[1].Value, 16),
                    Convert.ToInt32(m.Groups[2].Value, 16),
                    Convert.ToInt32(m.Groups[3].Value, 16));
            }

            // Short hex doubles each digit by multiplying by 17. "#F80" gives 15*17=255, 8*17=136
            // and 0*17=0.
            m = Regex.Match(s, @"^\s*#([A-F0-9])([A-F0-9])([A-F0-9])\s*$", RegexOptions.IgnoreCase);
            if (m.Success) {
                return Color.FromArgb(255,
                    Convert.ToInt32(m.Groups[1].Value, 16) * 17,
                    Convert.ToInt32(m.Groups[2].Value, 16) * 17,
                    Convert.ToInt32(m.Groups[3].Value, 16) * 17);
            }

            // The rgb and rgba patterns are case-sensitive, so "RGB(...)" falls through to
            // transparent. Components are not clamped, so a value above 255 makes Color.FromArgb
            // throw ArgumentException.
            m = Regex.Match(s, @"^\s*rgb\s*\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)\s*$");
            if (m.Success)
            {
                return Color.FromArgb(255,
                    int.Parse(m.Groups[1].Value),
                    int.Parse(m.Groups[2].Value),
                    int.Parse(m.Groups[3].Value));
            }
            // Alpha is a 0-to-1 fraction parsed with en-US rules, so the decimal point is always a
            // dot. "0.5" gives (int)(0.5*255)=127, and values above 1 exceed 255 and are rejected
            // by Color.FromArgb.
            m = Regex.Match(s, @"^\s*rgba\s*\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+(?:\.\d+)?)\s*\)\s*$");
            if (m.Success)
            {
                return Color.FromArgb(
                    (int)(double.Parse(m.Groups[4].Value, new CultureInfo("en-US")) * 255),
                    int.Parse(m.Groups[1].Value),
                    int.Parse(m.Groups[2].Value),
                    int.Parse(m.Groups[3].Value));
            }

            return Color.Transparent;
        }

        /// <summary>
        /// Only the encapsulated-content flag and type are copied; signers are not included in this
        /// model.
        /// </summary>
        public static CadesSignatureModel ToModel(this CadesSignature o)
        {
            return new CadesSignatureModel()
            {
                HasEncapsulatedContent = o.HasEncapsulatedContent,
                EncapsulatedContentType = o.EncapsulatedContentType.ToModel(),
            };
        }

        /// <summary>
        /// Converts a timestamp token's signers through the CadesSignerInfo overload. The serial
        /// number becomes a string, and the message imprint goes through the DigestModel
        /// conversion.
        /// </summary>
        public static CadesTimestampModel ToModel(this CadesTimestamp o)
        {
            return new CadesTimestampModel()
            {
                HasEncapsulatedContent = o.HasEncapsulatedContent,
                Signers = (from s in o.Signers
                           select s.ToModel()).ToList(),
                EncapsulatedContentType = o.EncapsulatedContentType.ToModel(),
                GenTime = o.GenTime,
                SerialNumber = o.TstInfo.SerialNumber.ToString(),
                MessageImprint = o.TstInfo.MessageImprint.ToModel()
            };
        }

        /// <summary>
        /// Copies the policy OID, its digest and the URI as text.
        /// </summary>
        public static SignaturePolicyIdentifierModel ToModel(this CadesSignaturePolicyInfo o)
        {
            return new SignaturePolicyIdentifierModel()
            {
                Oid = o.Oid,
                Digest = o.Digest.ToModel(),
                Uri = o.Uri.ToString()
            };
        }

        /// <summary>
        /// Builds the signer model without validation data; fillCadesSignerModel does the shared
        /// work so the PAdES path can reuse it.
        /// </summary>
        public static CadesSignerModel ToModel(this CadesSignerInfo o)
        {
            CadesSignerModel model = new CadesSignerModel();
            fillCadesSignerModel(model, o);
            return model;
        }

        /// <summary>
        /// Builds the plain signer model, then attaches the converted validation tree and its
        /// overall verdict.
        /// </summary>
        public static CadesSignerModel ToModel(this CadesSignerInfo o, ValidationResults validationResults)
        {
            CadesSignerModel model = o.ToModel();
            model.ValidationResults = validationResults.ToModel();
            model.IsValid = validationResults.IsValid;
            return model;
        }

        /// <summary>
        /// Combines the signature bytes with both the signature algorithm's and its digest
        /// algorithm's name and OID.
        /// </summary>
        static SignatureAlgorithmModel ToModel(this SignatureAlgorithm algorithm, byte[] signature)
        {
            return new SignatureAlgorithmModel()
            {
                SignatureAlgorithmName = algorithm.Name,
                SignatureAlgorithmOid = algorithm.Oid,
                SignatureValue = signature,
                DigestAlgorithmName = algorithm.DigestAlgorithm.Name,
                DigestAlgorithmOid = algorithm.DigestAlgorithm.Oid
            };
        }

        /// <summary>
        /// Fills the fields common to CAdES and PAdES signers. It is called on a freshly created
        /// model, and callers may overwrite fields afterwards.
        /// </summary>
        static void fillCadesSignerModel(CadesSignerModel model, CadesSignerInfo o)
        {
            model.MessageDigest = InternalUtil.GetDigestAlgorithmAndValue(o.DigestAlgorithm, o.MessageDigest).ToModel();
            model.Signature = o.SignatureAlgorithm.ToModel(o.SignatureValue);

            // Implicit policies are left out; only an explicitly identified policy is reported.
            model.SignaturePolicy = o.SignaturePolicy != null && !o.SignaturePolicy.IsImplicit ? o.SignaturePolicy.ToModel() : null;
            model.Certificate = o.SigningCertificate.ToModel();
            model.SigningTime = o.SigningTime;

            // Each signature timestamp is converted with the CadesTimestamp overload, which in
            // turn converts that timestamp's own signers.
            model.Timestamps = (from s in o.SignatureTimeStamps select s.ToModel()).ToList();
            // GetDateReference reports whether its time is certified. Only a certified time is
            // stored, and any exception from it leaves CertifiedDateReference unset instead of
            // failing the whole conversion.
            try
            {
                DateTimeOffset referenceTime;
                bool isCertified;
                referenceTime = o.GetDateReference(out isCertified);
                if (isCertified)
                {
                    model.CertifiedDateReference = referenceTime;
                }
            }
            catch {}
        }

        /// <summary>
        /// Maps each known CMS content type by equality to the API enum; unrecognized types are
        /// rejected as an invalid parameter with the type in the message.
        /// </summary>
        public static CmsContentTypes ToModel(this CmsContentType o)
        {
            if (o == CmsContentType.Data)
            {
                return CmsContentTypes.Data;
            }
            else if (o == CmsContentType.SignedData)
            {
                return CmsContentTypes.SignedData;
            }
            else if (o == CmsContentType.EnvelopedData)
            {
                return CmsContentTypes.EnvelopedData;
            }
            else if (o == CmsContentType.DigestedData)
            {
                return CmsContentTypes.DigestedData;
            }
            else if (o == CmsContentType.EncryptedData)
            {
                return CmsContentTypes.EncryptedData;
            }
            else if (o == CmsContentType.AuthenticatedData)
            {
                return CmsContentTypes.AuthenticatedData;
            }
            else if (o == CmsContentType.TstInfo)
            {
                return CmsContentTypes.TstInfo;
            }

            throw new WebPkiException("Unsupported CMS content type: " + o, ErrorCodes.CommandInvalidParameter);
        }

        /// <summary>
        /// Sets the PAdES-only fields, with IsTsp marking a document timestamp. The embedded CAdES
        /// signer then fills the remaining fields.
        /// </summary>
        public static PadesSignerModel ToModel(this PadesSignerInfo o)
        {
            PadesSignerModel model = new PadesSignerModel()
            {
                IsDocumentTimestamp = o.IsTsp,
                SignatureFieldName = o.SignatureFieldName
            };
            fillCadesSignerModel(model, o.Signer);
            if (o.SigningTime != null) // if the signature has a Signing Time attribute, prefer it instead of the Time Stamp
            {
                model.SigningTime = o.SigningTime;
            }
            return model;
        }

        /// <summary>
        /// Same as the plain PAdES conversion plus the validation verdict and results.
        /// </summary>
        public static PadesSignerModel ToModel(this PadesSignerInfo o, ValidationResults vr)
        {
            PadesSignerModel model = o.ToModel();
            model.IsValid = vr.IsValid;
            model.ValidationResults = vr.ToModel();
            return model;
        }

        /// <summary>
        /// Accepts a null identifier and returns null, which lets callers pass a signature's policy
        /// straight through.
        /// </summary>
        static SignaturePolicyIdentifierModel ToModel(this XmlPolicyIdentifier p)
        {
            if (p == null)
            {
                return null;
            }
            return new SignaturePolicyIdentifierModel()
            {
                Oid = p.SigPolicyId,
                Digest = p.SigPolicyHash.ToModel(),
                Uri = p.SigPolicyUri
            };
        }

        /// <summary>
        /// Records only the element's name, namespace and attributes; child nodes and text are not
        /// copied. The attribute list is always created, so it is empty rather than null when there
        /// are no attributes.
        /// </summary>
        static XmlElementModel ToModel(this XmlElement e)
        {
            XmlElementModel model = new XmlElementModel()
            {
                LocalName = e.LocalName,
                NamespaceUri = e.NamespaceURI,
            };

            model.Attributes = new List<XmlAttributeModel>();
            if (e.Attributes != null && e.Attributes.Count > 0)
            {
                for (int i = 0; i < e.Attributes.Count; i++)
                {
                    XmlAttribute a = e.Attributes[i];
                    model.Attributes.Add(new XmlAttributeModel()
                    {
                        LocalName = a.LocalName,
                        Value = a.Value,
                        NamespaceUri = a.NamespaceURI
                    });
                }
            }

            return model;
        }

        /// <summary>
        /// Validation data is optional: without a ValidationResults, ValidationResults and IsValid
        /// keep their defaults.
        /// </summary>
        public static XmlSignerModel ToModel(this XmlSignature s, ValidationResults vr=null)
        {
            // The certified date reference comes from the first signature timestamp's generation
            // time, or null when there are none. Every timestamp is then listed through the
            // CadesTimestamp conversion.
            var model = new XmlSignerModel()
            {
                SignatureElementId = s.SignatureElementId,
                SignedElement = s.SignedElement != null ? s.SignedElement.ToModel() : null,
                Type = s.SignedEntityType,
                Certificate = s.SigningCertificate.ToModel(),
                CertifiedDateReference = !s.SignatureTimestamps.Any() ? null : (DateTimeOffset?)s.SignatureTimestamps.First().EncapsulatedTimestamp.GenTime,
                Signature = s.SignatureAlgorithm.ToModel(s.SignatureValue),
                SignaturePolicy = s.PolicyIdentifier.ToModel(),
                SigningTime = s.SigningTime,
                Timestamps = s.SignatureTimestamps?.ConvertAll(t => t.EncapsulatedTimestamp.ToModel())
            };

            if (vr != null) {
                model.ValidationResults = vr.ToModel();
                model.IsValid = vr.IsValid;
            }

            return model;
        }
    }

}
