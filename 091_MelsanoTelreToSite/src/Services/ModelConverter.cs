/*
 * Converts the site's stored entities and PKI library objects into the API models sent to clients,
 * plus one reverse mapping from arbitrator booleans back to a flags value. ModelConverter extends
 * the engine's converter and adds site-specific fields. It reads subscriptions from a cache,
 * builds download links through the access ticket provider and the site URI, and reads masking
 * switches from the app configuration. Summary and detailed models of the same entity share one
 * private fill helper: the detailed method sets its extra fields in an object initializer and then
 * passes the instance to that helper. The MakePublic methods run afterwards on an already-built
 * model tree and mask identifiers and email addresses in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.AttributeCertificate;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Api.CadesSignature;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Geolocation;
using Melsano.TelreTo.Api.PadesSignature;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Api.Subscriptions;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Api.Users;
using Melsano.TelreTo.Api.Webhooks;
using Melsano.TelreTo.Api.XmlSignature;
using Melsano.TelreTo.Api.Diagnostic;
using Melsano.Pki;
using Melsano.Pki.BrazilTrustServices;
using Melsano.Pki.Cades;
using Melsano.Pki.Xml;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;
using Melsano.TelreTo.Site.ClientAppApi.Invoices;
using Melsano.TelreTo.Site.ClientAppApi.SecurityContexts;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.ClientAppApi.SubCA;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.OtherNameFormatter;
using WebhookSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.WebhookSettingsModel;
using FileValidationSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.FileValidationSettingsModel;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using BioSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionModel;
using BioSessionSummary = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionSummary;
using BioSubjectSummary = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSubjectSummary;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// The primary-constructor parameters are captured and used by the methods below; only the child
/// role mapper provider is passed to the base class. The generic arguments of the base class fix
/// which entity and API model types its shared conversions work with.
/// </summary>
public class ModelConverter(
    IChildMapperProvider<
        SubscriptionModel, SubscriptionAccessModel,
        Api.Users.UserModel, Roles, RootRoles> childRoleMapperProvider,
    SubscriptionCache subscriptionCache,
    IAccessTicketProvider accessTicketProvider,
    IOptions<GeneralConfig> generalConfig,
    IOptions<AppGeneralConfig> appConfig,
    IOptions<InvoicingConfig> invoicingConfig,
    DocumentKeyGeneratorProvider documentKeyGeneratorProvider,
    IDataProtectionProvider dataProtectionProvider,
    ILogger<ModelConverter> logger,
    IOptions<TrustServicesOptions> trustServicesOptions,
    IStringLocalizer<ModelConverter> stringLocalizer,
    TimestampManager timestampManager,
    OtherNameFormatterProvider otherNameFormatterProvider)
    : EngineModelConverter<
        Subscription,
        Agent, User,
        Application, SubscriptionAccess,
        ApplicationKey,
        SubscriptionModel,
        Api.Users.UserModel, AuthorizationData, RootAuthorizationData,
        SubscriptionAccessModel, SubscriptionAccessDetailedModel,
        EventTypes, EntityTypes,
        Roles, RootRoles>(childRoleMapperProvider)
{
    /// <summary>
    /// The base conversion fills the common subscription fields first. This override then adds the
    /// accepted file name patterns and a dictionary built from the subscription's default document
    /// metadata.
    /// </summary>
    public override SubscriptionModel ToModel(Subscription sub)
    {
        var model = base.ToModel(sub);

        model.AcceptableFileNamePatterns = sub.AcceptableFileNamePatterns;
        model.DefaultDocumentMetadata = sub.DefaultDocumentMetadata.ToDictionary();

        return model;
    }

    /// <summary>
    /// Reuses the base user model and adds only the CPF, so every field the base class sets is
    /// kept.
    /// </summary>
    public override Api.Users.UserModel ToModel(
        User user, SubscriptionSpecifier? subscriptionSpecifier, IEnumerable<SubscriptionAccessModel> subAccessModels)
    {
        var model = base.ToModel(user, subscriptionSpecifier, subAccessModels);

        model.Cpf = user.Cpf;

        return model;
    }

    /// <summary>
    /// A null settings object gives an empty model with default values rather than null. The secret
    /// is copied unmasked, so this model must only reach callers allowed to see it.
    /// </summary>
    public WebhookSettingsModel ToModel(Classes.WebhookSettings webhookSettings)
    {
        // If no webhook settings are set, return a new instance
        if (webhookSettings == null)
        {
            return new WebhookSettingsModel();
        }

        return new WebhookSettingsModel()
        {
            AuthType = webhookSettings.AuthType,
            Url = webhookSettings.Url,
            Secret = webhookSettings.Secret,
            Enabled = webhookSettings.Enabled
        };
    }

    /// <summary>
    /// Same rule as the webhook overload: null input gives a default model. Otherwise the fields
    /// are copied one to one, including the secret and the accept-on-error switch.
    /// </summary>
    public FileValidationSettingsModel ToModel(FileValidationApiSettings fileValidationApiSettings)
    {
        // If no file validation api settings are set, return a new instance
        if (fileValidationApiSettings == null)
        {
            return new FileValidationSettingsModel();
        }

        return new FileValidationSettingsModel()
        {
            AuthType = fileValidationApiSettings.AuthType,
            Url = fileValidationApiSettings.Url,
            Secret = fileValidationApiSettings.Secret,
            AcceptOnError = fileValidationApiSettings.AcceptOnError,
            Enabled = fileValidationApiSettings.Enabled
        };
    }

    /// <summary>
    /// Reads the session's subscription from the cache and uses it to pick the document key
    /// generator. The generator's length and mask let the client format keys the way the server
    /// does. Each pending signature's Document must be loaded, because its content type and file
    /// name are read directly.
    /// </summary>
    public async Task<SignatureSessionOptions> ToOptionsAsync(SignatureSession session,
        List<Signature> pendingSignatures)
    {
        var sub = await subscriptionCache.GetAsync(session.SubscriptionId);
        var docKeyGenerator = documentKeyGeneratorProvider.GetGenerator(sub);

        // The return URL is stored protected and is unprotected here with the data protection
        // provider. When one exists, the session id is appended as the signatureSessionId argument
        // so the caller can tell which session returned. When none exists, ReturnUrl stays null.
        var returnUrl = session.GetReturnUrl(dataProtectionProvider);
        return new SignatureSessionOptions()
        {
            Status = session.Status,
            ReturnUrl =
                returnUrl == null ? null : Util.AddUrlArgument(returnUrl, "signatureSessionId", session.Id.ToString()),
            AcceptableFileNamePatterns = sub.AcceptableFileNamePatterns,
            BackgroundProcessingEnabled = session.EnableBackgroundProcessing,
            UploadsEnabled = !session.DisableUploads,
            DownloadsEnabled = !session.DisableDownloads,
            HasFileValidationApi = sub.IsFileValidationApiEnabled,
            SubscriptionName = sub.Name,
            DocumentKeyLength = docKeyGenerator.Length,
            DocumentKeyMask = docKeyGenerator.Mask,
            CloudCertsAvailable = trustServicesOptions.Value.HasConfiguredServices(),
            CloudCertificatesOnly = session.CloudCertificatesOnly,
            PendingSignatures = pendingSignatures.ConvertAll(s => new SignatureSessionPendingSignature()
            {
                Id = s.Id,
                FileContentType = s.Document.ContentType,
                FileName = s.Document.FileName
            }),
            CertificateRequirements = session.CertificateRequirements
        };
    }

    /// <summary>
    /// Builds the summary from columns already stored on the certificate entity instead of parsing
    /// a certificate. Only the common name is taken out of the stored subject DN, by
    /// Util.GetCommonName.
    /// </summary>
    public Api.CertificateSummary ToSummary(Entities.Certificate cert)
    {
        return new Api.CertificateSummary()
        {
            SubjectDisplayName = cert.Subject,
            SubjectCommonName = Util.GetCommonName(cert.SubjectDN),
            SubjectIdentifier = cert.SubjectIdentifier,
            EmailAddress = cert.Email,
            Organization = cert.Organization,
            OrganizationIdentifier = cert.OrganizationIdentifier,
            Thumbprint = cert.ThumbprintSha1,
            ThumbprintSHA256 = cert.ThumbprintSha256
        };
    }

    public Api.CertificateSummary ToSummary(PKCertificate c)
    {
        return fillSummary(c, new Api.CertificateSummary());
    }

    public Api.CertificateModel ToModel(PKCertificate c)
    {
        return fillModel(c, new Api.CertificateModel());
    }

    /// <summary>
    /// The download URL is made absolute by resolving the ticketed link for the certificate's
    /// SHA-256 thumbprint against the site URI. The DER and PEM encodings are filled only when the
    /// matching flag is true and stay null otherwise. fillModel runs after the initializer, so
    /// these three values survive and the certificate fields are added.
    /// </summary>
    public CertificateFullModel ToFullModel(PKCertificate c, bool fillEncoded, bool fillPemEncoded)
    {
        var downloadUrl = new Uri(generalConfig.Value.GetSiteUri(),
            accessTicketProvider.GetDownloadLink($"/api/certificates/{Util.GetThumbprintSha256(c)}/file"));

        return fillModel(c, new CertificateFullModel()
        {
            Encoded = fillEncoded ? c.EncodedValue : null,
            PemEncoded = fillPemEncoded ? c.GetPemEncoded() : null,
            DownloadUrl = downloadUrl.AbsoluteUri
        });
    }

    /// <summary>
    /// Fills the fields shared by every certificate summary type and returns the same instance, so
    /// callers can chain it. Both thumbprints are computed through Util rather than read from
    /// stored values.
    /// </summary>
    private T fillSummary<T>(PKCertificate c, T summary)
        where T : CertificateSummary
    {
        summary.Thumbprint = Util.GetThumbprintSha1(c);
        summary.ThumbprintSHA256 = Util.GetThumbprintSha256(c);
        summary.SubjectCommonName = c.SubjectName.CommonName;
        summary.SubjectDisplayName = c.GetSubjectName();
        summary.SubjectIdentifier = c.GetSubjectIdentifier();
        summary.EmailAddress = c.EmailAddress;
        summary.Organization = c.GetOrganizationName();
        summary.OrganizationIdentifier = c.GetOrganizationIdentifier();
        return summary;
    }

    /// <summary>
    /// Starts from fillSummary so that full models and summaries agree on the shared fields, then
    /// adds names, validity, serial number and the national certificate fields.
    /// </summary>
    private T fillModel<T>(PKCertificate c, T model)
        where T : CertificateModel
    {
        fillSummary(c, model);
        model.SubjectName = ToModel(c.SubjectName);
        model.IssuerName = ToModel(c.IssuerName);
        model.IssuerDisplayName = c.IssuerDisplayName;
        model.SerialNumber = c.SerialNumber.ToString();
        model.EmailAddress = c.EmailAddress;
        model.ValidityStart = c.ValidityStart;
        model.ValidityEnd = c.ValidityEnd;
        model.PkiBrazil = ToModel(c.PkiBrazil);
        model.PkiItaly = ToModel(c.PkiItaly);
        model.BinaryThumbprintSHA256 = c.ThumbprintSHA256;
        // The issuer is converted by calling ToModel again, which calls fillModel on the issuer
        // certificate, so the chain is walked upward until a self-signed certificate is reached. A
        // failure at any level is logged as a warning and leaves Issuer null on that model, so the
        // rest of the conversion still finishes.
        if (!c.IsSelfSigned)
        {
            try
            {
                model.Issuer = ToModel(c.Issuer);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Error converting certificate issuer to model");
            }
        }
        return model;
    }

    /// <summary>
    /// Copies each attribute of the distinguished name. AllValues is the full attribute map from
    /// GetAllValues, and MakePublic later masks it per OID key. DNString is the name's string form
    /// from ToString(true).
    /// </summary>
    public NameModel ToModel(Name name)
    {
        return new NameModel()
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
    }

    /// <summary>
    /// Each part of the signer model is guarded against null. A missing digest algorithm, signature
    /// algorithm or signing certificate gives a null field instead of an exception.
    /// fillCadesSignerModel reads the same parts with no guards.
    /// </summary>
    public void FillModel(SignerModel model, CadesSignerInfo signer, ValidationResults vr)
    {
        model.MessageDigest = signer.DigestAlgorithm != null
            ? ToModel(signer.DigestAlgorithm, signer.MessageDigest)
            : null;
        model.Signature = signer.SignatureAlgorithm != null
            ? ToModel(signer.SignatureAlgorithm, signer.SignatureValue)
            : null;
        // A signature policy is converted only when one exists and is explicit; an implicit policy
        // gives null.
        model.SignaturePolicy = signer.SignaturePolicy is { IsImplicit: false } ? ToModel(signer.SignaturePolicy) : null;
        model.Certificate = signer.SigningCertificate != null ? ToModel(signer.SigningCertificate) : null;
        model.SigningTime = signer.SigningTime;
        model.Timestamps = signer.SignatureTimeStamps.Select(s => ToModel(s)).ToList();
        // A null list of archive timestamps becomes an empty list, so clients always get a list.
        model.ArchiveTimestamps = signer.ArchiveTimestamps?.ConvertAll(t => ToModel(t)) ?? [];

        // The date reference is kept only when TryGetDateReference succeeds and reports it as
        // certified. An uncertified date leaves the field null.
        model.CertifiedDateReference =
            signer.TryGetDateReference(out var dateReference, out var isCertified) && isCertified ? dateReference : null;

        model.ValidationResults = vr != null ? ToModel(vr) : null;
        // Date takes the certified date reference first, then the signing time, then the default
        // value of its type. For example, a signer with a signing time but no certified timestamp
        // gets its signing time here.
        model.Date = model.CertifiedDateReference ?? model.SigningTime ?? default;
        // Unlike ArchiveTimestamps, this stays null when the signer has no attribute certificates.
        model.AttributeCertificates = signer.AttributeCertificates?.Select(ToModel).ToList();
    }

    /// <summary>
    /// The issuer name is converted only when TryGetName yields a Name. Of the certificate's
    /// attributes, only roles are listed, each through the private toModel.
    /// </summary>
    public AttributeCertificateModel ToModel(AttributeCertificate attributeCertificate)
    {
        var model = new AttributeCertificateModel()
        {
            IssuerDisplayName = attributeCertificate.IssuerDisplayName,
            Issuer = attributeCertificate.IssuerName.TryGetName(out var issuerName) ? ToModel(issuerName) : null,
            HolderDisplayName = attributeCertificate.SubjectDisplayName,
            ValidityEnd = attributeCertificate.ValidityEnd,
            ValidityStart = attributeCertificate.ValidityStart,
            Attributes = attributeCertificate.Attributes.GetRoles().Select(toModel).ToList()
        };

        // A holder certificate wins over holder names. When there are only names, just the first
        // one is converted. When there is neither, HolderType and the holder fields keep their
        // defaults.
        if (attributeCertificate.HolderPKCertificate != null)
        {
            model.HolderType = HolderTypes.Certificate;
            model.HolderCertificateSerialNumber = attributeCertificate.HolderPKCertificate.SerialNumber.ToString();
        }
        else if (attributeCertificate.HolderName?.Any() == true)
        {
            model.HolderType = HolderTypes.GeneralName;
            model.HolderName = ToModel(attributeCertificate.HolderName.First());
        }

        return model;
    }

    /// <summary>
    /// The role name is the string form of the role name value, and each role authority is
    /// converted as a general name. An alias is looked up only when the name is not empty.
    /// </summary>
    private CertifiedAttributeModel toModel(Pki.Certificates.Attributes.RoleAttribute role)
    {
        var model = new CertifiedAttributeModel
        {
            Type = CertifiedAttributeTypes.Role,
            Role = new RoleAttributeModel
            {
                Name = role.RoleName.Value?.ToString(),
                Authority = role.RoleAuthority?.ConvertAll(ToModel)
            }
        };

        if (!string.IsNullOrEmpty(model.Role.Name))
            model.Role.Alias = getRoleNameAlias(model.Role.Name);

        return model;
    }

    /// <summary>
    /// Maps a fixed set of role name strings to short display aliases, and two of the strings share
    /// one alias. Any other name gives null, so the role's Alias stays null.
    /// </summary>
    private static string getRoleNameAlias(string roleName)
    {
        return roleName switch
        {
            "http://www.dalvanex.com.br/roles#oficial" => "Oficial",
            // Legacy role name, mapped to the same alias for backward compatibility
            "http://www.dalvanex.com.br/roles#tabeliao" => "Oficial",        
            "http://www.dalvanex.com.br/roles#substituto" => "Substituto",
            "http://www.dalvanex.com.br/roles#escrevente" => "Escrevente",
            _ => null
        };
    }

    /// <summary>
    /// DisplayHtml comes from the formatter registered for this other-name type id. It is null when
    /// GetService gives no formatter, and the raw encoded value is still returned.
    /// </summary>
    public OtherNameModel ToModel(OtherName otherName)
    {
        return new OtherNameModel()
        {
            TypeId = otherName.TypeId,
            Encoded = otherName.ValueEncoded,
            DisplayHtml = otherNameFormatterProvider.GetService(otherName.TypeId)?.GetDisplayHtml(otherName)
        };
    }

    public GeneralNameModel ToModel(GeneralName generalName)
    {
        // The library's choice value is cast by number to the API enum, so the two enums must keep
        // the same numeric values for each choice.
        var l = new GeneralNameModel()
        {
            Choice = (GeneralNameChoices)generalName.Choice
        };

        // Only the other-name, directory-name and URI choices fill a value. Any other choice
        // returns a model with Choice set and every value property null.
        switch (generalName.Choice)
        {
            case GeneralName.Choices.OtherName:
                l.OtherName = ToModel((OtherName)generalName.Value);
                break;

            case GeneralName.Choices.DirectoryName:
                l.DirectoryName = ToModel((Name)generalName.Value);
                break;

            case GeneralName.Choices.Uri:
                l.Uri = ((Uri)generalName.Value).AbsoluteUri;
                break;
        }

        return l;
    }

    /// <summary>
    /// The MakePublic family masks a model tree in place after it has been built. Every level
    /// accepts null and does nothing for it, so partially filled trees can be passed in.
    /// </summary>
    public void MakePublic(IEnumerable<SignerModel> models)
    {
        if (models != null)
        {
            foreach (var model in models)
            {
                MakePublic(model);
            }
        }
    }

    public void MakePublic(SignerModel model)
    {
        if (model != null)
        {
            MakePublic(model.Certificate);
            MakePublic(model.ValidationResults);
        }
    }

    /// <summary>
    /// The lists are visited with null-conditional ForEach, so a missing list is skipped.
    /// </summary>
    public void MakePublic(ValidationResultsModel vr)
    {
        if (vr != null)
        {
            vr.PassedChecks?.ForEach(MakePublic);
            vr.Warnings?.ForEach(MakePublic);
            vr.Errors?.ForEach(MakePublic);
        }
    }

    /// <summary>
    /// Masks the item's message and detail, then recurses through its inner results. Nested
    /// validation items are therefore masked at any depth.
    /// </summary>
    public void MakePublic(ValidationItemModel vrItem)
    {
        if (vrItem != null)
        {
            vrItem.Message = ToPublicText(vrItem.Message);
            vrItem.Detail = ToPublicText(vrItem.Detail);

            MakePublic(vrItem.InnerValidationResults);
        }
    }

    /// <summary>
    /// Masks the fields every certificate summary has. When the instance is a full
    /// CertificateModel, it also masks the subject name parts and the Brazil and Italy fields. Each
    /// masking call returns its input unchanged when the matching config switch is off.
    /// </summary>
    public void MakePublic<TCertificateSummary>(TCertificateSummary summary)
        where TCertificateSummary : CertificateSummary
    {
        if (summary != null)
        {
            summary.SubjectCommonName = ToPublicText(summary.SubjectCommonName);
            summary.SubjectIdentifier = ToPublicSubjectIdentifier(summary.SubjectIdentifier);
            summary.EmailAddress = ToPublicEmailAddress(summary.EmailAddress);
            summary.OrganizationIdentifier = ToPublicOrganizationIdentifier(summary.OrganizationIdentifier);
            if (summary is CertificateModel model)
            {
                if (model.SubjectName != null)
                {
                    model.SubjectName.CommonName = ToPublicText(model.SubjectName.CommonName);
                    model.SubjectName.SerialNumber = ToPublicProperty(model.SubjectName.SerialNumber);
                    model.SubjectName.EmailAddress = ToPublicEmailAddress(model.EmailAddress);
                    // Builds a new dictionary in which every value is masked according to its OID
                    // key through ToPublicNameValue. For example, values under an email OID key
                    // get email masking, and values under unknown keys get free-text masking.
                    model.SubjectName.AllValues = model.SubjectName.AllValues?
                        .ToDictionary(
                            kvp => kvp.Key,
                            kvp => kvp.Value.ConvertAll(v => ToPublicNameValue(kvp.Key, v))
                        );
                }

                if (model.PkiBrazil != null)
                {
                    model.PkiBrazil.Cnpj = ToPublicCnpj(model.PkiBrazil.Cnpj);
                    model.PkiBrazil.Cpf = ToPublicCpf(model.PkiBrazil.Cpf);
                    model.PkiBrazil.OabNumero = ToPublicProperty(model.PkiBrazil.OabNumero);
                    model.PkiBrazil.RGNumero = ToPublicProperty(model.PkiBrazil.RGNumero);
                }

                if (model.PkiItaly != null)
                {
                    model.PkiItaly.CodiceFiscale = ToPublicProperty(model.PkiItaly.CodiceFiscale);
                    model.PkiItaly.IdCarta = ToPublicProperty(model.PkiItaly.IdCarta);
                }
            }
        }
    }

    /// <summary>
    /// Only the document's signers hold personal data that needs masking here, so only they are
    /// visited.
    /// </summary>
    public void MakePublic(DocumentModel documentModel)
    {
        if (documentModel != null && documentModel.Signers != null)
        {
            foreach (var s in documentModel.Signers)
            {
                MakePublic(s);
            }
        }
    }

    public void MakePublic(SignerSummary signerSummary)
    {
        if (signerSummary != null)
        {
            MakePublic(signerSummary.Certificate);
        }
    }

    /// <summary>
    /// Returns the text unchanged when both switches are off. Otherwise Util.MaskText gets both
    /// switches, so identifiers and email addresses inside free text are masked independently of
    /// each other.
    /// </summary>
    public string ToPublicText(string text)
    {
        if (!appConfig.Value.MaskIdentifiers && !appConfig.Value.MaskEmailAddresses)
            return text;

        return
            Util.MaskText(text, appConfig.Value.MaskIdentifiers, appConfig.Value.MaskEmailAddresses);
    }

    /// <summary>
    /// This and the following ToPublic methods share one pattern: a single config switch decides
    /// between returning the input and calling the matching Util masking method. All of them use
    /// MaskIdentifiers except the email method, which uses MaskEmailAddresses.
    /// </summary>
    public string ToPublicSubjectIdentifier(string subjectIdentifier)
    {
        if (!appConfig.Value.MaskIdentifiers)
            return subjectIdentifier;

        return Util.MaskSubjectIdentifier(subjectIdentifier);
    }

    public string ToPublicOrganizationIdentifier(string organizationIdentifier)
    {
        if (!appConfig.Value.MaskIdentifiers)
            return organizationIdentifier;

        return Util.MaskOrganizationIdentifier(organizationIdentifier);
    }

    public string ToPublicCpf(string cpf)
    {
        if (!appConfig.Value.MaskIdentifiers)
            return cpf;

        return Util.MaskCpf(cpf, false);
    }

    public string ToPublicCnpj(string cnpj)
    {
        if (!appConfig.Value.MaskIdentifiers)
            return cnpj;

        return Util.MaskCnpj(cnpj);
    }

    public string ToPublicEmailAddress(string emailAddress)
    {
        if (!appConfig.Value.MaskEmailAddresses)
            return emailAddress;

        return Util.MaskEmailAddress(emailAddress);
    }

    public string ToPublicProperty(string s)
    {
        if (!appConfig.Value.MaskIdentifiers)
            return s;

        return Util.MaskProperty(s);
    }

    /// <summary>
    /// The keys are compared as exact OID strings. Organizational unit values are returned
    /// unmasked, and any OID not listed falls back to free-text masking.
    /// </summary>
    public string ToPublicNameValue(string oid, string value)
    {
        return oid switch
        {
            "1.2.840.113549.1.9.1" => ToPublicEmailAddress(value), // email
            "1.3.6.1.4.1.18838.1.1" => ToPublicProperty(value), // BR CPF
            "2.5.4.97" => ToPublicProperty(value), // organizationIdentifier
            "2.5.4.5" => ToPublicProperty(value), // serialNumber
            "2.5.4.11" => value, // organizationalUnit
            _ => ToPublicText(value)
        };
    }

    /// <summary>
    /// Converts a CAdES policy identifier. Uri is null when the policy has none.
    /// </summary>
    public SignaturePolicyIdentifierModel ToModel(CadesSignaturePolicyInfo cspi)
    {
        return new SignaturePolicyIdentifierModel()
        {
            Oid = cspi.Oid,
            Digest = ToModel(cspi.Digest),
            Uri = cspi.Uri?.ToString()
        };
    }

    /// <summary>
    /// The timestamp's content type goes through FromPki, which throws for unknown types and so
    /// fails the whole conversion. Each timestamp signer is converted by the unguarded
    /// ToModel(CadesSignerInfo).
    /// </summary>
    public CadesTimestampModel ToModel(CadesTimestamp ct)
    {
        return new CadesTimestampModel()
        {
            HasEncapsulatedContent = ct.HasEncapsulatedContent,
            Signers = ct.Signers.Select(s => ToModel(s)).ToList(),
            EncapsulatedContentType = FromPki(ct.EncapsulatedContentType),
            GenTime = ct.GenTime,
            SerialNumber = ct.TstInfo.SerialNumber.ToString(),
            MessageImprint = ToModel(ct.TstInfo.MessageImprint),
        };
    }

    /// <summary>
    /// Compares the content type with seven known values by equality. Any other value raises an
    /// ApiException with the invalid CAdES signature code instead of returning a default.
    /// </summary>
    public CmsContentTypes FromPki(CmsContentType cmsContentType)
    {
        if (cmsContentType == CmsContentType.Data)
            return CmsContentTypes.Data;

        if (cmsContentType == CmsContentType.AuthenticatedData)
            return CmsContentTypes.AuthenticatedData;

        if (cmsContentType == CmsContentType.DigestedData)
            return CmsContentTypes.DigestedData;

        if (cmsContentType == CmsContentType.EncryptedData)
            return CmsContentTypes.EncryptedData;

        if (cmsContentType == CmsContentType.EnvelopedData)
            return CmsContentTypes.EnvelopedData;

        if (cmsContentType == CmsContentType.SignedData)
            return CmsContentTypes.SignedData;

        if (cmsContentType == CmsContentType.TstInfo)
            return CmsContentTypes.TstInfo;

        throw new ApiException(ErrorCodesV2.InvalidCadesSignature, $"Unsupported CMS content type: {cmsContentType}");
    }

    public CadesSignerModel ToModel(CadesSignerInfo o)
    {
        var model = new CadesSignerModel();
        fillCadesSignerModel(model, o);
        return model;
    }

    /// <summary>
    /// Unlike FillModel, this does not check the digest algorithm, signature algorithm or signing
    /// certificate for null before converting them.
    /// </summary>
    private void fillCadesSignerModel(CadesSignerModel model, CadesSignerInfo o)
    {
        model.MessageDigest = ToModel(o.DigestAlgorithm, o.MessageDigest);
        model.Signature = ToModel(o.SignatureAlgorithm, o.SignatureValue);
        model.SignaturePolicy = o.SignaturePolicy is { IsImplicit: false } ? ToModel(o.SignaturePolicy) : null;
        model.Certificate = ToModel(o.SigningCertificate);
        model.SigningTime = o.SigningTime;
        model.Timestamps = o.SignatureTimeStamps.Select(s => ToModel(s)).ToList();
        model.ArchiveTimestamps = o.ArchiveTimestamps?.ConvertAll(t => ToModel(t)) ?? [];

        // Any exception from GetDateReference is swallowed and leaves CertifiedDateReference
        // unset. An uncertified date is also left out, so only certified dates appear.
        try
        {
            var dateReference = o.GetDateReference(out var isCertified);
            if (isCertified)
                model.CertifiedDateReference = dateReference;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Converts an XML signature policy identifier. Digest is null when the policy carries no hash.
    /// </summary>
    public SignaturePolicyIdentifierModel ToModel(XmlPolicyIdentifier policyIdentifier)
    {
        return new SignaturePolicyIdentifierModel()
        {
            Oid = policyIdentifier.SigPolicyId,
            Digest = policyIdentifier.SigPolicyHash != null ? ToModel(policyIdentifier.SigPolicyHash) : null,
            Uri = policyIdentifier.SigPolicyUri
        };
    }

    /// <summary>
    /// Builds the PAdES model from the newer signer model. A null HasLtv becomes false. The shared
    /// CAdES fields are then copied by the generic fill helper.
    /// </summary>
    public PadesSignerModel ToLegacyPades(SignerModel sm)
    {
        return fillCadesSignerModel(sm, new PadesSignerModel
        {
            SignatureFieldName = sm.SignatureFieldName,
            IsDocumentTimestamp = sm.IsDocumentTimestamp,
            HasLtv = sm.HasLtv ?? false
        });
    }

    public CadesSignerModel ToLegacyCades(SignerModel sm)
    {
        return fillCadesSignerModel(sm, new CadesSignerModel());
    }

    /// <summary>
    /// Copies nine fields from the signer model. Fields of SignerModel not listed here, such as
    /// Date and AttributeCertificates, are not carried over.
    /// </summary>
    private TModel fillCadesSignerModel<TModel>(SignerModel sm, TModel model)
        where TModel : CadesSignerModel
    {
        model.MessageDigest = sm.MessageDigest;
        model.Signature = sm.Signature;
        model.SigningTime = sm.SigningTime;
        model.CertifiedDateReference = sm.CertifiedDateReference;
        model.ValidationResults = sm.ValidationResults;
        model.Certificate = sm.Certificate;
        model.SignaturePolicy = sm.SignaturePolicy;
        model.Timestamps = sm.Timestamps;
        model.ArchiveTimestamps = sm.ArchiveTimestamps;

        return model;
    }

    /// <summary>
    /// Reads XmlSignedEntityType.Value, so the signer model must carry an XML signed entity type.
    /// Message digest fields are not part of this model.
    /// </summary>
    public XmlSignatureModel ToLegacyXml(SignerModel sm)
    {
        return new XmlSignatureModel()
        {
            Signature = sm.Signature,
            Certificate = sm.Certificate,
            CertifiedDateReference = sm.CertifiedDateReference,
            ValidationResults = sm.ValidationResults,
            Timestamps = sm.Timestamps,
            ArchiveTimestamps = sm.ArchiveTimestamps,
            SigningTime = sm.SigningTime,
            Type = sm.XmlSignedEntityType.Value,
            SignaturePolicy = sm.SignaturePolicy,
            SignedElement = sm.XmlSignedElement
        };
    }

    /// <summary>
    /// Trusted roots are summarized from the stored certificate entities. A localized description
    /// is set only when IsStandard is true; false or null gives no description.
    /// </summary>
    public SecurityContextModel ToModel(SecurityContext securityContext, List<SecurityContextItem> trustedRoots)
    {
        return fillSummary(securityContext, new SecurityContextModel()
        {
            TrustedRoots = trustedRoots.ConvertAll(i => ToSummary(i.Certificate)),
            TimestampTierId = securityContext.TimestampTierId,
            IgnoreRevocationStatusUnknown = securityContext.IgnoreRevocationStatusUnknown,
            AdditionalStandardArbitrators = ToModel(securityContext.AdditionalStandardArbitrators),
            Description = securityContext.IsStandard == true
                ? stringLocalizer[GetStandardDescriptionKey(securityContext)]
                : null
        });
    }

    /// <summary>
    /// The two listed standard context ids use fixed keys. Any other context builds the key as
    /// "Description" followed by the string form of its standard arbitrator, and that key is then
    /// looked up in the localizer.
    /// </summary>
    public static string GetStandardDescriptionKey(SecurityContext securityContext)
    {
        if (securityContext.Id == StandardSecurityContexts.PkiBrazilWithFendaVan)
        {
            return $"DescriptionPkiBrazilWithFendaVan";
        }
        else if (securityContext.Id == StandardSecurityContexts.PkiBrazilWithGovBrAndFendaVan)
        {
            return $"DescriptionPkiBrazilWithGovBrAndFendaVan";
        }
        else
        {
            return $"Description{securityContext.GetStandardArbitrator()}";
        }
    }

    public SecurityContextSummary ToSummary(SecurityContext securityContext)
    {
        return fillSummary(securityContext, new SecurityContextSummary());
    }

    /// <summary>
    /// SubscriptionId comes from the specifier's Specifier value, not from a raw id column.
    /// </summary>
    private T fillSummary<T>(SecurityContext securityContext, T summary) where T : SecurityContextSummary
    {
        summary.Id = securityContext.Id;
        summary.SubscriptionId = securityContext.SubscriptionSpecifier.Specifier;
        summary.Name = securityContext.Name;
        summary.Type = securityContext.Type;
        return summary;
    }

    /// <summary>
    /// Splits the flags value into one boolean per arbitrator with HasFlag.
    /// </summary>
    public StandardArbitratorsModel ToModel(StandardTrustedArbitrators e)
    {
        return new StandardArbitratorsModel()
        {
            PkiBrazil = e.HasFlag(StandardTrustedArbitrators.PkiBrazil),
            PkiBrazilExtended = e.HasFlag(StandardTrustedArbitrators.PkiBrazilExtended),
            GovBR = e.HasFlag(StandardTrustedArbitrators.GovBR),
            PkiItaly = e.HasFlag(StandardTrustedArbitrators.PkiItaly),
            WindowsServer = e.HasFlag(StandardTrustedArbitrators.WindowsServer),
            MelsanoTest = e.HasFlag(StandardTrustedArbitrators.MelsanoTest),
            FendaVan = e.HasFlag(StandardTrustedArbitrators.FendaVan)
        };
    }

    /// <summary>
    /// Rebuilds the flags value by OR-ing in each flag whose boolean is true, starting from zero.
    /// For example, PkiBrazil and GovBR true give PkiBrazil | GovBR, and ToModel of that result
    /// sets back exactly those two booleans. All false gives zero.
    /// </summary>
    public StandardTrustedArbitrators ToEntity(StandardArbitratorsModel m)
    {
        StandardTrustedArbitrators arbitrators = 0;

        if (m.PkiBrazil)
        {
            arbitrators |= StandardTrustedArbitrators.PkiBrazil;
        }

        if (m.PkiBrazilExtended)
        {
            arbitrators |= StandardTrustedArbitrators.PkiBrazilExtended;
        }

        if (m.GovBR)
        {
            arbitrators |= StandardTrustedArbitrators.GovBR;
        }

        if (m.PkiItaly)
        {
            arbitrators |= StandardTrustedArbitrators.PkiItaly;
        }

        if (m.WindowsServer)
        {
            arbitrators |= StandardTrustedArbitrators.WindowsServer;
        }

        if (m.MelsanoTest)
        {
            arbitrators |= StandardTrustedArbitrators.MelsanoTest;
        }

        if (m.FendaVan)
        {
            arbitrators |= StandardTrustedArbitrators.FendaVan;
        }

        return arbitrators;
    }

    /// <summary>
    /// The date of birth is sent as a yyyy-MM-dd string and stays null when it is absent. The other
    /// ICP-Brasil fields are copied unchanged and can be masked later by MakePublic.
    /// </summary>
    public PkiBrazilCertificateModel ToModel(IcpBrasilCertificateFields c)
    {
        return new PkiBrazilCertificateModel()
        {
            CertificateType = c.CertificateType,
            Cnpj = c.Cnpj,
            Cpf = c.CPF,
            CompanyName = c.CompanyName,
            DateOfBirth = c.DateOfBirth?.ToString("yyyy-MM-dd"),
            Responsavel = c.Responsavel,
            OabUF = c.OabUF,
            OabNumero = c.OabNumero,
            RGNumero = c.RGNumero,
            RGEmissor = c.RGEmissor,
            RGEmissorUF = c.RGEmissorUF
        };
    }

    public PkiItalyCertificateModel ToModel(ItalyCertificateFields c)
    {
        return new PkiItalyCertificateModel()
        {
            CertificateType = c.CertificateType,
            CodiceFiscale = c.CodiceFiscale,
            IdCarta = c.IdCarta
        };
    }

    /// <summary>
    /// Each item goes through ToModel(ValidationItem), which converts nested results by calling
    /// this method again. The three lists must be non-null, because ConvertAll is called on each of
    /// them.
    /// </summary>
    public ValidationResultsModel ToModel(ValidationResults vr)
    {
        return new ValidationResultsModel()
        {
            PassedChecks = vr.PassedChecks.ConvertAll(i => ToModel(i)),
            Warnings = vr.Warnings.ConvertAll(i => ToModel(i)),
            Errors = vr.Errors.ConvertAll(i => ToModel(i))
        };
    }

    public ValidationItemModel ToModel(ValidationItem vi)
    {
        var vim = new ValidationItemModel
        {
            Type = vi.Type,
            Message = vi.Message,
            Detail = vi.Detail,
            InnerValidationResults = vi.InnerValidationResults != null ? ToModel(vi.InnerValidationResults) : null,
        };

        return vim;
    }

    public DigestAlgorithmAndValueModel ToModel(Pki.DigestAlgorithmAndValue digest)
    {
        return ToModel(digest.Algorithm, digest.Value);
    }

    /// <summary>
    /// The hex form is computed by EngineUtil from the same bytes. A null value gives null for both
    /// Value and HexValue.
    /// </summary>
    public DigestAlgorithmAndValueModel ToModel(DigestAlgorithm alg, byte[] value)
    {
        DigestAlgorithmAndValueModel model = new DigestAlgorithmAndValueModel()
        {
            Algorithm = ToModel(alg),
            Value = value,
            HexValue = value != null ? EngineUtil.ConvertToHexString(value) : null
        };

        return model;
    }

    public SignatureAlgorithmAndValueModel ToModel(SignatureAlgorithm alg, byte[] value)
    {
        SignatureAlgorithmAndValueModel model = new SignatureAlgorithmAndValueModel()
        {
            AlgorithmIdentifier = ToModel(alg),
            Value = value,
            HexValue = value != null ? EngineUtil.ConvertToHexString(value) : null
        };

        return model;
    }

    /// <summary>
    /// Supports exactly five digest algorithms. Any other algorithm throws NotSupportedException.
    /// </summary>
    public DigestAlgorithms ToModel(DigestAlgorithm algorithm)
    {
        if (algorithm == DigestAlgorithm.MD5)
        {
            return DigestAlgorithms.MD5;
        }
        else if (algorithm == DigestAlgorithm.SHA1)
        {
            return DigestAlgorithms.SHA1;
        }
        else if (algorithm == DigestAlgorithm.SHA256)
        {
            return DigestAlgorithms.SHA256;
        }
        else if (algorithm == DigestAlgorithm.SHA384)
        {
            return DigestAlgorithms.SHA384;
        }
        else if (algorithm == DigestAlgorithm.SHA512)
        {
            return DigestAlgorithms.SHA512;
        }
        else
        {
            throw new NotSupportedException($"Digest algorithm not supported: {algorithm}");
        }
    }


    /// <summary>
    /// Only the five RSA combinations listed are supported; any other signature algorithm throws an
    /// ApiException. The digest part then goes through the digest overload, so it must also be one
    /// of that method's five algorithms.
    /// </summary>
    public SignatureAlgorithmIdentifier ToModel(SignatureAlgorithm o)
    {
        SignatureAlgorithms algorithm;

        if (o == SignatureAlgorithm.MD5WithRSA)
        {
            algorithm = SignatureAlgorithms.MD5WithRSA;
        }
        else if (o == SignatureAlgorithm.SHA1WithRSA)
        {
            algorithm = SignatureAlgorithms.SHA1WithRSA;
        }
        else if (o == SignatureAlgorithm.SHA256WithRSA)
        {
            algorithm = SignatureAlgorithms.SHA256WithRSA;
        }
        else if (o == SignatureAlgorithm.SHA384WithRSA)
        {
            algorithm = SignatureAlgorithms.SHA384WithRSA;
        }
        else if (o == SignatureAlgorithm.SHA512WithRSA)
        {
            algorithm = SignatureAlgorithms.SHA512WithRSA;
        }
        else
        {
            throw new ApiException(ErrorCodesV2.CouldNotDeterminePublicKeyAlgorithm,
                $"Unsupported signature algorithm: {o}");
        }

        return new SignatureAlgorithmIdentifier()
        {
            Algorithm = algorithm,
            Oid = o.Oid,
            DigestAlgorithm = ToModel(o.DigestAlgorithm),
            DigestAlgorithmOid = o.DigestAlgorithm.Oid
        };
    }


    /// <summary>
    /// DownloadLink is the ticket provider's result for the relative certificate path. It is not
    /// resolved against the site URI, unlike the document file links.
    /// </summary>
    public SubCAModel ToModel(SubCA subCA)
    {
        return new SubCAModel
        {
            Id = subCA.Id,
            SubjectDN = subCA.Certificate.SubjectDN,
            ValidityStart = subCA.Certificate.ValidityStart,
            SubscriptionId = subCA.SubscriptionSpecifier.Specifier,
            DownloadLink = accessTicketProvider.GetDownloadLink($"api/sub-cas/certificates/{subCA.CertificateId}")
        };
    }

    /// <summary>
    /// Every document summary is built against the same subscription passed in. The callback
    /// argument is stored protected and is unprotected here with the data protection provider.
    /// </summary>
    public SignatureSessionModel ToModel(SignatureSession session, Subscription sub, PKCertificate signerCertificate,
        IEnumerable<Signature> signatures)
    {
        return fillSummary(session, new SignatureSessionModel()
        {
            SignerCertificate = signerCertificate != null ? ToModel(signerCertificate) : null,
            Documents = signatures.Select(s => ToSessionSummary(s, sub)).ToList(),
            CallbackArgument = session.GetCallbackArgument(dataProtectionProvider)
        });
    }

    public SignatureSessionSummary ToSummary(SignatureSession session)
    {
        return fillSummary(session, new SignatureSessionSummary());
    }

    /// <summary>
    /// Duration is set only for a completed session, as completion time minus creation time. For
    /// example, a session created at 10:00 and completed at 10:03 gets three minutes; an open
    /// session gets null.
    /// </summary>
    private TSummary fillSummary<TSummary>(SignatureSession session, TSummary summary)
        where TSummary : SignatureSessionSummary
    {
        summary.Id = session.Id;
        summary.Status = session.Status;
        summary.SubscriptionId = session.SubscriptionId;
        summary.DateCreated = session.DateCreated;
        summary.Duration =
            session.DateCompleted != null ? session.DateCompleted.Value - session.DateCreated : null;
        return summary;
    }

    /// <summary>
    /// Converts the remote signing parameters. DigestInfo is produced by DigestInfo.Encode from the
    /// signature algorithm's digest algorithm and the hash.
    /// </summary>
    public SignatureParametersModel ToModel(RemoteSignatureParameters remoteParams)
    {
        return new SignatureParametersModel()
        {
            SignatureAlgorithm = ToModel(remoteParams.SignatureAlgorithm),
            Data = remoteParams.Data,
            Hash = remoteParams.Hash,
            DigestInfo = DigestInfo.Encode(remoteParams.SignatureAlgorithm.DigestAlgorithm, remoteParams.Hash)
        };
    }

    /// <summary>
    /// The older shape carries only the digest algorithm and the hash, with its hex form.
    /// </summary>
    public DigestAlgorithmAndValueModel ToLegacyModel(RemoteSignatureParameters remoteParams)
    {
        return new DigestAlgorithmAndValueModel()
        {
            Algorithm = ToModel(remoteParams.SignatureAlgorithm.DigestAlgorithm),
            Value = remoteParams.Hash,
            HexValue = EngineUtil.ConvertToHexString(remoteParams.Hash)
        };
    }

    /// <summary>
    /// Resolves the document's subscription from the cache, then delegates to the synchronous
    /// overload.
    /// </summary>
    public async Task<DocumentSummary> ToSummaryAsync(Document document)
    {
        var sub = await subscriptionCache.GetAsync(document.SubscriptionId);
        return ToSummary(document, sub);
    }

    public DocumentSummary ToSummary(Document document, Subscription sub)
    {
        return fillSummary(document, sub, new DocumentSummary());
    }

    /// <summary>
    /// The formatted key comes from the generator for this subscription, so the same key can look
    /// different in different subscriptions. The original file link is always present.
    /// </summary>
    private TSummary fillSummary<TSummary>(Document document, Subscription sub, TSummary summary)
        where TSummary : DocumentSummary
    {
        summary.Id = document.Id;
        summary.Key = document.Key.Value;
        summary.DateCreated = document.DateCreated;
        summary.SubscriptionId = document.SubscriptionId;
        summary.FormattedKey = documentKeyGeneratorProvider.GetGenerator(sub).Format(document.Key.Value);
        summary.OriginalFile = getDocumentFileModel(document.FileName, document.ContentType, document.Length,
            $"/api/documents/{document.Id}/original-file");
        summary.SignatureType = document.SignatureType;
        summary.AvailableUntil = document.AvailableUntil;
        // The marked file reuses the original name and content type. The code reads
        // MarkedFileLength.Value, so HasMarkedFile must only be true when a length is stored.
        if (document.HasMarkedFile)
        {
            summary.MarkedFile = getDocumentFileModel(document.FileName, document.ContentType,
                document.MarkedFileLength.Value,
                $"/api/documents/{document.Id}/marked-file");
        }

        if (document.IsSigned)
        {
            summary.SignedFile = getDocumentFileModel(document.SignedFileName,
                document.SignedFileContentType, document.SignedFileLength,
                $"/api/documents/{document.Id}/signed-file");
        }

        return summary;
    }

    /// <summary>
    /// Gets a ticketed link for the relative URL and resolves it against the site URI. Because
    /// these relative URLs start with a slash, System.Uri replaces the base URI's path with them
    /// instead of appending to it.
    /// </summary>
    private DocumentFileModel getDocumentFileModel(string name, string contentType, long length, string relativeUrl)
    {
        var downloadLink = accessTicketProvider.GetDownloadLink(relativeUrl);
        var downloadUri = new Uri(generalConfig.Value.GetSiteUri(), downloadLink);

        return new DocumentFileModel()
        {
            Name = name,
            MimeType = contentType,
            Length = length,
            Url = downloadUri.AbsoluteUri
        };
    }

    /// <summary>
    /// Builds the file model for an upload with an absolute location, the same way
    /// getDocumentFileModel builds document links.
    /// </summary>
    private Spa.Api.FileModel toModel(UploadModel uploadModel, string relativeUrl)
    {
        var downloadLink = accessTicketProvider.GetDownloadLink(relativeUrl);
        var downloadUri = new Uri(generalConfig.Value.GetSiteUri(), downloadLink);
        
        return new Spa.Api.FileModel()
        {
            Id = uploadModel.Id,
            Name = uploadModel.Name,
            ContentType = uploadModel.ContentType,
            Location = downloadUri.AbsoluteUri
        };
    }
    
    /// <summary>
    /// When UseAbsoluteFileModelUrl is off and the URL parses as absolute, only its path and query
    /// are kept. For example, an absolute URL whose path is /api/x with query ?t=1 becomes
    /// "/api/x?t=1". Relative or unparsable URLs are passed through unchanged.
    /// </summary>
    public Api.File.FileModel ToLegacy(FileReferenceModel file)
    {
        return new Api.File.FileModel()
        {
            BlobToken = file.BlobToken,
            Url = !appConfig.Value.UseAbsoluteFileModelUrl && Uri.TryCreate(file.Url, UriKind.Absolute, out var uri)
                ? uri.PathAndQuery
                : file.Url,
            MimeType = file.MimeType,
            Content = file.Content
        };
    }

    public async Task<SignatureSessionDocumentSummary> ToSessionSummaryAsync(Signature signature)
    {
        var sub = await subscriptionCache.GetAsync(signature.Document.SubscriptionId);
        return ToSessionSummary(signature, sub);
    }

    /// <summary>
    /// Builds the document summary of the signature's document and adds the signature's own status
    /// and date.
    /// </summary>
    public SignatureSessionDocumentSummary ToSessionSummary(Signature signature, Subscription sub)
    {
        return fillSummary(signature.Document, sub, new SignatureSessionDocumentSummary()
        {
            Status = signature.Status,
            DateSigned = signature.Date
        });
    }

    /// <summary>
    /// Only completed signatures become signers, which also keeps ToSignerSummary from throwing.
    /// Session ids are taken from every signature that has one, completed or not, and repeated ids
    /// are not removed.
    /// </summary>
    public DocumentModel ToModel(Document document, Subscription sub, IEnumerable<Signature> signatures,
        IEnumerable<DocumentMetadata> metadataItems)
    {
        return fillSummary(document, sub, new DocumentModel()
        {
            Signers = signatures.Where(s => s.Completed).Select(s => ToSignerSummary(s)).ToList(),
            Metadata = metadataItems.ToCaseInsensitiveDictionary(),
            SignatureSessionIds = signatures.Where(s => s.SessionId.HasValue).Select(s => s.SessionId.Value).ToList()
        });
    }

    /// <summary>
    /// Throws ArgumentException for an incomplete signature. For a completed one, Date.Value is
    /// read, so a completed signature must have a date.
    /// </summary>
    public SignerSummary ToSignerSummary(Signature signature)
    {
        if (!signature.Completed)
            throw new ArgumentException($"The signature {signature.Id} is not completed");

        return new SignerSummary()
        {
            Date = signature.Date.Value,
            Certificate = ToSummary(signature.Certificate)
        };
    }

    /// <summary>
    /// Starts from the shared subject summary and adds detail fields. The matched face is null when
    /// the subject has no current identification document.
    /// </summary>
    public BioSubjectModel ToModel(BioSubject bioSubject)
    {
        var bioSubjectModel = ToSummary<BioSubjectModel>(bioSubject);

        bioSubjectModel.IdentificationDocumentMatchedFace = bioSubject.CurrentIdentificationDocument?.MatchedSubjectFace;
        bioSubjectModel.CurrentFaceTecSubjectId = bioSubject.FaceTecSubject?.Id; 
        bioSubjectModel.DateDeleted = bioSubject.DateDeleted;

        return bioSubjectModel;
    }

    public BioSubjectIdentificationDocumentModel ToModel(BioIdentificationDocument document,
        BioIdentificationDocumentStorageData documentData)
    {
        return new BioSubjectIdentificationDocumentModel()
        {
            EnrollmentDate = document.DateEnrolled,
            FrontImage = documentData.FrontImage,
            BackImage = documentData.BackImage,
            FaceCropImage = documentData.FaceCropImage,
            File = documentData.File,
            Fields = documentData.Fields,
            MatchedSubjectFace = document.MatchedSubjectFace
        };
    }

    /// <summary>
    /// The date comes from the stored face entity's creation date, and the image bytes come from
    /// the loaded blob.
    /// </summary>
    public BioSubjectFaceModel ToModel(BioSubjectFaceImageAndBlob bioSubjectFace)
    {
        return new BioSubjectFaceModel
        {
            Date = bioSubjectFace.Entity.DateCreated, FaceImage = bioSubjectFace.Blob
        };
    }

    public BioSessionDataBlobModel ToModel(BioSessionDataBlob dataBlob)
    {
        return new BioSessionDataBlobModel()
        {
            Id = dataBlob.Id,
            Type = dataBlob.Type,
            Version = dataBlob.Version,
            ContentType = dataBlob.ContentType,
            MatchLevel = dataBlob.MatchLevel,
            DateCreated = dataBlob.DateCreated,
            Liveness2dPass = dataBlob.Liveness2dPass,
            RawContentDigest = dataBlob.RawContentDigest,
            RawContentLength = dataBlob.RawContentLength
        };
    }

    /// <summary>
    /// Each attempt is converted through ToModel(FaceTecAttempt). HasIdScan is derived from the
    /// session type, not stored on the session.
    /// </summary>
    public FaceTecSessionModel ToModel(FaceTecSession session)
    {
        return new FaceTecSessionModel()
        {
            Id = session.Id,
            DateStarted = session.DateStarted,
            DateSucceeded = session.DateSucceeded,
            TransactionId = session.TransactionId,
            Attempts = session.Attempts.ConvertAll(ToModel),
            Type = session.Type,
            ParentId = session.ParentId,
            MigratedFromMongo = session.MigratedFromMongo,
            AppId = session.AppId,
            InstallationId = session.InstallationId,
            ClientIpAddress = session.ClientIpAddress,
            DeviceSdkVersion = session.DeviceSdkVersion,
            CoreServerSdkVersion = session.CoreServerSdkVersion,
            CustomServerSdkVersion = session.CustomServerSdkVersion,
            Platform = session.Platform,
            DeviceModel = session.DeviceModel,
            UserAgent = session.UserAgent,
            HasIdScan = session.Type.HasIdScan()
        };
    }

    public FaceTecAttemptModel ToModel(FaceTecAttempt attempt)
    {
        return new FaceTecAttemptModel()
        {
            Date = attempt.Date,
            FaceScanHash = attempt.FaceScanHash,
            HasLegacyRawResponseBlob = attempt.HasLegacyRawResponseBlob,
            JsonStorageBlobVersion = attempt.JsonStorageBlobVersion,
            Id = attempt.Id,
            IdScanHash = attempt.IdScanHash,
            Success = attempt.Success,
            ServerSessionId = attempt.ServerSessionId
        };
    }

    /// <summary>
    /// The new() constraint lets callers choose a derived session model type and still get the
    /// shared fields filled.
    /// </summary>
    public T ToModel<T>(FortFaceSession session) where T : FortFaceSessionModel, new()
    {
        return new T()
        {
            Id = session.Id,
            Action = session.Action,
            Context = session.Context,
            DateCompleted = session.DateCompleted,
            DateStarted = session.DateStarted,
            FaceOcclusionDetected = session.FaceOcclusionDetected,
            Forbidden = session.Forbidden,
            IdentityRank = session.IdentityRank,
            JsonStorageBlobVersion = session.JsonStorageBlobVersion,
            PreparedFaceIdentityVerificationImageId = session.PreparedFaceIdentityVerificationImageId,
            ProviderSessionId = session.ProviderSessionId,
            Success = session.Success
        };
    }

    /// <summary>
    /// Geolocation is converted only when the connection captured one, and stays null otherwise.
    /// </summary>
    public BioSessionConnectionModel ToModel(BioSessionConnection processor)
    {
        return new BioSessionConnectionModel()
        {
            Id = processor.Id,
            LastHeartbeat = processor.LastHeartbeat,
            Initialized = processor.Initialized,
            IPAddress = processor.IPAddress,
            Platform = processor.Platform,
            Type = processor.Type,
            GeolocationCapture = processor.GeolocationCapture == null
                ? null
                : ToModel(processor.GeolocationCapture)
        };
    }

    public Api.Geolocation.GeolocationCaptureModel ToModel(IGeolocationCaptureModel geolocationCapture)
    {
        return new Api.Geolocation.GeolocationCaptureModel()
        {
            Latitude = geolocationCapture.Latitude,
            Longitude = geolocationCapture.Longitude,
            Accuracy = geolocationCapture.Accuracy
        };
    }

    public T ToSummary<T>(BioSession session) where T : BioSessionSummary, new()
    {
        return new T()
        {
            Id = session.Id,
            SessionType = session.Type,
            DateCreated = session.DateCreated,
            DateEnded = session.DateEnded,
            DateExpired = session.DateExpired,
            DateStarted = session.DateStarted,
            InteractionMethod = session.InteractionMethod,
            SubjectIdentifier = session.SubjectIdentifier,
            SubscriptionId = session.SubscriptionId,
            // Status is derived by the summary from Success and the dates copied here.
            Success = session.Success,
        };
    }

    /// <summary>
    /// Builds the summary, adds the agent id, and then runs the optional initializer last. The
    /// initializer can therefore set fields of the derived type or overwrite the ones already
    /// filled.
    /// </summary>
    public T ToModel<T>(BioSession session, Action<T> initializer = null) where T : BioSessionModel, new()
    {
        var model = ToSummary<T>(session);
        model.AgentId = session.AgentId;
        
        initializer?.Invoke(model);
        return model;
    }

    public T ToSummary<T>(BioEnrollmentBatch batch) where T : BioEnrollmentBatchSummary, new()
    {
        return new T()
        {
            DateCreated = batch.DateCreated,
            FileName = batch.FileName,
            Id = batch.Id,
            State = batch.State,
            SubscriptionId = batch.SubscriptionId
        };
    }

    /// <summary>
    /// Extends the batch summary with detail fields. A report is marked as in progress whenever the
    /// batch has a non-empty report job id recorded.
    /// </summary>
    public BioEnrollmentBatchModel ToModel(BioEnrollmentBatch batch, BioEnrollmentBatchEntryCountsModel counts)
    {
        var model = ToSummary<BioEnrollmentBatchModel>(batch);

        model.AgentId = batch.CreatedById;
        model.AbortReason = batch.AbortReason;
        model.FileDigest = batch.FileDigest;
        model.FileLength = batch.FileLength;
        model.OverrideIfAlreadyEnrolled = batch.OverrideIfAlreadyEnrolled;
        model.CheckLiveness2d = batch.CheckLiveness2d;
        model.DateEnded = batch.DateEnded;
        model.EntryCounts = counts;
        model.CsvReportBlobId = batch.CsvReportBlobId;
        model.CsvReportBlobDate = batch.CsvReportBlobDate;
        model.CsvReportGenerationInProgress = !string.IsNullOrEmpty(batch.CsvReportJobId);

        return model;
    }

    /// <summary>
    /// The failure fields are null when the entry has no failure. The enrollment result fields are
    /// null when the entry has no loaded enrollment.
    /// </summary>
    public BioEnrollmentBatchEntryModel ToModel(BioEnrollmentBatchEntry entry)
    {
        return new BioEnrollmentBatchEntryModel
        {
            Id = entry.Id,
            DateProcessed = entry.DateProcessed,
            Path = entry.Path,
            ContentType = entry.ContentType,
            SubjectIdentifier = entry.SubjectIdentifier,
            Length = entry.Length,
            DateModified = entry.DateModified,
            Failure = entry.Failure?.Failure,
            ErrorCode = entry.Failure?.ErrorCode,
            FailureDetails = entry.Failure?.Details,
            EnrolledSubjectId = entry.Enrollment?.EnrolledSubjectId,
            EnrollmentFailure = entry.Enrollment?.Failure,
            EnrollmentId = entry.EnrollmentId
        };
    }

    public DatavalidSessionModel ToModel(DatavalidSession session)
    {
        return new DatavalidSessionModel()
        {
            Cpf = session.Cpf,
            FaceBiometricsAvailable = session.FaceBiometricsAvailable,
            FaceBiometricsSimilarity = session.FaceBiometricsSimilarity,
            HttpErrorCode = session.HttpErrorCode,
            Id = session.Id,
            PreparedImageId = session.PreparedImageId,
            Processed = session.Processed,
            TimedOut = session.TimedOut,
            TransactionId = session.TransactionId,
            Violations = session.Violations
        };
    }

    /// <summary>
    /// Deleted and HasIdentificationDocument are derived from whether the deletion date and the
    /// current document id are set.
    /// </summary>
    public T ToSummary<T>(BioSubject bioSubject) where T : Melsano.TelreTo.Api.Bio.Subjects.BioSubjectSummary, new()
    {
        var model = new T
        {
            Id = bioSubject.Id,
            SubscriptionId = bioSubject.SubscriptionId,
            CurrentFaceId = bioSubject.CurrentFaceId,
            Deleted = bioSubject.DateDeletedUtc != null,
            Identifier = bioSubject.Identifier,
            DateCreated = bioSubject.DateCreated,
            HasIdentificationDocument = bioSubject.CurrentIdentificationDocumentId != null,
            CurrentIdentificationDocumentId = bioSubject.CurrentIdentificationDocumentId
        };

        return model;
    }

    /// <summary>
    /// The provider is resolved by id through the timestamp manager. The raw response link is added
    /// only when the call stored its raw response.
    /// </summary>
    public TimestampProviderCallModel ToModel(TimestampProviderCall call)
    {
        var resourceRelativePath = $"api/timestamp-providers/requests/{call.Id}";
        var model = this.fillSummary(call, new TimestampProviderCallModel()
        {
            Provider = ToSummary(timestampManager.GetProvider(call.ProviderId)),
            HttpStatusCode = (int?)call.HttpStatusCode,
            TspFailure = call.TspFailure?.ToString(),
            TspStatusCode = call.TspStatusCode?.ToString(),
            TspStatusString = call.TspStatusString,
            Exception = call.Exception
        });

        if (call.RawResponseStored)
            model.RawResponseDownloadLink = accessTicketProvider.GetDownloadLink(resourceRelativePath + "/raw-response");

        return model;
    }

    public TimestampRequestModel ToModel(TimestampRequest request, bool hideProviderCalls = false, bool setDownloadTickets = true)
    {
        var model = this.fillSummary(request, new TimestampRequestModel()
        {
            Digest = ToModel(request.DigestAlgorithmAndValue),
            ProviderCalls = !hideProviderCalls ? request.ProviderCalls.Select(ToModel).ToList() : null
        });

        // The four download links exist only for successful requests. A failed request has no
        // timestamp artifacts to serve, so those links stay null; callers may also leave them out.
        if (request.Success && setDownloadTickets)
        {
            model.TimestampRequestDownloadLink =
                accessTicketProvider.GetDownloadLink($"api/timestamp-tiers/requests/{request.Id}/timestamp-request");
            model.TimestampResponseDownloadLink =
                accessTicketProvider.GetDownloadLink($"api/timestamp-tiers/requests/{request.Id}/timestamp-response");
            model.TimestampDownloadLink =
                accessTicketProvider.GetDownloadLink($"api/timestamp-tiers/requests/{request.Id}/timestamp");
            model.TsaCertificateDownloadLink =
                accessTicketProvider.GetDownloadLink($"api/timestamp-tiers/requests/{request.Id}/tsa-certificate");
        }

        return model;
    }

    public TimestampRequestSummary ToSummary(TimestampRequest request)
    {
        return this.fillSummary(request, new TimestampRequestSummary());
    }

    public TimestampProviderCallSummary ToSummary(TimestampProviderCall call)
    {
        return this.fillSummary(call, new TimestampProviderCallSummary());
    }

    /// <summary>
    /// The provider is looked up through the timestamp manager each time a summary is filled.
    /// </summary>
    private T fillSummary<T>(TimestampProviderCall call, T summary)
        where T : TimestampProviderCallSummary
    {
        summary.Id = call.Id;
        summary.Provider = ToSummary(timestampManager.GetProvider(call.ProviderId));
        summary.Date = call.Date;
        summary.DurationMS = call.DurationMS;
        summary.Success = call.Success;
        summary.RequestId = call.RequestId;
        return summary;
    }

    /// <summary>
    /// The tier is resolved through the timestamp manager. The subscription id comes from the
    /// request's subscription specifier.
    /// </summary>
    private T fillSummary<T>(TimestampRequest request, T summary)
        where T : TimestampRequestSummary
    {
        summary.Id = request.Id;
        summary.Tier = ToSummary(timestampManager.GetTier(request.TierId));
        summary.Date = request.Date;
        summary.DurationMS = request.DurationMS;
        summary.Success = request.Success;
        summary.SubscriptionId = request.SubscriptionSpecifier.Specifier;
        return summary;
    }

    public TimestampTierSummary ToSummary(TimestampTier tier)
    {
        return fillSummary(tier, new TimestampTierSummary());
    }

    public TimestampTierModel ToModel(TimestampTier tier)
    {
        return fillSummary(tier, new TimestampTierModel()
        {
            Providers = timestampManager.GetTierProviders(tier)?.ConvertAll(ToSummary)
        });
    }

    /// <summary>
    /// Enabled is taken from the timestamp manager's current state, not from the tier entity.
    /// </summary>
    private T fillSummary<T>(TimestampTier tier, T summary)
        where T : TimestampTierSummary
    {
        summary.Id = tier.Id;
        summary.Name = tier.Name;
        summary.DisplayName = tier.DisplayName;
        summary.Enabled = timestampManager.IsTierEnabled(tier.Id);
        summary.Restricted = tier.Restricted;
        return summary;
    }

    public TimestampProviderSummary ToSummary(TimestampProvider provider)
    {
        return fillSummary(provider, new TimestampProviderSummary());
    }

    /// <summary>
    /// The configuration fields are filled only when the timestamp manager returns options for this
    /// provider, and then IsEnabled is set to true. Without options, only the id and the names are
    /// set. Option enums are sent as their ToString names.
    /// </summary>
    public TimestampProviderModel ToModel(TimestampProvider provider)
    {
        var summary = fillSummary(provider, new TimestampProviderModel());
        var providerOptions = timestampManager.GetProviderOptions(provider);
        if (providerOptions != null)
        {
            summary.IsEnabled = true;
            summary.Url = providerOptions.Url;
            summary.Username = providerOptions.Username;
            summary.Tiers = timestampManager.GetProviderTiers(providerOptions).ConvertAll(ToSummary);
            summary.AuthenticationMethod = providerOptions.AuthenticationMethod.ToString();
            summary.Protocol = providerOptions.Protocol.ToString();
            summary.Method = providerOptions.Method.ToString();
            summary.CertificateStore = providerOptions.CertificateStore.ToString();
            summary.CertificateThumbprint = providerOptions.CertificateThumbprint;
            summary.PfxPath = providerOptions.PfxPath;
            summary.DefaultPolicy = providerOptions.DefaultPolicy;
            summary.StoreRawResponses = providerOptions.StoreRawResponses;
            summary.DangerousAcceptAnyServerCertificate = providerOptions.DangerousAcceptAnyServerCertificate;
            summary.ServerCertificateThumbprint = providerOptions.ServerCertificateThumbprint;
        }

        return summary;
    }

    private static T fillSummary<T>(TimestampProvider provider, T summary)
        where T : TimestampProviderSummary
    {
        summary.Id = provider.Id;
        summary.Name = provider.Name;
        summary.DisplayName = provider.DisplayName;
        return summary;
    }

    public DocumentKeySummary ToSummary(DocumentKey key, Subscription sub)
    {
        return fillSummary(key, sub, new DocumentKeySummary());
    }

    public DocumentKeyModel ToModel(DocumentKey key, Subscription sub)
    {
        return fillSummary(key, sub, new DocumentKeyModel());
    }

    /// <summary>
    /// Both key summary types share this fill. The formatted key uses the subscription's generator,
    /// the same way document summaries do.
    /// </summary>
    private T fillSummary<T>(DocumentKey k, Subscription sub, T summary)
        where T : DocumentKeySummary
    {
        summary.Key = k.Value;
        summary.FormattedKey = documentKeyGeneratorProvider.GetGenerator(sub).Format(k.Value);
        return summary;
    }

    public WebhookNotificationSummary ToSummary(WebhookNotification webhookNotification)
    {
        return fillSummary(webhookNotification, new WebhookNotificationSummary());
    }

    /// <summary>
    /// Type and EntityType are fixed values and are not read from the notification. An error
    /// response is reported as available only when the notification is still not notified and a
    /// last error response exists.
    /// </summary>
    private T fillSummary<T>(WebhookNotification webhookNotification, T summary)
        where T : WebhookNotificationSummary
    {
        summary.Id = webhookNotification.Id;
        summary.SubscriptionId = webhookNotification.SubscriptionId;
        summary.Type = WebhookEventTypes.DocumentSigned;
        summary.EntityType = EntityTypes.Document;
        summary.EntityId = webhookNotification.EntityId;
        summary.DateEmitted = webhookNotification.DateEmittedUtc;
        summary.Notified = webhookNotification.Notified;
        summary.Attempts = webhookNotification.Attempts;
        summary.DateLastAttempt = webhookNotification.DateLastAttempt;
        summary.LastResponseStatusCode = webhookNotification.LastResponseStatusCode;
        summary.LastResponseTime = webhookNotification.LastResponseTimeMilliseconds;
        summary.ErrorResponseAvailable = !webhookNotification.Notified && webhookNotification.HasLastErrorResponse;
        return summary;
    }

    public FileValidationEventSummary ToSummary(FileValidationEvent ev)
    {
        return fillSummary(ev, new FileValidationEventSummary());
    }

    public FileValidationEventModel ToModel(FileValidationEvent ev)
    {
        return fillSummary(ev, new FileValidationEventModel() {Response = ev.Response, Exception = ev.Exception});
    }

    /// <summary>
    /// The summary tells whether a response and an exception exist by checking for non-empty
    /// strings, without including their text. The detailed model adds the text itself.
    /// </summary>
    private T fillSummary<T>(FileValidationEvent ev, T summary)
        where T : FileValidationEventSummary
    {
        summary.Id = ev.Id;
        summary.SubscriptionId = ev.SubscriptionId;
        summary.Date = ev.DateUtc;
        summary.Duration = ev.DurationMs;
        summary.Success = ev.Success;
        summary.ResponseStatusCode = ev.ResponseStatusCode;
        summary.HasResponse = !string.IsNullOrEmpty(ev.Response);
        summary.HasException = !string.IsNullOrEmpty(ev.Exception);
        return summary;
    }

    public TransactionSummary ToSummary(Transaction transaction)
    {
        return FillTransactionSummary(transaction, new TransactionSummary());
    }

    /// <summary>
    /// HasMoreInfo is true when the transaction has a type discriminator or details. It is also
    /// always true for the two listed transaction types, even with neither.
    /// </summary>
    public T FillTransactionSummary<T>(Transaction transaction, T summary)
        where T : TransactionSummary
    {
        summary.Id = transaction.Id;
        summary.SubscriptionId = transaction.SubscriptionId;
        summary.Date = transaction.Date;
        summary.Type = transaction.Type;
        summary.AgentId = transaction.AgentId;
        summary.HasMoreInfo = !string.IsNullOrEmpty(transaction.TypeDiscriminator) ||
                              !string.IsNullOrEmpty(transaction.Details) ||
                              transaction.Type == TransactionTypesV2.EmitClientApiRemoteSignature ||
                              transaction.Type == TransactionTypesV2.EmitServerSignature;

        return summary;
    }

    public InvoiceSummary ToSummary(Invoice invoice)
    {
        return fillSummary(invoice, new InvoiceSummary());
    }

    /// <summary>
    /// Uses the current culture's month name. For example, month 3 gives that culture's name for
    /// March, followed by " - " and the year.
    /// </summary>
    private string getMonthNameAndYear(DateTimeOffset reference)
    {
        return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(reference.Month) +
               " - " + reference.Year;
    }

    private T fillSummary<T>(Invoice invoice, T summary)
        where T : InvoiceSummary
    {
        summary.Id = invoice.Id;
        // The invoicing config decides whether the name follows the start date or the end date. An
        // invoice crossing a month boundary is therefore named differently under each setting.
        summary.Name = getMonthNameAndYear(invoicingConfig.Value.NamingReference == NamingReference.StartDate
            ? invoice.StartDate
            : invoice.EndDate);
        summary.StartDate = invoice.StartDate;
        summary.EndDate = invoice.EndDate;
        summary.SubscriptionId = invoice.SubscriptionId;
        summary.ProcessingState = invoice.ProcessingState;
        summary.TotalTransactions = invoice.TotalTransactions;
        return summary;
    }

    public InvoiceModel ToModel(Invoice invoice)
    {
        // Each pair in the transaction counts dictionary becomes one count model, in the
        // dictionary's enumeration order.
        return fillSummary(invoice, new InvoiceModel()
        {
            TransactionCounts = invoice.TransactionCounts.Select(transactionCount => toModel(transactionCount))
                .ToList(),
            FaceTecLiveness3dMonthlyUsers = invoice.FaceTecLiveness3dMonthlyUsers
        });
    }

    private TransactionCountModel toModel(KeyValuePair<TransactionTypesV2, int> transactionCount)
    {
        return new TransactionCountModel()
        {
            Type = transactionCount.Key,
            Count = transactionCount.Value
        };
    }

    public DocumentIntegrityCheckModel ToModel(DocumentIntegrityCheckState state)
    {
        return new DocumentIntegrityCheckModel()
        {
            ProcessedCount = state.ProcessedCount,
            ErrorCount = state.ErrorCount,
            LastProcessedDocumentId = state.LastProcessedDocumentId,
            Status = state.Status,
            StartedAt = state.StartedAt,
            CompletedAt = state.CompletedAt,
            LastUpdatedAt = state.LastUpdatedAt, 
        };
    }

    public MatchLevelSetting ToMatchLevelSetting(
        int? value, int? minValue = default, int? maxValue = default)
    {
        return new MatchLevelSetting()
        {
            Value = value,
            MinValue = minValue,
            MaxValue = maxValue,
        };
    }

    /// <summary>
    /// The watermark image is converted only when one is stored. Its link points at the
    /// subscription's watermark file path.
    /// </summary>
    public PdfSettingsModel ToPdfSettingsModel(Subscription subscription)
    {
        return new PdfSettingsModel()
        {
            MarkingPolicy = subscription.PdfMarkingPolicy,
            WatermarkBackgroundColor = subscription.PdfWatermarkBackgroundColor,
            WatermarkBackgroundOpacity = subscription.PdfWatermarkBackgroundOpacity,
            WhiteOverlayOpacity = subscription.PdfWhiteOverlayOpacity,
            QRCodeSize = subscription.PdfQRCodeSize,
            QRCodeMargin = subscription.PdfQRCodeMargin,
            LeftMargin = subscription.PdfLeftMargin,
            TopMargin = subscription.PdfTopMargin,
            WatermarkImage = subscription.PdfWatermarkImage != null
                ? toModel(subscription.PdfWatermarkImage, $"/api/settings/{subscription.Id}/pdf/watermark-file")
                : null
        };
    }

    /// <summary>
    /// The default security context is summarized only when one is given, otherwise it is null.
    /// </summary>
    public GeneralSettingsModel ToGeneralSettingsModel(Subscription subscription, SecurityContext securityContext)
    {
        return new GeneralSettingsModel()
        {
            DefaultSecurityContext = securityContext != null ? ToSummary(securityContext) : null,
            IgnoreRevocationStatusUnknownByDefault = subscription.IgnoreRevocationStatusUnknownByDefault,
            MinDaysToExtendArchivalSignature = subscription.MinDaysToExtendArchivalSignature
        };
    }

    /// <summary>
    /// An empty culture id or time zone id gives null. A non-empty unknown id makes the CultureInfo
    /// constructor or FindSystemTimeZoneById throw.
    /// </summary>
    public DateTimeSettingsModel ToModel(DateTimeSettings settings)
    {
        return new DateTimeSettingsModel()
        {
            Format = settings.Format,
            Culture = string.IsNullOrEmpty(settings.CultureId)
                ? null
                : ToSummary(new System.Globalization.CultureInfo(settings.CultureId)),
            TimeZone = string.IsNullOrEmpty(settings.TimeZoneId)
                ? null
                : ToSummary(TimeZoneInfo.FindSystemTimeZoneById(settings.TimeZoneId)),
            UseRequestCulture = settings.UseRequestCulture
        };
    }

    /// <summary>
    /// Uses the English name for display and the culture name, such as "pt-BR", as the id.
    /// </summary>
    public CultureSummary ToSummary(System.Globalization.CultureInfo culture)
    {
        return new CultureSummary()
        {
            DisplayName = culture.EnglishName,
            Id = culture.Name
        };
    }

    public TimeZoneSummary ToSummary(TimeZoneInfo timeZone)
    {
        return new TimeZoneSummary()
        {
            DisplayName = timeZone.DisplayName,
            Id = timeZone.Id
        };
    }
}
