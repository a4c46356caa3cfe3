/*
 * Converts between the signing library's objects and the API's serializable models, in both
 * directions. Outbound, it flattens certificates, CAdES, PAdES and XML signatures, timestamps,
 * validation results and HTTP responses into model objects. CAdES and PAdES signers both go
 * through fillCadesSignerModel, so they share one set of signer fields. Inbound, it turns visual
 * representation and PDF mark models into library entities: positions, colors and rotations are
 * parsed and checked, image bytes are taken inline or downloaded, and text has signer tags filled
 * in from the signing certificate. Missing or invalid parameters raise WebPkiException with a
 * command error code, and small helpers cover XML node lists, file names, snake case and
 * big-endian integers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using Melsano.Pki;
using Melsano.Pki.Asn1;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Pki.Xml;

using Newtonsoft.Json;

namespace Melsano.WebPki.CommonApi {

    /// <summary>
    /// Holds no state; every method builds new objects from its arguments.
    /// </summary>
    public static class Extensions {

        /// <summary>
        /// Serializes any object to compact JSON, with no indentation, using the shared settings in
        /// CommonUtil so every caller gets the same formatting rules.
        /// </summary>
        public static string ToJson(this object o) {
            return JsonConvert.SerializeObject(o, Newtonsoft.Json.Formatting.None, CommonUtil.JsonSerializerSettings);
        }

        /// <summary>
        /// The two flags are not read from the certificate; they are copied as the caller passes
        /// them. A missing KeyUsage becomes KeyUsage.None and so 0, while a missing extended key
        /// usage stays null. Each country block is mapped only when the certificate carries it and
        /// is null otherwise. The thumbprint is the SHA-256 one.
        /// </summary>
        public static CertificateModel ToModel(this PKCertificate certificate, bool canRemove = false, bool isRemote = false) {
            return new CertificateModel {
                SubjectName = certificate.SubjectDisplayName,
                SubjectDN = certificate.SubjectName.ToString(true),
                IssuerName = certificate.IssuerDisplayName,
                IssuerDN = certificate.IssuerName.ToString(true),
                Email = certificate.EmailAddress,
                Thumbprint = certificate.ThumbprintSHA256,
                KeyUsage = (int)(certificate.KeyUsage ?? KeyUsage.None),
                ExtendedKeyUsage = (int?)(certificate.ExtendedKeyUsage),
                CertificatePolicies = certificate.Extensions?.GetCertificatePolicies()?.ConvertAll(p => p.ToModel()),
                ValidityStart = certificate.ValidityStart,
                ValidityEnd = certificate.ValidityEnd,
                CanRemove = canRemove,
                IsRemote = isRemote,
                PkiBrazil = certificate.PkiBrazil?.ToModel(),
                PkiArgentina = certificate.PkiArgentina?.ToModel(),
                PkiEcuador = certificate.PkiEcuador?.ToModel(),
                PkiItaly = certificate.PkiItaly?.ToModel(),
                PkiParaguay = certificate.PkiParaguay?.ToModel(),
                PkiPeru = certificate.PkiPeru?.ToModel()
            };
        }

        /// <summary>
        /// A null policy yields null, and a policy without qualifiers gets an empty list rather
        /// than null. Qualifiers of unrecognized types map to null, so the list can hold null
        /// entries.
        /// </summary>
        public static CertificatePolicyModel ToModel(this CertificatePolicy policy) {
            return policy == null ? null : new CertificatePolicyModel {
                Id = policy.PolicyId,
                Qualifiers = policy.Qualifiers?.ConvertAll(q => q.ToModel()) ?? new List<CertificatePolicyQualifierModel>()
            };
        }

        /// <summary>
        /// Only CPS and user notice qualifiers are mapped, each into its own fields of the shared
        /// model; a null qualifier or any other type returns null.
        /// </summary>
        public static CertificatePolicyQualifierModel ToModel(this CertificatePolicyQualifier qualifier) {
            if (qualifier != null && qualifier.Type == CertificatePolicyQualifierTypes.Cps) {
                return new CertificatePolicyQualifierModel {
                    Type = qualifier.Type,
                    CpsUri = (qualifier as CertificatePolicyQualifierCps).Uri
                };
            } else if (qualifier != null && qualifier.Type == CertificatePolicyQualifierTypes.UserNotice) {
                // Type decides which subclass the notice text, notice numbers and organization are
                // read from.
                CertificatePolicyQualifierUserNotice un = qualifier as CertificatePolicyQualifierUserNotice;
                return new CertificatePolicyQualifierModel {
                    Type = qualifier.Type,
                    UnExplicitText = un.ExplicitText,
                    UnNoticeNumbers = un.NoticeNumbers,
                    UnOrganization = un.Organization
                };
            } else {
                return null;
            }
        }

        /// <summary>
        /// Fields are copied one to one; only DateOfBirth is converted, through CommonUtil.ToJson,
        /// instead of being passed as a date value.
        /// </summary>
        public static PkiBrazilModel ToModel(this IcpBrasilCertificateFields fields) {
            return new PkiBrazilModel {
                CPF = fields.CPF,
                CNPJ = fields.Cnpj,
                Responsavel = fields.Responsavel,
                NomeSocial = fields.NomeSocial,
                DateOfBirth = CommonUtil.ToJson(fields.DateOfBirth),
                CertificateType = fields.CertificateType,
                IsAplicacao = fields.IsAplicacao,
                IsPessoaFisica = fields.IsPessoaFisica,
                IsPessoaJuridica = fields.IsPessoaJuridica,
                IsSeloEletronico = fields.IsSeloEletronico,
                CompanyName = fields.CompanyName,
                Nis = fields.NIS,
                OabNumero = fields.OabNumero,
                OabUF = fields.OabUF,
                RgEmissor = fields.RGEmissor,
                RgEmissorUF = fields.RGEmissorUF,
                RgNumero = fields.RGNumero
            };
        }

        /// <summary>
        /// This and the following country mappings are plain field copies; ToModel(PKCertificate)
        /// calls them only when the matching block exists, so fields is never null from there.
        /// </summary>
        public static PkiItalyModel ToModel(this ItalyCertificateFields fields) {
            return new PkiItalyModel {
                CodiceFiscale = fields.CodiceFiscale
            };
        }

        public static PkiArgentinaModel ToModel(this ArgentinaCertificateFields fields) {
            return new PkiArgentinaModel {
                Cuil = fields.Cuil,
                Cuit = fields.Cuit
            };
        }

        public static PkiEcuadorModel ToModel(this EcuadorCertificateFields fields) {
            return new PkiEcuadorModel {
                Apellidos = fields.Apellidos,
                CedulaDeIdentidad = fields.CedulaDeIdentidad,
                CertificateType = fields.CertificateType,
                Nombres = fields.Nombres,
                Pasaporte = fields.Pasaporte,
                RazonSocial = fields.RazonSocial,
                Ruc = fields.Ruc,
                Rup = fields.Rup
            };
        }

        public static PkiParaguayModel ToModel(this ParaguayCertificateFields fields) {
            return new PkiParaguayModel {
                CertificateType = fields.CertificateType,
                Ci = fields.CI,
                Cie = fields.CIE,
                Pasaporte = fields.Pasaporte,
                PersonCertificateType = fields.PersonCertificateType,
                Responsable = fields.Responsable,
                Ruc = fields.RUC
            };
        }

        public static PkiPeruModel ToModel(this PeruCertificateFields fields) {
            return new PkiPeruModel {
                Dni = fields.DNI,
                Ruc = fields.RUC
            };
        }

        /// <summary>
        /// Each of the three lists is mapped item by item in order; the lists are read directly, so
        /// they must not be null.
        /// </summary>
        public static ValidationResultsModel ToModel(this ValidationResults vr) {
            return new ValidationResultsModel {
                PassedChecks = vr.PassedChecks.ConvertAll(i => i.ToModel()),
                Warnings = vr.Warnings.ConvertAll(i => i.ToModel()),
                Errors = vr.Errors.ConvertAll(i => i.ToModel())
            };
        }

        /// <summary>
        /// Recurses through InnerValidationResults, so nested results keep their tree shape; the
        /// recursion stops at items with no inner results.
        /// </summary>
        public static ValidationItemModel ToModel(this ValidationItem vi) {
            return new ValidationItemModel {
                Type = vi.Type,
                Message = vi.Message,
                Detail = vi.Detail,
                InnerValidationResults = vi.InnerValidationResults != null ? vi.InnerValidationResults.ToModel() : null
            };
        }

        /// <summary>
        /// Exposes both the algorithm name and its OID next to the raw digest bytes.
        /// </summary>
        public static DigestModel ToModel(this DigestAlgorithmAndValue digest) {
            return new DigestModel {
                DigestAlgorithmName = digest.Algorithm.Name,
                DigestAlgorithmOid = digest.Algorithm.Oid,
                DigestValue = digest.Value
            };
        }

        /// <summary>
        /// Factory used by fillCadesSignerModel to pair a signer's digest algorithm with its
        /// message digest before mapping.
        /// </summary>
        public static DigestAlgorithmAndValue GetDigestAlgorithmAndValue(DigestAlgorithm alg, byte[] value) {
            return new DigestAlgorithmAndValue(alg, value);
        }

        /// <summary>
        /// Text and image are optional and become null when absent. Position is required: the call
        /// throws when neither automatic nor manual placement is given. The certificate is used
        /// only to fill tags in the text.
        /// </summary>
        public static PadesVisualRepresentation2 ToEntity(this PadesVisualRepresentationModel model, PKCertificate signerCertificate) {
            return new PadesVisualRepresentation2 {
                Text = textFromModel(model.Text, signerCertificate),
                Position = visualPositionFromModel(model.Position),
                Image = imageFromModel(model.Image)
            };
        }

        /// <summary>
        /// Alignment defaults to centered both ways when unset, and the custom text has its tags
        /// replaced before it is stored.
        /// </summary>
        private static PadesVisualText textFromModel(PadesVisualTextModel model, PKCertificate signerCertificate) {
            if (model == null) {
                return null;
            }
            return new PadesVisualText {
                FontSize = model.FontSize,
                CustomText = replaceTextTags(model.Text, signerCertificate),
                IncludeSigningTime = model.IncludeSigningTime,
                HorizontalAlign = model.HorizontalAlign ?? PadesTextHorizontalAlign.Center,
                VerticalAlign = model.VerticalAlign ?? PadesVerticalAlign.Center,
                Container = model.Container
            };
        }

        /// <summary>
        /// Replaces the {{signer_name}} and {{signer_cpf}} placeholders. The name is the first
        /// non-empty value of PkiBrazil.Responsavel and the subject common name, falling back to
        /// the full subject name string. The second tag takes PkiBrazil.CPF, else
        /// PkiItaly.CodiceFiscale, else an empty string, so it is always removed. For example,
        /// "Signed by {{signer_name}}" on a certificate with a common name and no PkiBrazil block
        /// becomes "Signed by " followed by that common name.
        /// </summary>
        private static String replaceTextTags(String text, PKCertificate signerCertificate) {
            Dictionary<String, String> tags = new Dictionary<String, String>();

            if (!String.IsNullOrEmpty(signerCertificate.PkiBrazil?.Responsavel)) {
                tags["signer_name"] = signerCertificate.PkiBrazil.Responsavel;
            } else if (!String.IsNullOrEmpty(signerCertificate.SubjectName.CommonName)) {
                tags["signer_name"] = signerCertificate.SubjectName.CommonName;
            } else {
                tags["signer_name"] = signerCertificate.SubjectName.ToString();
            }

            if (signerCertificate.PkiBrazil?.CPF != null) {
                tags["signer_cpf"] = signerCertificate.PkiBrazil.CPF;
            } else if(signerCertificate.PkiItaly?.CodiceFiscale != null) {
                tags["signer_cpf"] = signerCertificate.PkiItaly.CodiceFiscale;
            } else {
                tags["signer_cpf"] = string.Empty;
            }

            // A null text gives an empty builder, so the result is an empty string rather than
            // null.
            StringBuilder sb = new StringBuilder(text);
            // Matching is exact and case-sensitive, so {{Signer_Name}} and any other tag are left
            // as written.
            foreach (KeyValuePair<String, String> tag in tags) {
                sb.Replace("{{" + tag.Key + "}}", tag.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A null model means no page optimization, and an unset orientation falls back to the
        /// enum's default value.
        /// </summary>
        private static PadesPageOptimization pageOptFromModel(PadesPageOptimizationModel model) {
            if (model == null) {
                return null;
            }
            return new PadesPageOptimization {
                PaperSize = model.PaperSize,
                CustomPaperSize = model.CustomPaperSize,
                PageOrientation = model.PageOrientation.GetValueOrDefault()
            };
        }

        /// <summary>
        /// Auto placement wins when both Auto and Manual are set. Page number, optimization and
        /// units are shared by both kinds. The model itself must not be null.
        /// </summary>
        private static PadesVisualPositioning visualPositionFromModel(PadesVisualPositioningModel model) {
            if (model.Auto != null) {
                return new PadesVisualAutoPositioning {
                    PageNumber = model.PageNumber,
                    PageOptimization = pageOptFromModel(model.PageOptimization),
                    MeasurementUnits = model.MeasurementUnits,
                    Container = model.Auto.Container,
                    SignatureRectangleSize = model.Auto.SignatureRectangleSize,
                    RowSpacing = model.Auto.RowSpacing,
                    HorizontalDirection = model.Auto.HorizontalDirection,
                    VerticalDirection = model.Auto.VerticalDirection
                };
            } else if (model.Manual != null) {
                return new PadesVisualManualPositioning {
                    PageNumber = model.PageNumber,
                    PageOptimization = pageOptFromModel(model.PageOptimization),
                    MeasurementUnits = model.MeasurementUnits,
                    SignatureRectangle = model.Manual
                };
            } else {
                // Position is mandatory, so a model with neither block is reported as a missing
                // parameter.
                throw new WebPkiException("Missing visual position", ErrorCodes.CommandParameterNotSet);
            }
        }

        /// <summary>
        /// The image defaults to the top-right corner when alignment is unset. The bytes come from
        /// resolveResource, so a bad URL or an empty resource throws here.
        /// </summary>
        private static PadesVisualImage imageFromModel(PadesVisualImageModel model) {
            if (model == null) {
                return null;
            }

            string mimeType;
            byte[] content = resolveResource(model.Resource, out mimeType);

            return new PadesVisualImage {
                Content = content,
                Opacity = model.Opacity,
                HorizontalAlign = model.HorizontalAlign ?? PadesHorizontalAlign.Right,
                VerticalAlign = model.VerticalAlign ?? PadesVerticalAlign.Top
            };
        }

        /// <summary>
        /// Inline Content takes precedence over Url, and the MIME type is copied out whichever
        /// branch is taken.
        /// </summary>
        private static byte[] resolveResource(ResourceContentOrReference resource, out string mimeType) {
            mimeType = resource.MimeType;

            // The content is directly specified
            if (resource.Content != null) {
                return resource.Content;

            // The resource should be downloaded from the URL in resource
            } else if (!String.IsNullOrEmpty(resource.Url)) {
                Uri uri;
                // Only absolute http or https URLs pass, which rules out relative paths and other
                // schemes such as file before any request is made.
                if (!Uri.TryCreate(resource.Url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) {
                    throw new WebPkiException("Invalid resource URL", ErrorCodes.CommandInvalidParameter);
                }
                // The download is synchronous, and network errors propagate as WebClient
                // exceptions, not as WebPkiException.
                var webClient = new WebClient();
                return webClient.DownloadData(uri);
            }
            // Reached when Content is null and Url is null or empty.
            throw new WebPkiException("Resource missing content or URL", ErrorCodes.CommandParameterNotSet);
        }

        /// <summary>
        /// Missing or empty colors become transparent through parseColor. Elements are converted
        /// only when given; otherwise the mark keeps whatever Elements value the PdfMark
        /// constructor sets.
        /// </summary>
        public static PdfMark ToEntity(this PdfMarkModel model, PKCertificate signerCertificate) {
            var mark = new PdfMark {
                BackgroundColor = parseColor(model.BackgroundColor),
                BorderColor = parseColor(model.BorderColor),
                BorderWidth = model.BorderWidth,
                Container = model.Container,
                MeasurementUnits = model.MeasurementUnits,
                PageOptimization = pageOptFromModel(model.PageOptimization)
            };
            if (model.Elements != null) {
                // Elements are resolved in order, and each can come back null when its text
                // sections or image are missing.
                mark.Elements = model.Elements.ConvertAll(e => elementFromModel(e, signerCertificate));
            }
            return mark;
        }

        /// <summary>
        /// Dispatches on ElementType; any other value throws with the type named in the message.
        /// </summary>
        private static PdfMarkElement elementFromModel(PdfMarkElementModel model, PKCertificate signerCertificate) {
            if (model.ElementType == PdfMarkElementType.Text) {
                return pdfTextFromModel(model, signerCertificate);
            } else if (model.ElementType == PdfMarkElementType.Image) {
                return pdfImageFromModel(model);
            } else {
                throw new WebPkiException("Invalid element type: " + model.ElementType.ToString(), ErrorCodes.CommandInvalidParameter);
            }
        }

        /// <summary>
        /// A null section list yields a null element. Sections are appended to the Texts list the
        /// new PdfMarkText already holds, and nothing is appended when that list is null.
        /// </summary>
        private static PdfMarkText pdfTextFromModel(PdfMarkElementModel model, PKCertificate signerCertificate) {
            if (model.TextSections == null) {
                return null;
            }
            var markText = new PdfMarkText {
                RelativeContainer = model.RelativeContainer,
                Rotation = rotationFromInt(model.Rotation)
            };
            if (markText.Texts != null) {
                // A section whose Color is null is black, but an empty string goes through
                // parseColor and becomes transparent. Section text gets the same signer tags as
                // the visual stamp.
                markText.Texts.AddRange(model.TextSections.ConvertAll(t => new Melsano.Pki.Pdf.PdfTextSection {
                    Color = t.Color == null ? Color.Black : parseColor(t.Color),
                    FontSize = t.FontSize,
                    Style = t.Style,
                    Text = replaceTextTags(t.Text, signerCertificate)
                }));
            }
            return markText;
        }

        /// <summary>
        /// Opacity defaults to 100 when unset, and the image bytes are resolved the same way as for
        /// the visual stamp.
        /// </summary>
        private static PdfMarkImage pdfImageFromModel(PdfMarkElementModel model) {
            if (model.Image == null) {
                return null;
            }

            string mimeType;
            byte[] content = resolveResource(model.Image.Resource, out mimeType);

            return new PdfMarkImage {
                RelativeContainer = model.RelativeContainer,
                Rotation = rotationFromInt(model.Rotation),
                ImageContent = content,
                Opacity = model.Image.Opacity ?? 100
            };
        }

        /// <summary>
        /// Normalizes any integer into 0..359 and accepts only right angles. The C# remainder keeps
        /// the sign, so -90 % 360 is -90 and adding 360 gives 270; 450 gives 90; 45 throws. The
        /// degree value is cast directly to PdfMarkRotation.
        /// </summary>
        private static PdfMarkRotation rotationFromInt(int rotation) {
            rotation = rotation % 360;
            if (rotation < 0) {
                rotation = rotation + 360;
            }
            if (rotation % 90 != 0) {
                throw new WebPkiException("Invalid rotation", ErrorCodes.CommandInvalidParameter);
            }
            return (PdfMarkRotation)rotation;
        }

        /// <summary>
        /// Accepts #RRGGBB, #RGB, rgb(r,g,b) and rgba(r,g,b,a). Anything else, including null or
        /// empty, yields transparent rather than an error. The hex forms ignore case but the rgb
        /// forms do not, so RGB(1,2,3) is transparent.
        /// </summary>
        private static Color parseColor(string s) {
            if (string.IsNullOrEmpty(s)) {
                return Color.Transparent;
            }
            Match m;
            m = Regex.Match(s, @"^#([0-9A-F]{2})([0-9A-F]{2})([0-9A-F]{2})$", RegexOptions.IgnoreCase);
            if (m.Success) {
                // #FF8000 gives red 255, green 128, blue 0, fully opaque.
                return Color.FromArgb(255, Convert.ToInt32(m.Groups[1].Value, 16), Convert.ToInt32(m.Groups[2].Value, 16), Convert.ToInt32(m.Groups[3].Value, 16));
            }
            m = Regex.Match(s, @"^#([0-9A-F])([0-9A-F])([0-9A-F])$", RegexOptions.IgnoreCase);
            if (m.Success) {
                // Multiplying by 17 repeats the digit, so #F80 gives 255, 136, 0.
                return Color.FromArgb(255, Convert.ToInt32(m.Groups[1].Value, 16) * 17, Convert.ToInt32(m.Groups[2].Value, 16) * 17, Convert.ToInt32(m.Groups[3].Value, 16) * 17);
            }
            // Whitespace is allowed after the opening parenthesis and around commas but not before
            // the closing one. Components above 255 make Color.FromArgb throw.
            m = Regex.Match(s, @"^rgb\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\)$");
            if (m.Success) {
                return Color.FromArgb(255, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value));
            }
            m = Regex.Match(s, @"^rgba\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*,\s*([\d.]+)\)$");
            if (m.Success) {
                // Alpha is a 0..1 fraction scaled to 0..255 and truncated, so 0.5 gives 127.
                // Parsing with en-US keeps the dot as the decimal separator whatever the current
                // culture. A fraction above 1 goes past 255 and Color.FromArgb throws.
                return Color.FromArgb((int)(double.Parse(m.Groups[4].Value, new CultureInfo("en-US")) * 255), int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value));
            }
            return Color.Transparent;
        }

        /// <summary>
        /// Only the content flag and content type are mapped; this model carries no signers.
        /// </summary>
        public static CadesSignatureModel ToModel(this CadesSignature o) {
            return new CadesSignatureModel {
                HasEncapsulatedContent = o.HasEncapsulatedContent,
                EncapsulatedContentType = o.EncapsulatedContentType.ToModel()
            };
        }

        /// <summary>
        /// Nested signers go through the CadesSignerInfo mapping, and the message imprint through
        /// the digest mapping.
        /// </summary>
        public static CadesTimestampModel ToModel(this CadesTimestamp o) {
            return new CadesTimestampModel {
                HasEncapsulatedContent = o.HasEncapsulatedContent,
                Signers = o.Signers.Select(s => s.ToModel()).ToList(),
                EncapsulatedContentType = o.EncapsulatedContentType.ToModel(),
                GenTime = o.GenTime,
                SerialNumber = o.TstInfo.SerialNumber.ToString(),
                MessageImprint = o.TstInfo.MessageImprint.ToModel()
            };
        }

        /// <summary>
        /// Digest and Uri are dereferenced, so both must be present; fillCadesSignerModel calls
        /// this only for explicit policies.
        /// </summary>
        public static SignaturePolicyIdentifierModel ToModel(this CadesSignaturePolicyInfo o) {
            return new SignaturePolicyIdentifierModel {
                Oid = o.Oid,
                Digest = o.Digest.ToModel(),
                Uri = o.Uri.ToString()
            };
        }

        /// <summary>
        /// Shares fillCadesSignerModel with the PAdES signer mapping, so both produce the same
        /// signer fields.
        /// </summary>
        public static CadesSignerModel ToModel(this CadesSignerInfo o) {
            var model = new CadesSignerModel();
            fillCadesSignerModel(model, o);
            return model;
        }

        /// <summary>
        /// Builds the plain model first, then attaches the mapped validation results and the
        /// validity flag.
        /// </summary>
        public static CadesSignerModel ToModel(this CadesSignerInfo o, ValidationResults validationResults) {
            var model = o.ToModel();
            model.ValidationResults = validationResults.ToModel();
            model.IsValid = validationResults.IsValid;
            return model;
        }

        /// <summary>
        /// Pairs the signature value with its algorithm and with the digest algorithm that
        /// algorithm uses.
        /// </summary>
        private static SignatureAlgorithmModel ToModel(this SignatureAlgorithm algorithm, byte[] signature) {
            return new SignatureAlgorithmModel {
                SignatureAlgorithmName = algorithm.Name,
                SignatureAlgorithmOid = algorithm.Oid,
                SignatureValue = signature,
                DigestAlgorithmName = algorithm.DigestAlgorithm.Name,
                DigestAlgorithmOid = algorithm.DigestAlgorithm.Oid
            };
        }

        /// <summary>
        /// The policy is mapped only when present and not implicit, and is null otherwise. The date
        /// reference becomes CertifiedDateReference only when isSigningTime is true. Any exception
        /// while computing it is swallowed and the field stays unset, so this step never makes the
        /// mapping fail.
        /// </summary>
        private static void fillCadesSignerModel(CadesSignerModel model, CadesSignerInfo o) {
            model.MessageDigest = GetDigestAlgorithmAndValue(o.DigestAlgorithm, o.MessageDigest).ToModel();
            model.Signature = o.SignatureAlgorithm.ToModel(o.SignatureValue);
            model.SignaturePolicy = o.SignaturePolicy != null && !o.SignaturePolicy.IsImplicit ? o.SignaturePolicy.ToModel() : null;
            model.Certificate = o.SigningCertificate.ToModel();
            model.SigningTime = o.SigningTime;
            model.Timestamps = o.SignatureTimeStamps.Select(s => s.ToModel()).ToList();
            model.SigningDescription = o.SigningDescription;
            try {
                DateTimeOffset dateReference = o.GetDateReference(out bool isSigningTime);
                if (isSigningTime) {
                    model.CertifiedDateReference = dateReference;
                }
            } catch { }
        }

        /// <summary>
        /// Compares against each known content type in turn; an unknown type throws instead of
        /// mapping to a default.
        /// </summary>
        public static CmsContentTypes ToModel(this CmsContentType o) {
            if (o == CmsContentType.Data) {
                return CmsContentTypes.Data;
            } else if (o == CmsContentType.SignedData) {
                return CmsContentTypes.SignedData;
            } else if (o == CmsContentType.EnvelopedData) {
                return CmsContentTypes.EnvelopedData;
            } else if (o == CmsContentType.DigestedData) {
                return CmsContentTypes.DigestedData;
            } else if (o == CmsContentType.EncryptedData) {
                return CmsContentTypes.EncryptedData;
            } else if (o == CmsContentType.AuthenticatedData) {
                return CmsContentTypes.AuthenticatedData;
            } else if (o == CmsContentType.TstInfo) {
                return CmsContentTypes.TstInfo;
            } else {
                throw new WebPkiException("Unknown CMS content type: " + o, ErrorCodes.CommandInvalidParameter);
            }
        }

        /// <summary>
        /// Signers starts empty for the caller to fill. Metadata is copied into a new dictionary,
        /// so later changes to either one do not affect the other.
        /// </summary>
        public static PadesSignatureModel ToModel(this PadesSignature o) {
            return new PadesSignatureModel {
                PdfAStandard = o.PdfAStandard,
                PagesCount = o.PagesCount,
                Metadata = o.Metadata == null ? null : new Dictionary<string, string>(o.Metadata),
                Signers = new List<PadesSignerModel>()
            };
        }

        /// <summary>
        /// Signer fields come from the embedded CAdES signer first. The PDF-level signing time then
        /// replaces the CAdES one when present, so the override must stay after the fill call.
        /// </summary>
        public static PadesSignerModel ToModel(this PadesSignerInfo o) {
            var model = new PadesSignerModel {
                IsDocumentTimestamp = o.IsTsp,
                SignatureFieldName = o.SignatureFieldName,
                Reason = o.Reason,
                Location = o.Location
            };
            fillCadesSignerModel(model, o.Signer);
            if ((o.SigningTime != null)) {
                model.SigningTime = o.SigningTime;
            }
            return model;
        }

        /// <summary>
        /// Same as the plain mapping, plus the validity flag and the mapped validation results.
        /// </summary>
        public static PadesSignerModel ToModel(this PadesSignerInfo o, ValidationResults vr) {
            var model = o.ToModel();
            model.IsValid = vr.IsValid;
            model.ValidationResults = vr.ToModel();
            return model;
        }

        /// <summary>
        /// Tolerates null because an XML signature may carry no policy identifier; the hash goes
        /// through the digest mapping.
        /// </summary>
        private static SignaturePolicyIdentifierModel ToModel(this XmlPolicyIdentifier p) {
            if (p == null) {
                return null;
            }
            return new SignaturePolicyIdentifierModel {
                Oid = p.SigPolicyId,
                Digest = p.SigPolicyHash.ToModel(),
                Uri = p.SigPolicyUri
            };
        }

        /// <summary>
        /// Copies the element's name, namespace and attributes but not its children. Attributes is
        /// at least an empty list, never null.
        /// </summary>
        private static XmlElementModel ToModel(this XmlElement e) {
            XmlElementModel model = new XmlElementModel {
                LocalName = e.LocalName,
                NamespaceUri = e.NamespaceURI,
                Attributes = new List<XmlAttributeModel>()
            };
            if (e.Attributes != null && e.Attributes.Count > 0) {
                for (int i = 0; i < e.Attributes.Count; i++) {
                    var attr = e.Attributes[i];
                    model.Attributes.Add(new XmlAttributeModel {
                        LocalName = attr.LocalName,
                        Value = attr.Value,
                        NamespaceUri = attr.NamespaceURI
                    });
                }
            }
            return model;
        }

        /// <summary>
        /// Validation results are optional and attached only when given. CertifiedDateReference is
        /// the first signature timestamp's generation time when Util.ListAny reports entries, and
        /// null otherwise. Timestamps stays null when the signature has no timestamp list.
        /// </summary>
        public static XmlSignerModel ToModel(this XmlSignature s, ValidationResults vr = null) {
            var model = new XmlSignerModel {
                SignatureElementId = s.SignatureElementId,
                SignedElement = s.SignedElement?.ToModel(),
                Type = s.SignedEntityType,
                Certificate = s.SigningCertificate.ToModel(),
                DataObjectFormat = s.DataObjectFormat,
                CertifiedDateReference = Util.ListAny(s.SignatureTimestamps) ? s.SignatureTimestamps.First().EncapsulatedTimestamp.GenTime : null,
                Signature = s.SignatureAlgorithm.ToModel(s.SignatureValue),
                SignaturePolicy = s.PolicyIdentifier.ToModel(),
                SigningTime = s.SigningTime,
                Timestamps = s.SignatureTimestamps?.ConvertAll(t => t.EncapsulatedTimestamp.ToModel()),
            };
            if (vr != null) {
                model.ValidationResults = vr.ToModel();
                model.IsValid = vr.IsValid;
            }
            return model;
        }

        /// <summary>
        /// A null input means no custom table, and xml:id recognition defaults to on when unset.
        /// Global ID attributes are added first, then the element-specific ones, each given as a
        /// local name and namespace.
        /// </summary>
        public static XmlIdResolutionTable ToPki(this XmlIdResolutionTableModel m) {
            if (m == null) {
                return null;
            }
            XmlIdResolutionTable table = new XmlIdResolutionTable(m.IncludeXmlIdAttribute ?? true);
            if (m.GlobalIdAttributes != null) {
                foreach (var x in m.GlobalIdAttributes) {
                    table.AddGlobalIdAttribute(x.LocalName, x.Namespace);
                }
            }
            if (m.ElementIdAttributes != null) {
                foreach (var x in m.ElementIdAttributes) {
                    table.SetElementIdAttribute(x.Element.LocalName, x.Element.Namespace, x.Attribute.LocalName, x.Attribute.Namespace);
                }
            }
            return table;
        }

        /// <summary>
        /// Registers every prefix with its URI in list order; a null list throws when it is
        /// enumerated.
        /// </summary>
        public static NamespaceManager ToPki(this List<NamespaceModel> namespaces) {
            var nsManager = new NamespaceManager();
            foreach (var ns in namespaces) {
                nsManager.AddNamespace(ns.Prefix, ns.Uri);
            }
            return nsManager;
        }

        /// <summary>
        /// Lazily keeps only element nodes, skipping text, comments and other node kinds.
        /// </summary>
        public static IEnumerable<XmlElement> GetElements(this XmlNodeList nodeList) {
            return nodeList.ToLinq().Where(n => n is XmlElement).Cast<XmlElement>();
        }

        /// <summary>
        /// Lazy wrapper that lets LINQ run over the non-generic XmlNodeList; the list is read only
        /// when the result is enumerated.
        /// </summary>
        public static IEnumerable<XmlNode> ToLinq(this XmlNodeList nodeList) {
            foreach (var node in nodeList) {
                yield return (XmlNode)node;
            }
        }

        /// <summary>
        /// Captures status, headers and the whole body. Set-Cookie values are replaced with a
        /// placeholder so cookies are not copied into the model.
        /// </summary>
        public static HttpResponseModel ToModel(this HttpWebResponse response) {
            HttpResponseModel responseModel = new HttpResponseModel {
                StatusCode = (int)response.StatusCode,
                Status = response.StatusDescription,
                Headers = new Dictionary<string, string>()
            };
            foreach (string key in response.Headers.AllKeys) {
                if (key.Equals("Set-Cookie", StringComparison.InvariantCultureIgnoreCase)) {
                    responseModel.Headers.Add(key, "(ommited)");
                } else {
                    responseModel.Headers.Add(key, response.Headers.Get(key));
                }
            }
            // Stays null when the stream cannot be opened, which leaves Content null.
            Stream responseStream = null;
            try {
                responseStream = response.GetResponseStream();
            } catch {
                // Ignore possible exceptions if response had no content
            }
            if (responseStream != null) {
                using (Stream stm = responseStream) {
                    using (var ms = new MemoryStream()) {
                        // Reads in 5 KB chunks until Read returns 0, so the whole body is buffered
                        // in memory.
                        byte[] buffer = new byte[5 * 1024];
                        int read;
                        while ((read = responseStream.Read(buffer, 0, buffer.Length)) > 0) {
                            ms.Write(buffer, 0, read);
                        }
                        responseModel.Content = ms.ToArray();
                    }
                }
            }
            return responseModel;
        }

        /// <summary>
        /// Strips only the last extension: report.final.pdf gives report.final, and a name without
        /// an extension is returned whole.
        /// </summary>
        public static string GetFileNameWithoutExtension(this FileInfo info) {
            return info.Name.Substring(0, info.Name.Length - info.Extension.Length);
        }

        /// <summary>
        /// Puts an underscore before every uppercase letter except the first, then lowercases.
        /// SignerName gives signer_name, and PDFFile gives p_d_f_file.
        /// </summary>
        public static string ToSnakeCase(this string s) {
            return string.Concat(s.Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + x : x.ToString())).ToLower();
        }

        /// <summary>
        /// BigInteger.ToByteArray is little-endian two's complement, so reversing it gives
        /// big-endian order, and a zero byte is always prepended. For 255 the array is FF 00,
        /// reversed it is 00 FF, and the result is 00 00 FF.
        /// </summary>
        public static byte[] ToByteArrayBigEndian(this BigInteger bi) {
            return new byte[1].Concat(bi.ToByteArray().Reverse()).ToArray();
        }
    }
}
