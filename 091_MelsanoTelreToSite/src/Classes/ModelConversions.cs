/*
 * Converts between the PKI library's objects, the database entities and the web API's request and
 * response models, mostly through extension methods named ToModel, ToSummary, ToEntity and
 * ToObject. Response conversions copy fields and recurse into nested objects, so a single call on
 * a certificate, signature or signer builds a whole tree of issuers, timestamps and validation
 * results. Request conversions for PAdES visual representations and PDF marks fill in defaults,
 * replace {{tag}} placeholders with signer certificate fields, load or generate images, and throw
 * on incomplete input. Signatures are paired with blockchain stamp records by hashing each
 * signature value and comparing the result with the stamp's digest. Apart from a logger, the class
 * holds no state.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.Event;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.SecurityContext;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignaturePolicy;
using Melsano.TelreTo.Api.TimestampPlan;
using Melsano.TelreTo.Api.TimestampRequest;
using Melsano.TelreTo.Api.TimestampRequester;
using Melsano.TelreTo.Api.Transaction;
using Melsano.TelreTo.Api.TransactionLimit;
using Melsano.TelreTo.Api.User;
using Melsano.TelreTo.Site.Classes.Digest;
using Melsano.TelreTo.Site.Classes.Pdf;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Pades = Melsano.Pki.Pades;
using HashModel = Melsano.BStamper.Api.HashModel;
using SignatureStampInfo = Melsano.BStamper.Api.Transactions.SignatureStampInfo;

namespace Melsano.TelreTo.Site.Classes
{
	public static class ModelConversions
	{

	    /// <summary>
	    /// Logs failures that are tolerated instead of rethrown, such as an issuer that cannot be
	    /// converted in the certificate ToModel.
	    /// </summary>
	    private static Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Light projection for lists: identifiers and names only, with no nested name, issuer or
		/// country-specific fields.
		/// </summary>
		public static CertificateSummary ToSummary(this PKCertificate c)
		{
			return new CertificateSummary()
			{
				Thumbprint = Util.GetThumbprint(c),
				ThumbprintSHA256 = Util.GetThumbprintSHA256(c),
				SubjectCommonName = c.SubjectName.CommonName,
				SubjectDisplayName = c.SubjectDisplayName
			};
		}

		/// <summary>
		/// Full projection. Issuer is converted with this same method, so a certificate's model
		/// holds its issuer's model, which holds its own issuer's model. The chain continues until
		/// a self-signed certificate is reached or an issuer fails to convert.
		/// </summary>
		public static CertificateModel ToModel(this PKCertificate c)
		{
			var model = new CertificateModel()
			{
				Thumbprint = Util.GetThumbprint(c),
				ThumbprintSHA256 = Util.GetThumbprintSHA256(c),
				SubjectCommonName = c.SubjectName.CommonName,
				SubjectDisplayName = c.SubjectDisplayName,
				SubjectName = c.SubjectName.ToModel(),
				IssuerName = c.IssuerName.ToModel(),
				IssuerDisplayName = c.IssuerDisplayName,
				SerialNumber = c.SerialNumber.ToString(),
				EmailAddress = c.EmailAddress,
				ValidityStart = c.ValidityStart,
				ValidityEnd = c.ValidityEnd,
				PkiBrazil = c.PkiBrazil.ToModel(),
				PkiItaly = c.PkiItaly.ToModel(),
				BinaryThumbprintSHA256 = c.ThumbprintSHA256,
			};
			// Self-signed certificates end the issuer chain, so Issuer stays null for them.
			if (!c.IsSelfSigned)
			{
				// If reaching or converting the issuer throws, the error is logged as a warning
				// and Issuer is left null, so the rest of the model is still returned.
				try
				{
					model.Issuer = c.Issuer.ToModel();
				} catch(Exception ex)
				{
					logger.Warn(ex, "Error converting certificate issuer to model");
				}
			}
			return model;
		}

		/// <summary>
		/// Copies each distinguished-name attribute separately. It also keeps the full list from
		/// GetAllValues and the string from ToString(true), so attributes without a dedicated
		/// property are still exposed.
		/// </summary>
		public static NameModel ToModel(this Name name)
		{
			var model = new NameModel
			{
				CommonName = name.CommonName,
				Country = name.Country,
				DNQualifier = name.DNQualifier,
				EmailAddress = name.EmailAddress,
				GenerationQualifier = name.GenerationQualifier,
				GivenName = name.GivenName,
				Initials = name.Initials,
				Locality = name.Locality,
				Organization = name.Organization,
				OrganizationUnit = name.OrganizationUnit,
				Pseudonym = name.Pseudonym,
				SerialNumber = name.SerialNumber,
				StateName = name.StateName,
				Surname = name.Surname,
				Title = name.Title,
				AllValues = name.GetAllValues(),
				DNString = name.ToString(true)
			};
			return model;
		}

		/// <summary>
		/// Copies the Brazilian certificate fields. DateOfBirth is written as a yyyy-MM-dd string
		/// and stays null when the certificate carries none.
		/// </summary>
		public static PkiBrazilCertificateModel ToModel(this IcpBrasilCertificateFields c)
		{
			var model = new PkiBrazilCertificateModel
			{
				CertificateType = c.CertificateType,
				Cnpj = c.Cnpj,
				Cpf = c.CPF,
				CompanyName = c.CompanyName,
				DateOfBirth = c.DateOfBirth?.ToString("yyyy-MM-dd"),
				Responsavel = c.Responsavel,
				NomeSocial = c.NomeSocial,
				OabUF = c.OabUF,
				OabNumero = c.OabNumero,
				RGNumero = c.RGNumero,
				RGEmissor = c.RGEmissor,
				RGEmissorUF = c.RGEmissorUF,
			};
			return model;
		}

		public static PkiItalyCertificateModel ToModel(this ItalyCertificateFields c)
		{
			var model = new PkiItalyCertificateModel
			{
				CertificateType = c.CertificateType,
				CodiceFiscale = c.CodiceFiscale,
				IdCarta = c.IdCarta
			};
			return model;
		}

		/// <summary>
		/// Converts each of the three lists item by item with ConvertAll, keeping their order. vr
		/// and its three lists must be non-null.
		/// </summary>
		public static ValidationResultsModel ToModel(this ValidationResults vr)
		{
			var model = new ValidationResultsModel
			{
				PassedChecks = vr.PassedChecks.ConvertAll(i => i.ToModel()),
				Warnings = vr.Warnings.ConvertAll(i => i.ToModel()),
				Errors = vr.Errors.ConvertAll(i => i.ToModel())
			};
			return model;
		}

		/// <summary>
		/// Recurses into InnerValidationResults, so nested checks at any depth become nested
		/// models; a missing inner result stays null.
		/// </summary>
		public static ValidationItemModel ToModel(this ValidationItem vi)
		{
			var model = new ValidationItemModel
			{
				Type = vi.Type,
				Message = vi.Message,
				Detail = vi.Detail,
				InnerValidationResults = (vi.InnerValidationResults != null) ? vi.InnerValidationResults.ToModel() : null
			};
			return model;
		}

		public static TimestampRequesterSummary ToSummary(this TimestampRequester r)
		{
			return new TimestampRequesterSummary()
			{
				Id = r.Id,
				Name = r.Name,
				IsAvailable = r.IsAvailable,
				IsEnabled = r.IsEnabled
			};
		}

		/// <summary>
		/// Exposes the basic-auth username but no password field. The client authentication
		/// certificate appears only as a summary and is null when none is configured.
		/// </summary>
		public static TimestampRequesterModel ToModel(this TimestampRequester r)
		{
			return new TimestampRequesterModel()
			{
				Id = r.Id,
				Name = r.Name,
				Url = r.Url,
				TsaPolicyId = r.TsaPolicyId,
				AuthenticationMethod = r.AuthenticationMethod,
				BasicUsername = r.Username,
				SslCertificate = r.AuthCertificate?.Certificate.ToSummary(),
				IsAvailable = r.IsAvailable,
				IsEnabled = r.IsEnabled
			};
		}

		public static TimestampPlanSummary ToSummary(this TimestampPlan p)
		{
			return new TimestampPlanSummary()
			{
				Id = p.Id,
				Name = p.Name,
				IsReadOnly = p.IsReadOnly
			};
		}

		public static TimestampPlanModel ToModel(this TimestampPlan p)
		{
			return new TimestampPlanModel()
			{
				Id = p.Id,
				Name = p.Name,
				IsReadOnly = p.IsReadOnly
			};
		}

		public static SignaturePolicySummary ToSummary(this SignaturePolicy p)
		{
			return new SignaturePolicySummary()
			{
				Id = p.Id,
				Type = p.Type,
				Name = p.Name,
				IsReadOnly = p.IsReadOnly
			};
		}

		/// <summary>
		/// The related security context, timestamp plan and underlying policy are included only as
		/// summaries, each null when the policy has none. This keeps the model from nesting full
		/// objects.
		/// </summary>
		public static SignaturePolicyModel ToModel(this SignaturePolicy p)
		{
			return new SignaturePolicyModel()
			{
				Id = p.Id,
				Type = p.Type,
				Name = p.Name,
				SecurityContext = p.SecurityContext?.ToSummary(),
				TimestampPlan = p.TimestampPlan?.ToSummary(),
				UnderlyingPolicy = p.UnderlyingPolicy?.ToSummary(),
				IsReadOnly = p.IsReadOnly
			};
		}

		public static SecurityContextSummary ToSummary(this SecurityContext c)
		{
			return new SecurityContextSummary()
			{
				Id = c.Id,
				Name = c.Name,
				Type = c.Type
			};
		}

		/// <summary>
		/// The flags value of extra trusted arbitrators is expanded into one boolean per known flag
		/// by the StandardTrustedArbitrators ToModel below.
		/// </summary>
		public static SecurityContextModel ToModel(this SecurityContext c)
		{
			return new SecurityContextModel()
			{
				Id = c.Id,
				Name = c.Name,
				Type = c.Type,
				Description = c.Description,
				AdditionalStandardArbitrators = c.AdditionalStandardArbitrators.ToModel()
			};
		}

		/// <summary>
		/// Each boolean comes from HasFlag, so any flags other than these three are not represented
		/// in the model.
		/// </summary>
		public static StandardArbitratorsModel ToModel(this StandardTrustedArbitrators e)
		{
			return new StandardArbitratorsModel
			{
				PkiBrazil = e.HasFlag(StandardTrustedArbitrators.PkiBrazil),
				PkiItaly = e.HasFlag(StandardTrustedArbitrators.PkiItaly),
				WindowsServer = e.HasFlag(StandardTrustedArbitrators.WindowsServer)
			};
		}

		/// <summary>
		/// Inverse of the method above: it starts from no flags and ORs in one flag per true
		/// boolean. For example, PkiBrazil and WindowsServer true with PkiItaly false gives
		/// PkiBrazil | WindowsServer.
		/// </summary>
		public static StandardTrustedArbitrators ToEntity(this StandardArbitratorsModel m)
		{
			// Zero means no arbitrators; the literal 0 converts implicitly to any enum type.
			StandardTrustedArbitrators e = 0;
			if (m.PkiBrazil)
			{
				e |= StandardTrustedArbitrators.PkiBrazil;
			}
			if (m.PkiItaly)
			{
				e |= StandardTrustedArbitrators.PkiItaly;
			}
			if (m.WindowsServer)
			{
				e |= StandardTrustedArbitrators.WindowsServer;
			}
			return e;
		}

		/// <summary>
		/// The summary omits Details, which only the full model carries.
		/// </summary>
		public static TransactionSummary ToSummary(this ApiTransaction e)
		{
			return new TransactionSummary()
			{
				Id = e.Id,
				Date = e.Date,
				Success = e.Success,
				Type = e.Type
			};
		}

		public static TransactionModel ToModel(this ApiTransaction e)
		{
			return new TransactionModel()
			{
				Id = e.Id,
				Date = e.Date,
				Success = e.Success,
				Type = e.Type,
				Details = e.Details
			};
		}
		/// <summary>
		/// TypeCode holds the value from EnumEncoding.GetCode and TypeName holds the enum member
		/// name, so clients get both the stored code and a readable name for the same type.
		/// </summary>
		public static TransactionLimitModel ToModel(this ApiTransactionLimits e)
		{
			return new TransactionLimitModel
			{
				Id = e.Id,
				Limit = e.Limit,
				Tolerance = e.TolerancePercentage,
				TypeCode = EnumEncoding.GetCode(e.Type),
				TypeName = e.Type.ToString(),
				Warning = e.WarningPercentage,
				Parameter = e.Parameter
			};
		}

        /// <summary>
        /// Converts between two enum types that share member names by parsing the value's ToString
        /// name in T. For example, Centimeters in the API enum becomes Centimeters in the library
        /// enum. A name missing from T makes Enum.Parse throw ArgumentException, and a null value
        /// throws NullReferenceException.
        /// </summary>
        public static T ConvertEnum<T>(object value)
        {
            return (T)Enum.Parse(typeof(T), value.ToString());
        }

        /// <summary>
        /// Pairs each PAdES signer with at most one blockchain stamp. The stamp's digest is
        /// compared with a fresh hash of the signer's CMS signature value, computed with the
        /// stamp's own algorithm, and the first match wins. When no stamps are given, every signer
        /// gets a null stamp.
        /// </summary>
        public static PadesSignatureModel ToModel(this Pki.Pades.PadesSignature o, IEnumerable<SignatureStampInfo> bStamps = null)
        {
            return new PadesSignatureModel
            {
                Signers = o.Signers.Select(s => {
                    // Only the first CMS signer inside each PDF signature is hashed.
                    // MapFromBStamper throws for any algorithm other than SHA-512, so a stamp with
                    // another algorithm makes this lookup throw instead of skipping that stamp.
                    var signatureStampInfo = bStamps?.FirstOrDefault(b => b.SignatureHash.Digest.SequenceEqual(DigestUtil.CalculateHash(s.Signature.Signers.First().SignatureValue, b.SignatureHash.Algorithm.MapFromBStamper())));
                    return s.ToModel(signatureStampInfo);
                }).ToList(),
			};
        }

        /// <summary>
        /// The PDF-specific flags are set first, then the shared CAdES fields are filled from the
        /// embedded CMS signer.
        /// </summary>
        public static PadesSignerModel ToModel(this Pki.Pades.PadesSignerInfo o, SignatureStampInfo bStamp = null)
        {
            var model = new PadesSignerModel
            {
                IsDocumentTimestamp = o.IsTsp,
                HasLtv = o.HasLtv,
                SignatureFieldName = o.SignatureFieldName,
            };
            fillCadesSignerModel(model, o.Signer, bStamp);
            // When present, the PDF-level signing time replaces the one fillCadesSignerModel
            // copied from the CMS signer; otherwise the CMS value stays.
            if (o.SigningTime.HasValue)
            {
                model.SigningTime = (DateTimeOffset)o.SigningTime;
            }
            return model;
        }

        /// <summary>
        /// Same conversion without a stamp, plus validation results. vr must be non-null because
        /// its lists are read directly.
        /// </summary>
        public static PadesSignerModel ToModel(this Pki.Pades.PadesSignerInfo o, ValidationResults vr)
        {
            var model = o.ToModel();
            model.ValidationResults = vr.ToModel();
            return model;
        }

        /// <summary>
        /// A timestamp is itself a CMS signed object, so its signers go through the CAdES signer
        /// conversion. The serial number and message imprint come from its TSTInfo content.
        /// </summary>
        public static CadesTimestampModel ToModel(this CadesTimestamp o)
        {
            return new CadesTimestampModel
            {
                HasEncapsulatedContent = o.HasEncapsulatedContent,
                Signers = o.Signers.Select(s => s.ToModel()).ToList(),
                EncapsulatedContentType = o.EncapsulatedContentType.ToModel(),
                GenTime = o.GenTime,
                SerialNumber = o.TstInfo.SerialNumber.ToString(),
                MessageImprint = o.TstInfo.MessageImprint.ToModel()
            };
        }

        /// <summary>
        /// Uses the same stamp matching as the PAdES conversion, except that each signer's own
        /// SignatureValue is hashed, because CAdES signers are the CMS signers themselves.
        /// </summary>
        public static CadesSignatureModel ToModel(this CadesSignature o, IEnumerable<SignatureStampInfo> bStamps = null)
        {
            return new CadesSignatureModel
            {
                HasEncapsulatedContent = o.HasEncapsulatedContent,
                Signers = o.Signers.Select(s => {
                    var signatureStampInfo = bStamps?.FirstOrDefault(b => b.SignatureHash.Digest.SequenceEqual(DigestUtil.CalculateHash(s.SignatureValue, b.SignatureHash.Algorithm.MapFromBStamper())));
                    return s.ToModel(signatureStampInfo);
                }).ToList(),
                EncapsulatedContentType = o.EncapsulatedContentType.ToModel(),
			};
        }

        /// <summary>
        /// Maps each supported CMS content type to the API enum. Any other type throws
        /// TelreToException with UnsupportedContentType, which also makes the enclosing CAdES or
        /// timestamp conversion fail.
        /// </summary>
        public static CmsContentTypes ToModel(this CmsContentType o)
        {
            if (o == CmsContentType.Data) return CmsContentTypes.Data;
            if (o == CmsContentType.SignedData) return CmsContentTypes.SignedData;
            if (o == CmsContentType.EnvelopedData) return CmsContentTypes.EnvelopedData;
            if (o == CmsContentType.DigestedData) return CmsContentTypes.DigestedData;
            if (o == CmsContentType.EncryptedData) return CmsContentTypes.EncryptedData;
            if (o == CmsContentType.AuthenticatedData) return CmsContentTypes.AuthenticatedData;
            if (o == CmsContentType.TstInfo) return CmsContentTypes.TSTInfo;
            throw new TelreToException(ErrorCodes.UnsupportedContentType, "Unsupported CMS content type: " + o);
        }

        /// <summary>
        /// Five algorithms are mapped by this method and in reverse by ToObject below. Anything
        /// else throws UnsupportedDigestAlgorithm, so both methods must be extended together for
        /// round trips to keep working.
        /// </summary>
        public static DigestAlgorithms ToModel(this DigestAlgorithm o)
        {
            if (o == DigestAlgorithm.MD5) return DigestAlgorithms.MD5;
            if (o == DigestAlgorithm.SHA1) return DigestAlgorithms.SHA1;
            if (o == DigestAlgorithm.SHA256) return DigestAlgorithms.SHA256;
            if (o == DigestAlgorithm.SHA384) return DigestAlgorithms.SHA384;
            if (o == DigestAlgorithm.SHA512) return DigestAlgorithms.SHA512;
			throw new TelreToException(ErrorCodes.UnsupportedDigestAlgorithm, "Unsupported digest algorithm: " + o);
		}

        public static DigestAlgorithm ToObject(this DigestAlgorithms m)
        {
            switch (m)
            {
                case DigestAlgorithms.MD5: return DigestAlgorithm.MD5;
                case DigestAlgorithms.SHA1: return DigestAlgorithm.SHA1;
                case DigestAlgorithms.SHA256: return DigestAlgorithm.SHA256;
                case DigestAlgorithms.SHA384: return DigestAlgorithm.SHA384;
                case DigestAlgorithms.SHA512: return DigestAlgorithm.SHA512;
                default:
                    throw new TelreToException(ErrorCodes.UnsupportedDigestAlgorithm, "Unsupported digest algorithm: " + m);
            }
        }

        /// <summary>
        /// Only the five RSA combinations are mapped. Any other signature algorithm throws
        /// UnsupportedSignatureAlgorithm, which makes the whole signer conversion fail.
        /// </summary>
        public static SignatureAlgorithmIdentifier ToModel(this SignatureAlgorithm o)
        {
            SignatureAlgorithms alg;
            if (o == SignatureAlgorithm.MD5WithRSA) alg = SignatureAlgorithms.MD5WithRSAEncryption;
            else if (o == SignatureAlgorithm.SHA1WithRSA) alg = SignatureAlgorithms.SHA1WithRSAEncryption;
            else if (o == SignatureAlgorithm.SHA256WithRSA) alg = SignatureAlgorithms.SHA256WithRSAEncryption;
            else if (o == SignatureAlgorithm.SHA384WithRSA) alg = SignatureAlgorithms.SHA384WithRSAEncryption;
            else if (o == SignatureAlgorithm.SHA512WithRSA) alg = SignatureAlgorithms.SHA512WithRSAEncryption;
            else throw new TelreToException(ErrorCodes.UnsupportedSignatureAlgorithm, "Unsupported signature algorithm: " + o);
            return new SignatureAlgorithmIdentifier { Algorithm = alg };
        }

		/// <summary>
		/// Uri becomes a string and Digest is converted only when present, so an identifier that
		/// carries only an OID still converts.
		/// </summary>
		public static SignaturePolicyIdentifierModel ToModel(this CadesSignaturePolicyInfo o)
		{
            return new SignaturePolicyIdentifierModel
            {
                Oid = o.Oid,
                Digest = o.Digest?.ToModel(),
                Uri = o.Uri?.ToString()
            };
		}

        /// <summary>
        /// Creates an empty signer model and fills it through fillCadesSignerModel, the same
        /// routine the PAdES signer conversion uses, so both kinds expose the same CMS fields.
        /// </summary>
        public static CadesSignerModel ToModel(this CadesSignerInfo o, SignatureStampInfo bStamp = null)
        {
            var model = new CadesSignerModel();
            fillCadesSignerModel(model, o, bStamp);
            return model;
        }

        /// <summary>
        /// Fills every CMS-derived field of a signer model in place. model may be the PAdES
        /// subclass, whose extra fields are left as they are.
        /// </summary>
        private static void fillCadesSignerModel(CadesSignerModel model, CadesSignerInfo o, SignatureStampInfo bStamp = null)
        {
            model.MessageDigest = GetDigestAlgorithmAndValue(o.DigestAlgorithm, o.MessageDigest);
            model.Signature = GetSignatureAlgorithmAndValue(o.SignatureAlgorithm, o.SignatureValue);
            // Implicit policies produce no SignaturePolicy model; only explicit ones are
            // converted.
            model.SignaturePolicy = (o.SignaturePolicy != null && !o.SignaturePolicy.IsImplicit) ? o.SignaturePolicy.ToModel() : null;
            model.Certificate = o.SigningCertificate.ToModel();
            model.SigningTime = o.SigningTime;
            // Signature timestamps become a list, so SignatureTimeStamps must be non-null. A null
            // archive timestamp list stays null instead of becoming empty.
            model.Timestamps = o.SignatureTimeStamps.Select(s => s.ToModel()).ToList();
            model.ArchiveTimestamps = (o.ArchiveTimestamps != null) ? o.ArchiveTimestamps.ConvertAll(t => t.ToModel()) : null;
            // BStamp is null when no matching stamp was passed in.
            model.BStamp = bStamp == null ? null : bStamp.ToModel();
            // The certified date reference is reported only when GetDateReference flags it with
            // isLocalTime. Any exception during this lookup is swallowed and
            // CertifiedDateReference is left unset.
            try
			{
                bool isLocalTime;
                var dateReference = o.GetDateReference(out isLocalTime);
                if (isLocalTime)
                {
                    model.CertifiedDateReference = dateReference;
                }
            } catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Validation results are added after the plain conversion; validationResults must be
        /// non-null.
        /// </summary>
        public static CadesSignerModel ToModel(this CadesSignerInfo o, ValidationResults validationResults)
        {
            var model = o.ToModel();
            model.ValidationResults = validationResults.ToModel();
            return model;
        }

        /// <summary>
        /// HasDetails lets lists show whether details exist without sending the text itself; null
        /// and empty both count as no details.
        /// </summary>
        public static EventSummary ToSummary(this Event e)
        {
            var model = new EventSummary
            {
                Id = e.Id,
                Date = e.Date,
                Operation = e.Operation,
                Success = e.Success,
                HasDetails = !String.IsNullOrEmpty(e.Details),
                ClientLibId = e.ClientLibId,
                ClientLibVersion = e.ClientLibVersion
            };
            return model;
        }

        public static EventModel ToModel(this Event e)
        {
            var model = new EventModel
            {
                Id = e.Id,
                Date = e.Date,
                Operation = e.Operation,
                Success = e.Success,
                HasDetails = !String.IsNullOrEmpty(e.Details),
                Details = e.Details
            };
            return model;
        }

        /// <summary>
        /// The summary omits email and permission flags, which the full model below adds.
        /// </summary>
        public static UserSummary ToSummary(this ApplicationUser e)
        {
            var model = new UserSummary
            {
                Id = e.Id,
                Username = e.UserName,
                IsBlocked = e.IsBlocked,
				CustomerId = e.CustomerId
			};
            return model;
        }

        public static UserModel ToModel(this ApplicationUser e)
        {
            var model = new UserModel
            {
                Id = e.Id,
                Username = e.UserName,
                Email = e.Email,
                IsAdmin = e.IsAdmin,
                HasPassword = e.HasPassword,
                CanDelete = e.CanDelete,
                CustomerId = e.CustomerId,
                IsBlocked = e.IsBlocked
            };
            return model;
        }

        /// <summary>
        /// Id is the time zone identifier and DisplayName is its display text.
        /// </summary>
        public static Api.System.TimeZoneSummary ToSummary(this TimeZoneInfo e)
        {
            return new Api.System.TimeZoneSummary
            {
                Id = e.Id,
                DisplayName = e.DisplayName,
            };
        }

        /// <summary>
        /// Id is the culture name, such as pt-BR, and the display name is always the English one,
        /// whatever the current UI culture.
        /// </summary>
        public static Api.System.CultureSummary ToSummary(this System.Globalization.CultureInfo e)
        {
            return new Api.System.CultureSummary
            {
                Id = e.Name,
                DisplayName = e.EnglishName
            };
        }

        /// <summary>
        /// Maps the date format choice to a standard .NET date and time format string: G is general
        /// with long time, g is general with short time, f is full date with short time, and F is
        /// full date with long time. Unknown values give an empty string.
        /// </summary>
        public static string ToFormat(this DateFormats e)
        {
            switch(e)
            {
                case DateFormats.Short: return "G";
                case DateFormats.Medium: return "g";
                case DateFormats.Long: return "f";
                case DateFormats.Full: return "F";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Time zone and culture are optional and become null summaries when they are unset.
        /// </summary>
        public static Api.Setting.RegionAndTimeModel ToModel(this RegionAndTime e)
        {
            return new Api.Setting.RegionAndTimeModel
            {
                TimeZone = e.TimeZone?.ToSummary(),
                DateFormat = e.DateFormat,
                Culture = e.Culture?.ToSummary()
            };
        }

        /// <summary>
        /// Only the preference for storing transaction details is exposed as an account setting.
        /// </summary>
        public static Api.Account.AccountSettingsModel ToSettingsModel(this ApplicationUser e)
        {
            return new Api.Account.AccountSettingsModel
            {
                StoreTransactionDetails = e.StoreTransactionDetails
            };
        }

        /// <summary>
        /// HexValue is derived from Value, so clients can read the digest as bytes or as a hex
        /// string. Both are null when Value is null.
        /// </summary>
        public static DigestAlgorithmAndValueModel ToModel(this DigestAlgorithmAndValue e)
        {
            return new DigestAlgorithmAndValueModel
            {
                Algorithm = e.Algorithm.ToModel(),
                Value = e.Value,
                HexValue = (e.Value != null) ? Util.ConvertToHexString(e.Value) : null,
            };
        }

        /// <summary>
        /// Accepts either form a client may send. Non-empty Value bytes win; otherwise a non-empty
        /// HexValue is decoded; otherwise the value is null. For example, an empty Value array with
        /// HexValue set still uses the bytes parsed from the hex string.
        /// </summary>
        public static DigestAlgorithmAndValue ToObject(this DigestAlgorithmAndValueModel m)
        {
            var alg = m.Algorithm.ToObject();
            var value = null as byte[];
            if (m.Value != null && m.Value.Length > 0)
            {
                value = m.Value;
            }
            else if (!String.IsNullOrEmpty(m.HexValue))
            {
                value = Util.ConvertHexStringToBytes(m.HexValue);
            }
            return new DigestAlgorithmAndValue(alg, value);
        }

        /// <summary>
        /// Overload for library algorithm values. It converts the algorithm first, which throws for
        /// unsupported digests.
        /// </summary>
        public static DigestAlgorithmAndValueModel GetDigestAlgorithmAndValue(DigestAlgorithm alg, byte[] value)
        {
            return GetDigestAlgorithmAndValue(alg.ToModel(), value);
        }

        /// <summary>
        /// Builds the model directly from an API algorithm value and derives the hex form from the
        /// bytes.
        /// </summary>
        public static DigestAlgorithmAndValueModel GetDigestAlgorithmAndValue(DigestAlgorithms alg, byte[] value)
        {
            return new DigestAlgorithmAndValueModel
            {
                Algorithm = alg,
                Value = value,
                HexValue = (value != null) ? Util.ConvertToHexString(value) : null,
			};
        }

        /// <summary>
        /// Returns null when either the algorithm or the value is missing, so such signers get no
        /// Signature model instead of an exception.
        /// </summary>
        public static SignatureAlgorithmAndValueModel GetSignatureAlgorithmAndValue(SignatureAlgorithm alg, byte[] value)
        {
            if (alg == null || value == null) return null;            
            return new SignatureAlgorithmAndValueModel
            {
                AlgorithmIdentifier = alg.ToModel(),
                Value = value,
                HexValue = (value != null) ? Util.ConvertToHexString(value) : null,
			};
        }

        /// <summary>
        /// The request digest goes through the DigestAlgorithmAndValue ToModel, so its hex form is
        /// included.
        /// </summary>
        public static TimestampRequestModel ToModel(this TimestampRequest e)
        {
            return new TimestampRequestModel
            {
                Id = e.Id,
                Digest = e.Digest.ToModel(),
                Date = e.Date,
                Success = e.Success,
            };
        }

		/// <summary>
		/// Builds the library's ID resolution table from the request, with IncludeXmlIdAttribute
		/// defaulting to true when the client omits it. Global entries take only an attribute name
		/// and namespace. Element entries pair an element name and namespace with an attribute name
		/// and namespace. Null lists add nothing.
		/// </summary>
		public static Pki.Xml.XmlIdResolutionTable ToObject(this Api.XmlSignature.XmlIdResolutionTableModel m)
		{
			var idTable = new Pki.Xml.XmlIdResolutionTable(m.IncludeXmlIdAttribute ?? true);
			if (m.GlobalIdAttributes != null)
			{
				foreach (var attr in m.GlobalIdAttributes)
				{
					idTable.AddGlobalIdAttribute(attr.LocalName, attr.Namespace);
				}
			}
			if (m.ElementIdAttributes != null)
			{
				foreach (var attr in m.ElementIdAttributes)
				{
					idTable.SetElementIdAttribute(attr.Element.LocalName, attr.Element.Namespace, attr.Attribute.LocalName, attr.Attribute.Namespace);
				}
			}
			return idTable;
		}

		/// <summary>
		/// Attributes is always a list, empty when the element has none, so clients need no null
		/// check.
		/// </summary>
		public static Api.XmlSignature.XmlElementModel ToModel(this XmlElement e)
		{
			var model = new Api.XmlSignature.XmlElementModel
			{
				LocalName = e.LocalName,
				NamespaceUri = e.NamespaceURI
			};
			model.Attributes = new List<Api.XmlSignature.XmlAttributeModel>();
			if (e.Attributes != null && e.Attributes.Count > 0)
			{
				for (var i = 0; i < e.Attributes.Count; i++)
				{
					var attr = e.Attributes[i];
					model.Attributes.Add(new Api.XmlSignature.XmlAttributeModel
					{
						LocalName = attr.LocalName,
						Value = attr.Value,
						NamespaceUri = attr.NamespaceURI
					});
				}
			}
			return model;
		}

		/// <summary>
		/// The policy hash goes through GetDigestAlgorithmAndValue, which adds its hex form; an
		/// unsupported hash algorithm throws.
		/// </summary>
		public static SignaturePolicyIdentifierModel ToModel(this Pki.Xml.XmlPolicyIdentifier o)
		{
			return new SignaturePolicyIdentifierModel
			{
				Digest = GetDigestAlgorithmAndValue(o.SigPolicyHash.Algorithm, o.SigPolicyHash.Value),
				Oid = o.SigPolicyId,
				Uri = o.SigPolicyUri
			};
		}

		/// <summary>
		/// Converts several XML signatures at once. Each gets its validation results from vrs,
		/// looked up with the signature object as the key. Each also gets the first blockchain
		/// stamp whose digest equals the signature value hashed with that stamp's algorithm. Output
		/// order follows the input sequence, and signatures absent from vrs get no results.
		/// </summary>
		public static List<Api.XmlSignature.XmlSignatureModel> ToModel(this IEnumerable<Pki.Xml.XmlSignature> signatures, IDictionary<Pki.Xml.XmlSignature, ValidationResults> vrs = null, IEnumerable<SignatureStampInfo> bstamps = null)
		{
			var list = new List<Api.XmlSignature.XmlSignatureModel>();
			foreach (var signature in signatures)
			{
				var bstamp = bstamps?.FirstOrDefault(b => DigestUtil.CalculateHash(signature.SignatureValue, b.SignatureHash.Algorithm.MapFromBStamper()).SequenceEqual(b.SignatureHash.Digest));
				ValidationResults vr = null;
				if (vrs != null && vrs.ContainsKey(signature))
				{
					vr = vrs[signature];
				}
				list.Add(signature.ToModel(vr, bstamp));
			}
			return list;
		}

		/// <summary>
		/// CertifiedDateReference is the generation time of the first signature timestamp, or null
		/// when there is none. Timestamp lists are converted from each timestamp's encapsulated CMS
		/// timestamp.
		/// </summary>
		public static Api.XmlSignature.XmlSignatureModel ToModel(this Pki.Xml.XmlSignature s, ValidationResults vr = null, SignatureStampInfo bstamp = null)
		{
			var model = new Api.XmlSignature.XmlSignatureModel
			{
				SignedElement = s.SignedElement?.ToModel(),
				Type = s.SignedEntityType,
				Certificate = s.SigningCertificate.ToModel(),
				CertifiedDateReference = s.SignatureTimestamps.Any() ? (DateTimeOffset?)s.SignatureTimestamps.First().EncapsulatedTimestamp.GenTime : (DateTimeOffset?)null,
				Signature = GetSignatureAlgorithmAndValue(s.SignatureAlgorithm, s.SignatureValue),
				SignaturePolicy = s.PolicyIdentifier?.ToModel(),
				SigningTime = s.SigningTime,
				Timestamps = s.SignatureTimestamps?.ConvertAll(t => t.EncapsulatedTimestamp.ToModel()),
				ArchiveTimestamps = s.ArchiveTimestamps?.ConvertAll(t => t.EncapsulatedTimestamp.ToModel()),
				BStamp = bstamp == null ? null : bstamp.ToModel()
			};

			var model2 = model;

			// Validation results are attached only when provided; otherwise ValidationResults is
			// left unset.
			if (vr != null)
			{
				model2.ValidationResults = vr.ToModel();
			}

			return model2;
		}

        /// <summary>
        /// A null list gives an empty namespace manager instead of null, so callers can always pass
        /// the result on.
        /// </summary>
        public static Pki.Xml.NamespaceManager ToObject(this List<Api.XmlSignature.NamespaceModel> model)
		{
			var nsm = new Pki.Xml.NamespaceManager();
			if (model != null)
			{
				model.ForEach(n => nsm.AddNamespace(n.Prefix, n.Uri));
			}
			return nsm;
		}

		/// <summary>
		/// Converts the library's automatic positioning back to the API form, with enum fields
		/// mapped by name through ConvertEnum. PageOptimization stays unset when the source has
		/// none.
		/// </summary>
		public static PadesVisualPositioningModel ToModel(this Pki.Pades.PadesVisualAutoPositioning obj)
		{
			var model = new PadesVisualPositioningModel
			{
				PageNumber = obj.PageNumber,
				MeasurementUnits = ConvertEnum<PadesMeasurementUnits>(obj.MeasurementUnits),
				Auto = new PadesVisualAutoPositioningModel
				{
					Container = obj.Container.ToModel(),
                    SignatureRectangleSize = obj.SignatureRectangleSize.ToModel(),
                    RowSpacing = obj.RowSpacing,
                    HorizontalDirection = ConvertEnum<AutoPositioningHorizontalDirections>(obj.HorizontalDirection),
                    VerticalDirection = ConvertEnum<AutoPositioningVerticalDirections>(obj.VerticalDirection)
				}
			};
			if (obj.PageOptimization != null) model.PageOptimization = obj.PageOptimization.ToModel();
			return model;
		}

        /// <summary>
        /// PaperSize and CustomPaperSize are copied only when set, so the model shows which of the
        /// two describes the page.
        /// </summary>
        public static PadesPageOptimizationModel ToModel(this Pki.Pades.PadesPageOptimization obj)
		{
			var model = new PadesPageOptimizationModel
			{
				PageOrientation = ConvertEnum<PageOrientations>(obj.PageOrientation)
			};
			if (obj.PaperSize.HasValue) model.PaperSize = ConvertEnum<PaperSizes>(obj.PaperSize);
			if (obj.CustomPaperSize != null) model.CustomPaperSize = obj.CustomPaperSize.ToModel();
			return model;
		}

		public static PadesSizeModel ToModel(this Pki.Pades.PadesSize obj)
		{
			var model = new PadesSizeModel
			{
				Width = obj.Width,
				Height = obj.Height
			};
			return model;
		}

        public static PadesVisualRectangleModel ToModel(this Pki.Pades.PadesVisualRectangle obj)
        {
            var model = new PadesVisualRectangleModel
            {
                Bottom = obj.Bottom,
                Height = obj.Height,
                Left = obj.Left,
                Right = obj.Right,
                Top = obj.Top,
                Width = obj.Width
            };
            return model;
        }

		/// <summary>
		/// Builds the library's visual representation for a PAdES signature from the request. The
		/// options supply fallback page optimization and measurement units for the position, and
		/// text placeholders are filled from signerCertificate. Text and Image may each be null,
		/// but Position must be present.
		/// </summary>
		public static Pades.PadesVisualRepresentation2 ToEntity(this PadesVisualRepresentationModel model, PadesSignatureOptions options, PKCertificate signerCertificate)
        {
            var entity = new Pades.PadesVisualRepresentation2();
			entity.Text = textFromModel(model.Text, signerCertificate);
            entity.Position = visualPositionFromModel(model.Position, options);
            entity.Image = imageFromModel(model.Image);
			return entity;
        }

        /// <summary>
        /// Replaces {{tag}} placeholders with signer certificate data. Each tag maps to a function,
        /// so a value is computed only when its placeholder occurs. For example, with text "Signed
        /// by {{name}}" and a certificate whose Responsavel is empty and whose common name is X,
        /// the result is "Signed by X". Unknown tags are left as written.
        /// </summary>
        private static string replaceTextTags(string text, PKCertificate signerCertificate)
        {
			var tags = new Dictionary<string, Func<string>>()
			{
                { "name", () => getSignerName(signerCertificate) },
                { "national_id", () => getSignerNationalId(signerCertificate) },
                { "email", () => signerCertificate.EmailAddress },
                { "subject_cn", () => signerCertificate.SubjectName.CommonName },
                { "issuer_cn", () => signerCertificate.IssuerName.CommonName },

                { "br_cpf", () => signerCertificate.PkiBrazil.CPF },
                { "br_cpf_formatted", () => signerCertificate.PkiBrazil.CpfFormatted },
                { "br_cpf_masked", () => maskCpf(signerCertificate.PkiBrazil.CPF) },
                { "br_cnpj", () => signerCertificate.PkiBrazil.Cnpj },
                { "br_cnpj_formatted", () => signerCertificate.PkiBrazil.CnpjFormatted },
                { "br_responsavel", () => signerCertificate.PkiBrazil.Responsavel },
                { "br_nome_social", () => signerCertificate.PkiBrazil.NomeSocial },
                { "br_company", () => signerCertificate.PkiBrazil.CompanyName },
                { "br_oab_numero", () => signerCertificate.PkiBrazil.OabNumero },
                { "br_oab_uf", () => signerCertificate.PkiBrazil.OabUF },
                { "br_rg_numero", () => signerCertificate.PkiBrazil.RGNumero },
                { "br_rg_numero_masked", () => maskGeneral(signerCertificate.PkiBrazil.RGNumero) },
                { "br_rg_emissor", () => signerCertificate.PkiBrazil.RGEmissor },
                { "br_rg_uf", () => signerCertificate.PkiBrazil.RGEmissorUF },
            };
			// alias from before (English names only)
			tags["signerName"] = tags["name"];
			tags["signerEmail"] = tags["email"];
			tags["signerNationalId"] = tags["national_id"];
			tags["issuerCommonName"] = tags["issuer_cn"];

            // also keep legacy names for backwards compatibility
            tags["br_oab_numbero"] = tags["br_oab_numero"];

            // text must be non-null, because Contains is called on it below.
            var sb = new StringBuilder(text);

			foreach (var tag in tags)
			{
				var key = "{{" + tag.Key + "}}";
				// Presence is tested on the original text, not the builder. A placeholder
				// introduced by a substituted value is therefore replaced only if the same
				// placeholder already appeared in the original.
				if (text.Contains(key))
				{
					sb.Replace(key, tag.Value());
				}
			}

			return sb.ToString();
        }

        /// <summary>
        /// Prefers the Brazilian Responsavel field, then the subject common name, and finally the
        /// full subject name string, so some text is returned for any certificate.
        /// </summary>
        private static string getSignerName(PKCertificate signerCertificate)
        {
            if (!String.IsNullOrEmpty(signerCertificate.PkiBrazil.Responsavel))
            {
                return signerCertificate.PkiBrazil.Responsavel;
            }
            if (!String.IsNullOrEmpty(signerCertificate.SubjectName.CommonName))
            {
                return signerCertificate.SubjectName.CommonName;
            }
            return signerCertificate.SubjectName.ToString();
        }

        /// <summary>
        /// Returns the first national identifier found, checking Brazil, Italy, Ecuador, Paraguay,
        /// Peru and Argentina in that order. If none is set, or if reading any of them throws, the
        /// result is an empty string. A throw while reading an earlier country ends the search, so
        /// later countries are not tried.
        /// </summary>
        private static string getSignerNationalId(PKCertificate signerCertificate)
        {
            try
            {
                if (signerCertificate.PkiBrazil.CPF != null)
                {
                    return signerCertificate.PkiBrazil.CPF;
                }
                if (signerCertificate.PkiItaly.CodiceFiscale != null)
                {
                    return signerCertificate.PkiItaly.CodiceFiscale;
                }
                if (signerCertificate.PkiEcuador.CedulaDeIdentidad != null)
                {
                    return signerCertificate.PkiEcuador.CedulaDeIdentidad;
                }
                if (signerCertificate.PkiParaguay.CI != null)
                {
                    return signerCertificate.PkiParaguay.CI;
                }
                if (signerCertificate.PkiPeru.DNI != null)
                {
                    return signerCertificate.PkiPeru.DNI;
                }
                if (signerCertificate.PkiArgentina.Cuit != null)
                {
                    return signerCertificate.PkiArgentina.Cuit;
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        private static string maskCpf(string cpf)
        {
            return Util.MaskCpf(cpf);
        }

        private static string maskGeneral(string data)
        {
            return Util.MaskGeneral(data);
        }

		/// <summary>
		/// Returns null when no text is requested. Otherwise it replaces placeholders in the text,
		/// maps the horizontal alignment by name with Left as the default, and converts the
		/// optional container rectangle.
		/// </summary>
		private static Pades.PadesVisualText textFromModel(PadesVisualTextModel model, PKCertificate signerCertificate)
		{
			if (model == null) return null;

			return new Pades.PadesVisualText
			{
				FontSize = model.FontSize,
				CustomText = replaceTextTags(model.Text, signerCertificate),
				HorizontalAlign = ConvertEnum<Pades.PadesTextHorizontalAlign>(model.HorizontalAlign ?? PadesTextHorizontalAlign.Left),
				IncludeSigningTime = model.IncludeSigningTime,
                Container = model.Container?.ToModel()
			};
		}

		/// <summary>
		/// Chooses between automatic and manual positioning. Auto wins when both Auto and Manual
		/// are filled, and having neither throws InvalidPadesPadesVisualRepresentation.
		/// </summary>
		private static Pades.PadesVisualPositioning visualPositionFromModel(PadesVisualPositioningModel model, PadesSignatureOptions options)
		{
			var pageOptimization = model.PageOptimization ?? options.PageOptimization;

			// A value on the position overrides the one in the options; when both are null,
			// Centimeters is used.
			var measurementUnits = model.MeasurementUnits ?? options.MeasurementUnits ?? PadesMeasurementUnits.Centimeters;

            if (model.Auto != null)
			{
				// sizeFromModel is called without acceptNull, so automatic positioning without
				// SignatureRectangleSize throws.
				var position = new Pades.PadesVisualAutoPositioning
				{
					PageNumber = model.PageNumber,
					PageOptimization = pageOptFromModel(pageOptimization),
					MeasurementUnits = unitsFromModel(measurementUnits),
					Container = model.Auto.Container?.ToModel(),
					SignatureRectangleSize = sizeFromModel(model.Auto.SignatureRectangleSize),
					RowSpacing = model.Auto.RowSpacing,
					HorizontalDirection = horizontalDirectionFromModel(model.Auto.HorizontalDirection),
					VerticalDirection = verticalDirectionFromModel(model.Auto.VerticalDirection)
				};
				return position;
			}
			else if (model.Manual != null)
			{
				// The manual rectangle is converted by the PadesVisualRectangleModel ToModel
				// further below.
				var position = new Pades.PadesVisualManualPositioning
				{
					PageNumber = model.PageNumber,
					PageOptimization = pageOptFromModel(pageOptimization),
					MeasurementUnits = unitsFromModel(measurementUnits),
					SignatureRectangle = model.Manual.ToModel()
				};
				return position;
			}
			else
			{
				throw new TelreToException(ErrorCodes.InvalidPadesPadesVisualRepresentation, "PadesPositionModel must have either Auto or Manual fields filled");
			}
		}

        public static Pades.PadesVisualRectangle ToModel(this PadesVisualRectangleModel model)
        {
            return new Pades.PadesVisualRectangle
            {
                Bottom = model.Bottom,
                Height = model.Height,
                Left = model.Left,
                Right = model.Right,
                Top = model.Top,
                Width = model.Width
            };
        }

        /// <summary>
        /// Maps by member name, so both PadesMeasurementUnits enums must keep matching names.
        /// </summary>
        private static Pades.PadesMeasurementUnits unitsFromModel(PadesMeasurementUnits model)
		{
            return (Pades.PadesMeasurementUnits)Enum.Parse(typeof(Pades.PadesMeasurementUnits), model.ToString());
		}

		/// <summary>
		/// Null means no page optimization. Otherwise each part is converted, and a missing custom
		/// size may stay null.
		/// </summary>
		private static Pades.PadesPageOptimization pageOptFromModel(PadesPageOptimizationModel model)
		{
            if (model == null) return null;

			Pades.PadesPageOptimization obj = new Pades.PadesPageOptimization
			{
				PaperSize = paperSizeFromModel(model.PaperSize),
				CustomPaperSize = sizeFromModel(model.CustomPaperSize, true),
				PageOrientation = pageOrientationFromModel(model.PageOrientation)
			};
			return obj;
		}

		/// <summary>
		/// Null and unrecognized values fall back to Auto.
		/// </summary>
		private static Pades.PageOrientations pageOrientationFromModel(PageOrientations? model)
		{
			if (model == null) return Pades.PageOrientations.Auto;

			switch (model)
			{
				case PageOrientations.Auto: return Pades.PageOrientations.Auto;
				case PageOrientations.Portrait: return Pades.PageOrientations.Portrait;
				case PageOrientations.Landscape: return Pades.PageOrientations.Landscape;
				default: return Pades.PageOrientations.Auto;
			}
		}

        /// <summary>
        /// Null and unrecognized values fall back to UpThenDown.
        /// </summary>
        private static Pades.AutoPositioningVerticalDirections verticalDirectionFromModel(AutoPositioningVerticalDirections? model)
        {
            if (model == null) return Pades.AutoPositioningVerticalDirections.UpThenDown;

            switch (model)
            {
                case AutoPositioningVerticalDirections.UpThenDown: return Pades.AutoPositioningVerticalDirections.UpThenDown;
                case AutoPositioningVerticalDirections.DownThenUp: return Pades.AutoPositioningVerticalDirections.DownThenUp;
                default: return Pades.AutoPositioningVerticalDirections.UpThenDown;
            }
        }

        /// <summary>
        /// Null and unrecognized values fall back to LeftThenRight.
        /// </summary>
        private static Pades.AutoPositioningHorizontalDirections horizontalDirectionFromModel(AutoPositioningHorizontalDirections? model)
        {
            if (model == null) return Pades.AutoPositioningHorizontalDirections.LeftThenRight;

            switch (model)
            {
                case AutoPositioningHorizontalDirections.LeftThenRight: return Pades.AutoPositioningHorizontalDirections.LeftThenRight;
                case AutoPositioningHorizontalDirections.RightThenLeft: return Pades.AutoPositioningHorizontalDirections.RightThenLeft;
                default: return Pades.AutoPositioningHorizontalDirections.LeftThenRight;
            }
        }

		/// <summary>
		/// Null stays null, so no fixed paper size is set. Other and any unrecognized value become
		/// A4, so a request with Other still carries a concrete paper size alongside any custom
		/// size.
		/// </summary>
		private static Pades.PaperSizes? paperSizeFromModel(PaperSizes? model)
		{
			if (model == null) return null;

			switch (model)
			{
				case PaperSizes.A4: return Pades.PaperSizes.A4;
				case PaperSizes.A3: return Pades.PaperSizes.A3;
				case PaperSizes.Letter: return Pades.PaperSizes.Letter;
				case PaperSizes.Tabloid: return Pades.PaperSizes.Tabloid;
				case PaperSizes.Legal: return Pades.PaperSizes.Legal;
				case PaperSizes.Statement: return Pades.PaperSizes.Statement;
				case PaperSizes.Executive: return Pades.PaperSizes.Executive;
				case PaperSizes.A0: return Pades.PaperSizes.A0;
				case PaperSizes.A1: return Pades.PaperSizes.A1;
				case PaperSizes.A2: return Pades.PaperSizes.A2;
				case PaperSizes.A5: return Pades.PaperSizes.A5;
				case PaperSizes.A6: return Pades.PaperSizes.A6;
				case PaperSizes.Other:
				default:
					return Pades.PaperSizes.A4;
			}
		}

		/// <summary>
		/// acceptNull separates optional sizes, such as a custom paper size, from required ones,
		/// such as the automatic signature rectangle, which throws a plain Exception when missing.
		/// </summary>
		private static Pades.PadesSize sizeFromModel(PadesSizeModel model, bool acceptNull = false)
		{
			if (model == null)
			{
				if (acceptNull)
				{
					return null;
				}
				else
				{
					throw new Exception("PadesSizeModel expected, encountered null");
				}
			}
			return new Pades.PadesSize(model.Width, model.Height);
		}

		/// <summary>
		/// Returns null when no image is requested; otherwise it loads the bytes from inline
		/// content or a URL. Opacity is passed through as given, and both alignments default to
		/// Center.
		/// </summary>
		private static Pades.PadesVisualImage imageFromModel(PadesVisualImageModel model)
		{
			if (model == null) return null;

			string mimeType;
			var content = resolveResource(model.Resource, out mimeType);

			return new Pades.PadesVisualImage
			{
				Content = content,
				Opacity = (model.Opacity == null) ? null : (double?)model.Opacity,
				HorizontalAlign = horizontalAlignFromModel(model.HorizontalAlign),
				VerticalAlign = verticalAlignFromModel(model.VerticalAlign)
			};
		}

		private static Pades.PadesHorizontalAlign horizontalAlignFromModel(PadesHorizontalAlign? model)
		{
			if (model == null)
			{
				return Pades.PadesHorizontalAlign.Center;
			}
			return (Pades.PadesHorizontalAlign)Enum.Parse(typeof(Pades.PadesHorizontalAlign), model.ToString());
		}

		private static Pades.PadesVerticalAlign verticalAlignFromModel(PadesVerticalAlign? model)
		{
			if (model == null)
			{
				return Pades.PadesVerticalAlign.Center;
			}
			return (Pades.PadesVerticalAlign)Enum.Parse(typeof(Pades.PadesVerticalAlign), model.ToString());
		}

		/// <summary>
		/// Inline Content takes precedence over Url. A URL must be absolute and use http or https,
		/// otherwise a plain Exception is thrown. It is then downloaded synchronously with
		/// WebClient, and any download failure propagates. A resource with neither content nor URL
		/// throws. mimeType is copied from the resource in every case, and resource must be
		/// non-null.
		/// </summary>
		private static byte[] resolveResource(ResourceContentOrReference resource, out string mimeType)
		{
			mimeType = resource.MimeType;

			if (resource.Content != null)
			{
				return resource.Content;
			}
			else if (!String.IsNullOrEmpty(resource.Url))
			{
				Uri uri;
				if (!Uri.TryCreate(resource.Url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
				{
					throw new Exception("Invalid url: " + resource.Url);
				}
				var wc = new System.Net.WebClient();
				return wc.DownloadData(uri);
			}
			else
			{
				throw new Exception("The resource must contain either a content or a url");
			}
		}

		/// <summary>
		/// Alpha is a percentage, with null treated as 100, scaled to the byte range by multiplying
		/// by 2.55 and truncating. The color components are passed unchanged. Color.FromArgb throws
		/// ArgumentException if any resulting component falls outside 0 to 255.
		/// </summary>
		public static System.Drawing.Color ToEntity(this ColorModel model)
		{
            return Color.FromArgb((int)((model.Alpha ?? 100d) * 2.55), model.Red, model.Green, model.Blue);
		}

        /// <summary>
        /// Builds a PDF mark from the request. Units and page optimization come from
        /// coordinatesSystem, not from the mark itself. The defaults are a transparent background,
        /// a black border, Centimeters, all pages and page option number 0. When signerCertificate
        /// is null, text sections keep their placeholders unreplaced.
        /// </summary>
        public static Pki.Pdf.PdfMark ToEntity(this PdfMarkModel model, IPdfCoordinatesSystem coordinatesSystem, PKCertificate signerCertificate = null)
        {
            var entity = new Pki.Pdf.PdfMark
            {
                Container = model.Container?.ToModel(),
                Elements = model.Elements.ConvertAll(e => elementFromModel(e, signerCertificate)),
                BorderWidth = model.BorderWidth,
                BackgroundColor = (model.BackgroundColor == null) ? Color.Transparent : model.BackgroundColor.ToEntity(),
                BorderColor = (model.BorderColor == null) ? Color.Black : model.BorderColor.ToEntity(),
                MeasurementUnits = unitsFromModel(coordinatesSystem.MeasurementUnits ?? PadesMeasurementUnits.Centimeters),
                PageOption = ConvertEnum<Pki.Pdf.PdfMarkPageOptions>(model.PageOption ?? PdfMarkPageOptions.AllPages),
                PageOptionNumber = model.PageOptionNumber ?? 0
            };
			// Page optimization is set only when the coordinate system provides one; otherwise the
			// mark keeps its own default.
			if (coordinatesSystem.PageOptimization != null) entity.PageOptimization = pageOptFromModel(coordinatesSystem.PageOptimization);
			return entity;
        }

        /// <summary>
        /// Dispatches on ElementType, and each element kind checks its own required fields. An
        /// unknown type throws InvalidPadesPdfMark.
        /// </summary>
        private static Pki.Pdf.PdfMarkElement elementFromModel(PdfMarkElementModel model, PKCertificate signerCertificate)
        {
            switch(model.ElementType)
            {
                case PdfMarkElementType.Text:
                    return pdfTextFromModel(model, signerCertificate);
                case PdfMarkElementType.Image:
                    return pdfImageFromModel(model);
                case PdfMarkElementType.QRCode:
                    return pdfImageFromQRCodeModel(model);
                default:
                    throw new TelreToException(ErrorCodes.InvalidPadesPdfMark, "Unknown pdf mark element type " + model.ElementType);
            }
        }

        /// <summary>
        /// Needs at least one text section. Alignment defaults to Left and Top, opacity defaults to
        /// 100, and the rotation must be a multiple of 90.
        /// </summary>
        private static Pki.Pdf.PdfMarkText pdfTextFromModel(PdfMarkElementModel model, PKCertificate signerCertificate)
        {
            if (model.TextSections == null || !model.TextSections.Any())
            {
                throw new TelreToException(ErrorCodes.PadesInvalidElement, "A PDF mark of type text must have at least one text section");
            }
            var pdfMarkText = new Pki.Pdf.PdfMarkText
            {
                RelativeContainer = model.RelativeContainer?.ToModel(),
                Rotation = rotationFromInt(model.Rotation),
                Align = ConvertEnum<Pades.PadesHorizontalAlign>(model.Align ?? PadesHorizontalAlign.Left),
                VerticalAlign = ConvertEnum<Pades.PadesVerticalAlign>(model.VerticalAlign ?? PadesVerticalAlign.Top),
				Opacity = model.Opacity ?? 100d
            };
            // Sections keep their order. Each section's color defaults to black, and its style is
            // mapped by name through ConvertEnum.
            pdfMarkText.AddSections(
                model.TextSections.ConvertAll(t => new Pki.Pdf.PdfTextSection
                {
                    Color = (t.Color == null) ? Color.Black : t.Color.ToEntity(),
                    FontSize = t.FontSize,
                    Style = ConvertEnum<Pki.Pdf.PdfTextStyle>(t.Style),
                    Text = signerCertificate == null ? t.Text : replaceTextTags(t.Text, signerCertificate)
                })
            );
            return pdfMarkText;
        }

        /// <summary>
        /// Needs both Image and Image.Resource. Opacity comes from the image first, then the
        /// element, then 100.
        /// </summary>
        private static Pki.Pdf.PdfMarkImage pdfImageFromModel(PdfMarkElementModel model)
        {
            if (model.Image == null) throw new TelreToException(ErrorCodes.PadesInvalidElement, "A PDF mark of type image must have the Image field filled");
            if (model.Image.Resource == null) throw new TelreToException(ErrorCodes.PadesInvalidElement, "A PDF mark of type image must have the Image.Resource field filled");

			string mimeType;
            var content = resolveResource(model.Image.Resource, out mimeType);

			var image = new Pki.Pdf.PdfMarkImage
			{
                RelativeContainer = model.RelativeContainer?.ToModel(),
                Rotation = rotationFromInt(model.Rotation),
                ImageContent = content,
				Opacity = model.Image.Opacity ?? model.Opacity ?? 100d
			};
			return image;
        }

        /// <summary>
        /// Renders QRCodeData as a PNG with QRCoder, using medium error correction, 10 pixels per
        /// module and black on white. The quiet zone is drawn only when QRCodeDrawQuietZones is
        /// true. The image is then placed like any other image element, and empty data throws.
        /// </summary>
        private static Pki.Pdf.PdfMarkImage pdfImageFromQRCodeModel(PdfMarkElementModel model)
        {
            if (String.IsNullOrEmpty(model.QRCodeData)) throw new TelreToException(ErrorCodes.PadesInvalidElement, "A PDF mark of type QRCode must have the QRCodeData field filled");
			byte[] content;
			using (var qrGenerator = new QRCoder.QRCodeGenerator())
			{
				using (var qrCodeData = qrGenerator.CreateQrCode(model.QRCodeData, QRCoder.QRCodeGenerator.ECCLevel.M))
				{
					using (var qrCode = new QRCoder.QRCode(qrCodeData))
					{
						var qr = qrCode.GetGraphic(10, Color.Black, Color.White, model.QRCodeDrawQuietZones ?? false);
						using (var m = new MemoryStream())
						{
							qr.Save(m, ImageFormat.Png);
							content = m.ToArray();
						}
					}
				}
			}
			var image = new Pki.Pdf.PdfMarkImage
			{
				RelativeContainer = model.RelativeContainer?.ToModel(),
				Rotation = rotationFromInt(model.Rotation),
				ImageContent = content,
				Opacity = model.Opacity ?? 100d
			};
			return image;
        }

        /// <summary>
        /// Normalizes degrees into 0 to 359 before checking the multiple-of-90 rule, so negative
        /// and large values are accepted. For example, -90 gives -90 % 360 = -90, plus 360 = 270;
        /// 450 gives 90; 45 throws ArgumentException. The cast relies on PdfMarkRotation's numeric
        /// values being these degree counts.
        /// </summary>
        private static Pki.Pdf.PdfMarkRotation rotationFromInt(int rotation)
        {
            rotation = rotation % 360;
            if (rotation < 0) rotation += 360;
            if (rotation % 90 != 0) throw new ArgumentException("Only rotations multiples of 90 degrees (0, 90, 180, 270) are allowed");
            return (Pki.Pdf.PdfMarkRotation)rotation;
		}

        /// <summary>
        /// Counts the invoice's transactions per type code and parameter, separating successes from
        /// failures. Grouping and counting run in the database query. After ToList the rows are in
        /// memory, where EnumEncoding.GetValue turns each stored code back into a TransactionTypes
        /// value. The common invoice fields are then filled by fillSummary.
        /// </summary>
        public static Api.Invoice.InvoiceModel ToModel(this Invoice invoice, ApplicationDbContext dbContext)
        {
            List<Api.Transaction.TransactionCountModel> transactions = dbContext.ApiTransactions
                .Where(t => t.InvoiceId == invoice.Id)
                .GroupBy(t => new { t.TypeCode, t.Parameter })
                .Select(t => new
                {
                    TypeCode = t.Key.TypeCode,
                    Parameter = t.Key.Parameter,
                    Count = new Api.Billing.CountEntry
                    {
                        Success = t.Count(tr => tr.Success),
                        Fail = t.Count(tr => !tr.Success),
                    }
                })
                .ToList()
                .ConvertAll(r => new Api.Transaction.TransactionCountModel
                {
                    Type = EnumEncoding.GetValue<TransactionTypes>(r.TypeCode),
                    Parameter = r.Parameter,
                    Count = r.Count,
                });

            return fillSummary(invoice, new Api.Invoice.InvoiceModel
            {
                Transactions = transactions
            });
        }

		public static Api.Invoice.InvoiceSummary ToSummary(this Invoice invoice)
        {
            return fillSummary(invoice, new Api.Invoice.InvoiceSummary());
        }

        /// <summary>
        /// Shared by the summary and the full model. Name is the year and month of the day before
        /// MaxDate, so a MaxDate on the first day of a month names the previous month.
        /// </summary>
        private static T fillSummary<T>(Invoice invoice, T model) where T : Api.Invoice.InvoiceSummary
        {

            model.Id = invoice.Id;
            model.DateCreated = invoice.DateCreated;
            model.MaxDate = invoice.MaxDate;
            model.Name = invoice.MaxDate.AddDays(-1).ToString("yyyy-MM");

            return model;
        }

        /// <summary>
        /// Lets a dictionary of signers and their validation results be projected entry by entry.
        /// </summary>
        public static SignerValidationResults ToPdfModel(this KeyValuePair<Pki.Cades.CadesSignerInfo, Pki.ValidationResults> validatedSignature)
        {
            return ToPdfModel(validatedSignature.Key, validatedSignature.Value);
        }

        /// <summary>
        /// Collects the signer's name, email, SHA-256 thumbprint, signing time in UTC, the
        /// validation results object itself and the full certificate model. DateTime is null when
        /// the signature has no signing time.
        /// </summary>
        public static SignerValidationResults ToPdfModel(this Pki.Cades.CadesSignerInfo s, Pki.ValidationResults vr)
        {
			return new SignerValidationResults
			{
				SignerName = s.SigningCertificate.SubjectDisplayName,
				SignerEmail = s.SigningCertificate.EmailAddress,
				ThumbprintSHA256 = s.SigningCertificate.ThumbprintSHA256,
				DateTime = s.SigningTime?.UtcDateTime,
				ValidationResults = vr,
				Certificate = s.SigningCertificate.ToModel()
			};
        }

        public static SignerValidationResults ToPdfModel(this KeyValuePair<Pki.Xml.XmlSignature, Pki.ValidationResults> validatedSignature)
		{
			return ToPdfModel(validatedSignature.Key, validatedSignature.Value);
		}

		/// <summary>
		/// Same projection as the CAdES one, for XML signatures.
		/// </summary>
		public static SignerValidationResults ToPdfModel(this Pki.Xml.XmlSignature s, Pki.ValidationResults vr)
		{
			return new SignerValidationResults
			{
				SignerName = s.SigningCertificate.SubjectDisplayName,
				SignerEmail = s.SigningCertificate.EmailAddress,
				ThumbprintSHA256 = s.SigningCertificate.ThumbprintSHA256,
				DateTime = s.SigningTime?.UtcDateTime,
				ValidationResults = vr,
				Certificate = s.SigningCertificate.ToModel()
			};
		}

		/// <summary>
		/// Reduces a certificate to its subject, its issuer and a SHA-512 hash of its encoded form,
		/// so the stamp model carries the hash and not the certificate bytes.
		/// </summary>
		public static BStamper.Api.Transactions.CertificateModel ToBStamperModel(this Certificate certificate)
		{
			return new BStamper.Api.Transactions.CertificateModel
			{
				Subject = certificate.SubjectDisplayName,
				Issuer = certificate.IssuerDisplayName,
				Hash = new HashModel
				{
					Digest = DigestAlgorithm.SHA512.ComputeHash(certificate.EncodedValue),
					Algorithm = BStamper.Api.DigestAlgorithms.SHA512
				}
			};
		}

		/// <summary>
		/// Represents a CRL by its issuer, its update times and a SHA-512 hash of its encoded form.
		/// </summary>
		public static BStamper.Api.Transactions.CrlModel ToBStamperModel(this Crl crl)
		{
			return new BStamper.Api.Transactions.CrlModel
			{
				Issuer = crl.IssuerName.ToString(),
				NextUpdate = crl.NextUpdate,
				ThisUpdate = crl.ThisUpdate,
				Hash = new HashModel
				{
					Digest = DigestAlgorithm.SHA512.ComputeHash(crl.EncodedValue),
					Algorithm = BStamper.Api.DigestAlgorithms.SHA512
				}
			};
		}

		/// <summary>
		/// Represents an OCSP response by its SHA-512 hash alone.
		/// </summary>
		public static BStamper.Api.Transactions.OcspModel ToBStamperModel(this Ocsp ocsp)
		{
			return new BStamper.Api.Transactions.OcspModel
			{
				Hash = new HashModel
				{
					Digest = DigestAlgorithm.SHA512.ComputeHash(ocsp.GetEncodedValue()),
					Algorithm = BStamper.Api.DigestAlgorithms.SHA512
				}
			};
		}

		/// <summary>
		/// Unlike GetDigestAlgorithmAndValue, this leaves HexValue unset. MapFromBStamper throws
		/// for any algorithm but SHA-512.
		/// </summary>
		public static DigestAlgorithmAndValueModel ToModel(this HashModel model)
		{
			return new DigestAlgorithmAndValueModel
			{
				Value = model.Digest,
				Algorithm = model.Algorithm.MapFromBStamper()
			};
		}

		/// <summary>
		/// SHA-512 is the only algorithm mapped, matching the hashes built by the ToBStamperModel
		/// methods. Any other algorithm throws ArgumentException, which also aborts the stamp
		/// lookups in the signature conversions.
		/// </summary>
		public static DigestAlgorithms MapFromBStamper(this BStamper.Api.DigestAlgorithms algorithm)
		{
			if (algorithm == BStamper.Api.DigestAlgorithms.SHA512)
			{
				return DigestAlgorithms.SHA512;
			}
			throw new ArgumentException("This digest algorithm is not supported");
		}

		/// <summary>
		/// The blockchain is always set to Ethereum. Certificate and CRL digests are deferred
		/// Select sequences that are evaluated when enumerated, and they stay null when the stamp
		/// lists none. TxHash is copied as the transaction id.
		/// </summary>
		public static SignerBStampModel ToModel(this SignatureStampInfo s)
		{
			return new SignerBStampModel
			{
				Blockchain = Blockchains.Ethereum,
				CertificateDigests = s.Certificates?.Select(c => c.Hash.ToModel()),
				CrlsDigests = s.Crls?.Select(c => c.Hash.ToModel()),
				SignatureDigest = s.SignatureHash.ToModel(),
				TransactionDate = s.Timestamp,
				TransactionId = s.TxHash
			};
		}
	}
}
