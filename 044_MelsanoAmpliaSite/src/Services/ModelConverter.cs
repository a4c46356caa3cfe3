/*
 * Turns the site's database entities, parsed certificate and CSR objects, configuration and
 * service results into the API models that responses return. Most entity types get a public
 * ToSummary or ToModel that creates an empty model and passes it to a private generic fillSummary
 * (or fillSummary2 or fillModel), so the shared summary fields are written in one place whether
 * the caller asked for the short or the detailed shape. Detailed converters often call the smaller
 * ones in turn, such as the certificate, name, key media and lock state converters. Revocation
 * state and unlock countdowns are worked out against the injected time provider, and download
 * links come from the access ticket provider.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Admin;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.CACertificates;
using Melsano.Amplia.Api.CAs;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Certificates;
using Melsano.Amplia.Api.Crls;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Templates;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Api.Webhooks;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services.CertificateIssuing;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Pki;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Collections.Specialized;
using Melsano.Abstractions;
using Melsano.Spa.Api;
using Microsoft.Extensions.Configuration;
using Certificate = Melsano.Pki.Certificate;

namespace Melsano.Amplia.Site.Services
{
    /// <summary>
    /// A service that converts entities to API models.
    /// </summary>
    public class ModelConverter : EngineModelConverter<
        Subscription,
        Agent,
        User,
        Entities.Application,
        SubscriptionAccess,
        ApplicationKey,
        SubscriptionModel,
        UserModel,
        AuthorizationData,
        RootAuthorizationData,
        SubscriptionAccessModel,
        SubscriptionAccessDetailedModel,
        EventTypes,
        EntityTypes,
        Roles,
        RootRoles
        >
    {
        /// <summary>
        /// The services are kept for use during conversion. The access ticket provider builds
        /// download links, the two option wrappers give the claim name and lock rules, the metadata
        /// provider gives labels, and the time provider is the clock for revocation and lock
        /// timing.
        /// </summary>
        private readonly IAccessTicketProvider accessTicketProvider;
        private readonly IOptions<OidcConfig> oidcConfig;
        private readonly IOptions<CertificateManagementConfig> certificateManagementConfig;
        private readonly ICertificateIssuingMetadataProvider certificateIssuingMetadataProvider;
        private readonly ITimeProvider timeProvider;

        /// <summary>
        /// Constructs an instance of the class.
        /// </summary>
        public ModelConverter(
            IAccessTicketProvider accessTicketProvider,
            IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider,
            IOptions<OidcConfig> oidcConfig,
            IOptions<CertificateManagementConfig> certificateManagementConfig,
            ICertificateIssuingMetadataProvider certificateIssuingMetadataProvider,
            ITimeProvider timeProvider) : base(childRoleMapperProvider)
        {
            // The child mapper provider goes to the base converter, which uses it in the user and
            // subscription conversions such as FillModel. The other services are only stored here.
            this.accessTicketProvider = accessTicketProvider;
            this.oidcConfig = oidcConfig;
            this.certificateManagementConfig = certificateManagementConfig;
            this.certificateIssuingMetadataProvider = certificateIssuingMetadataProvider;
            this.timeProvider = timeProvider;
        }

        /// <summary>
        /// Converts a <see cref="Name"/> to a <see cref="NameModel"/>.
        /// </summary>
        /// <param name="name">The <see cref="Name"/> object to convert.</param>
        public NameModel ToModel(Name name)
        {
            // Every field is copied straight from the name. BusinessCategory, the three EV fields
            // and OrganizationalUnits are looked up by their object identifier strings instead.
            // GetValues returns every occurrence as a list, while GetValue returns a single value.
            // DNString is the name rendered through ToString(true).
            var model = new NameModel()
            {
                CommonName = name.CommonName,
                Country = name.Country,
                DNQualifier = name.DNQualifier,
                EmailAddress = name.EmailAddress,
                GenerationQualifier = name.GenerationQualifier,
                GivenName = name.GivenName,
                Initials = name.Initials,
                Locality = name.Locality,
                StreetAddress = name.StreetAddress,
                PostalCode = name.PostalCode,
                Organization = name.Organization,
                OrganizationIdentifier = name.OrganizationIdentifier,
                OrganizationUnit = name.OrganizationUnit,
                BusinessCategory = name.GetValue("2.5.4.15"),
                Pseudonym = name.Pseudonym,
                SerialNumber = name.SerialNumber,
                StateName = name.StateName,
                Surname = name.Surname,
                Title = name.Title,
                AllValues = name.GetAllValues(),
                OrganizationalUnits = name.GetValues("2.5.4.11"),
                DNString = name.ToString(true),
                EVCountry = name.GetValue("1.3.6.1.4.1.311.60.2.1.3"),
                EVStateName = name.GetValue("1.3.6.1.4.1.311.60.2.1.2"),
                EVLocality = name.GetValue("1.3.6.1.4.1.311.60.2.1.1")
            };

            return model;
        }

        /// <summary>
        /// Converts an Order entity to an OrderSummary.
        /// </summary>
        public OrderSummary ToSummary(Order order)
        {
            // A plain OrderSummary gets only the shared fields that fillSummary writes.
            return fillSummary(order, new OrderSummary());
        }

        /// <summary>
        /// The method writes into the model it is given and returns that same instance, so callers
        /// can build a derived model in an object initializer and pass it straight through. Name is
        /// filled from Alias, as Alias is.
        /// </summary>
        private T fillSummary<T>(Order order, T model) where T : OrderSummary
        {
            model.Id = order.Id;
            model.SubscriptionId = order.SubscriptionId;
            model.CAId = order.CAId;
            model.DateCreated = order.DateCreated;
            model.TemplateId = order.TemplateId;            
            model.Alias = order.Alias;
            model.Name = order.Alias;
            model.CertificateType = order.CertificateType;
            model.SubjectIdentifier = order.SubjectIdentifier;
            model.SubjectDisplayName = order.SubjectDisplayName;
            model.EmailAddress = order.EmailAddress;
            model.CertificateId = order.CertificateId;
            
            // Status follows an order of precedence. An order with a CertificateId counts as
            // Finished even if it is still locked. An order without one is Processing while locked
            // and WaitingProcess otherwise. For example, CertificateId null and IsLocked true
            // gives Processing.
            if (order.CertificateId.HasValue)
                model.Status = OrderStatus.Finished;
            else if (order.IsLocked)
                model.Status = OrderStatus.Processing;
            else
                model.Status = OrderStatus.WaitingProcess;

            model.Kind = order.Kind;
            model.Format = order.Format;
            model.IssuePendingApproval = order.IssuePendingApproval;
            
            return model;
        }

        /// <summary>
        /// Converts an Order entity to an OrderModel.
        /// </summary>
        public OrderModel ToModel(Order order)
        {
            // If the order's parameters are not the Brazilian PKI type, icp is null. The PkiBrazil
            // block is still created, but every field in it stays null.
            var icp = order.GetParameters() as PkiBrazilCertificateParameters;
            // Key media constraints exist only on PKTemplate. For any other template type, or when
            // the constraint is unset, KeyMediaConstraints in the model is null rather than an
            // empty list.
            var keyMediaConstraints = (order.Template as PKTemplate)?.KeyMediaConstraints;
            
            // The derived fields are set in the initializer first, and fillSummary then adds the
            // shared order fields to the same object.
            return fillSummary(order, new OrderModel()
            {
                CanDelete = order.CanDelete,
                CanEdit = order.CanEdit,
                KeyMediaConstraints =
                    keyMediaConstraints.HasValue ? ToModel(keyMediaConstraints.Value) : null,
                PkiBrazil = new PkiBrazilOrderFieldsModel()
                {
                    Cpf = icp?.Cpf,
                    Cnpj = icp?.Cnpj,
                    BirthDate = icp?.BirthDate?.ToString("yyyy-MM-dd"),
                    CompanyName = icp?.CompanyName,
                    OabNumero = icp?.OabNumero,
                    OabUF = icp?.OabUF,
                    RGNumero = icp?.RGNumero,
                    RGEmissor = icp?.RGEmissor,
                    RGEmissorUF = icp?.RGEmissorUF
                }
            });
        }

        /// <summary>
        /// Converts an Order entity to an OrderModel2.
        /// </summary>
        public OrderModel2 ToModel2(Order order)
        {
            // This follows the same key media rule as ToModel(Order). The difference is that the
            // parameters object goes out as it is, not flattened into Brazilian PKI fields.
            var keyMediaConstraints = (order.Template as PKTemplate)?.KeyMediaConstraints;

            return fillSummary(order, new OrderModel2()
            {
                CanDelete = order.CanDelete,
                CanEdit = order.CanEdit,
                KeyMediaConstraints =
                    keyMediaConstraints.HasValue ? ToModel(keyMediaConstraints.Value) : null,
                Parameters = order.GetParameters() // Amplia9: always return a parameters object
            });
        }

        /// <summary>
        /// Converts an Order entity to an OrderModel2.
        /// </summary>
        public OrderModel2<TParameters> ToModel2<TParameters>(Order order, TParameters parameters) where TParameters: CertificateParameters
        {
            // This overload is for callers that already hold parameters of a known type. They are
            // placed on the model unchanged, and the order's own GetParameters is not called.
            var keyMediaConstraints = (order.Template as PKTemplate)?.KeyMediaConstraints;

            return fillSummary(order, new OrderModel2<TParameters>()
            {
                CanDelete = order.CanDelete,
                CanEdit = order.CanEdit,
                KeyMediaConstraints =
                    keyMediaConstraints.HasValue ? ToModel(keyMediaConstraints.Value) : null,
                Parameters = parameters
            });
        }

        /// <summary>
        /// Converts a <see cref="Entities.Certificate"/> entity to a <see cref="CertificateModel"/>.
        /// </summary>
        public CertificateModel ToModel(Entities.Certificate cert, Certificate pkiCert, bool fillContent)
        {
            // The subject, issuer, e-mail and validity come from the parsed certificate, while the
            // identity, dates and approval state come from the entity through fillSummary. The two
            // lists are created empty, so they are never null even when the certificate has no
            // such extensions.
            var model = new CertificateModel()
            {
                SubjectName = ToModel(CryptoUtil.GetRequiredSubjectDN(pkiCert)),
                IssuerName = ToModel(CryptoUtil.GetRequiredIssuerDN(pkiCert)),
                EmailAddress = CryptoUtil.GetEmailAddress(pkiCert),
                ValidityStart = pkiCert.ValidityStart,
                ValidityEnd = pkiCert.ValidityEnd,
                CrlDistributionPoints = new(),
                OcspUris = new(),
                HasSignedAgreement = cert.HasSignedAgreement
            };

            // The return value is ignored because fillSummary writes into this same model.
            fillSummary(cert, model);

            // if it is a Brazilian PKI certificate, get the Brazilian fields
            if (pkiCert is PKCertificate icpCert)
            {
                // The model's PkiBrazil stays unset for certificates that are not PKCertificate.
                model.PkiBrazil = ToModel(icpCert.PkiBrazil);
            }

            // get the CRL URIs of the certificate
            var crlUris = pkiCert.Extensions.GetCrlDistributionPoints();
            if (crlUris != null)
            {
                // Each distribution point adds its absolute URI. A null result means the extension
                // is absent, and the list then stays empty.
                model.CrlDistributionPoints.AddRange(crlUris.Select(p => p.Uri.AbsoluteUri));
            }

            // get the OCSP URI of the certificate
            var aiaExtension = pkiCert.Extensions.GetAuthorityInformationAccess();
            // At most one OCSP URI is taken from the authority information access extension, even
            // though the model holds a list.
            if (aiaExtension?.OcspUri != null)
            {
                model.OcspUris.Add(aiaExtension.OcspUri.AbsoluteUri);
            }

            if (fillContent)
            {
                // The encoded certificate bytes go into the response only when the caller asks for
                // them. Otherwise Content keeps its default.
                model.Content = pkiCert.EncodedValue;
            }

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Entities.Certificate"/> entity to a <see cref="CertificateSummary"/>.
        /// </summary>
        public CertificateSummary ToSummary(Entities.Certificate cert)
        {
            return fillSummary(cert, new CertificateSummary());
        }

        /// <summary>
        /// SubscriptionId is read through cert.CA.Key, so the CA and its key must be loaded on the
        /// entity, or this throws a NullReferenceException. A CA with no RepositoryId is reported
        /// as Guid.Empty, not as null.
        /// </summary>
        private T fillSummary<T>(Entities.Certificate cert, T model) where T : CertificateSummary
        {
            model.Id = cert.Id;
            model.SubscriptionId = cert.CA.Key.SubscriptionId;
            model.CAId = cert.CAId;
            model.DateIssued = cert.DateIssued;
            model.DateEffective = cert.DateEffective;
            model.DateExpires = cert.DateExpires;
            model.Alias = cert.Alias;
            model.SubjectDisplayName = cert.SubjectName;
            model.SerialNumber = cert.SerialNumber;
            model.IsPendingApproval = cert.IsPendingApproval;
            model.RepositoryId = cert.CA.RepositoryId ?? Guid.Empty;

            // Revocation is judged at the time provider's current time. DateRevoked is set only
            // when the certificate counts as revoked at that moment, and otherwise keeps its
            // default.
            if (cert.IsCurrentlyRevoked(timeProvider, out var revocationDate))
            {
                model.DateRevoked = revocationDate;
            }

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Entities.Certificate"/> entity to a <see cref="CertificateModel2"/>.
        /// </summary>
        public CertificateModel2 ToModel2(Entities.Certificate cert, Certificate pkiCert, CertificateParameters parameters, bool fillContent)
        {            
            // Certificate details go into a nested Info object built by ToModel2(Certificate), not
            // onto the model itself. fillSummary2 then adds the entity fields.
            var model = new CertificateModel2()
            {
                Info = ToModel2(pkiCert),
                Parameters = parameters,
                HasSignedAgreement = cert.HasSignedAgreement
            };

            // fillSummary2 returns the same instance. Assigning it back only keeps the variable's
            // type.
            model = fillSummary2(cert, model);

            if (fillContent)
            {
                model.Content = pkiCert.EncodedValue;
            }

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Entities.Certificate"/> entity to a <see cref="CertificateModel2{TParameters}"/>.
        /// </summary>
        public CertificateModel2<TParameters> ToModel2<TParameters>(Entities.Certificate cert, Certificate pkiCert, TParameters parameters, bool fillContent) where TParameters : CertificateParameters
        {
            // This is the typed-parameter form of the method above. Parameters keep their concrete
            // type in the result.
            var model = new CertificateModel2<TParameters>()
            {
                Info = ToModel2(pkiCert),
                Parameters = parameters
            };

            model = fillSummary2(cert, model);

            if (fillContent)
            {
                model.Content = pkiCert.EncodedValue;
            }

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Entities.Certificate"/> entity to a <see cref="CertificateSummary2"/>.
        /// </summary>
        public CertificateSummary2 ToSummary2(Entities.Certificate cert)
        {
            return fillSummary2(cert, new CertificateSummary2());
        }

        /// <summary>
        /// This differs from fillSummary by also copying KeyId, IsCA, Kind and Format, and by not
        /// writing RepositoryId. Revocation follows the same time-provider rule, and SubscriptionId
        /// again needs cert.CA.Key to be loaded.
        /// </summary>
        private T fillSummary2<T>(Entities.Certificate cert, T model) where T: CertificateSummary2
        {
            model.Id = cert.Id;
            model.SubscriptionId = cert.CA.Key.SubscriptionId;
            model.CAId = cert.CAId;
            model.KeyId = cert.KeyId;
            model.DateIssued = cert.DateIssued;
            model.DateEffective = cert.DateEffective;
            model.DateExpires = cert.DateExpires;
            model.Alias = cert.Alias;
            model.SubjectDisplayName = cert.SubjectName;
            model.SerialNumber = cert.SerialNumber;
            model.IsCA = cert.IsCA;
            model.Kind = cert.Kind;
            model.Format = cert.Format;
            model.IsPendingApproval = cert.IsPendingApproval;

            if (cert.IsCurrentlyRevoked(timeProvider, out var revocationDate))
            {
                model.DateRevoked = revocationDate;
            }

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Entities.Certificate"/> entity to a <see cref="CACertificateModel"/>.
        /// </summary>
        public CACertificateModel ToModelCA(Entities.Certificate cert, CA associatedCA, PKCertificate pkCert, bool fillContent)
        {
            // Only certificates flagged as CA can be converted here. Any other certificate makes
            // this throw InvalidOperationException, naming its Id.
            if (!cert.IsCA)
                throw new InvalidOperationException($"The certificate {cert.Id} is not a CA certificate");

            // A null IsFinalCA is reported as not final. Info uses the CertificateInfo converter,
            // which also carries the Brazilian PKI fields.
            var model = fillSummaryCA(cert!, associatedCA, new CACertificateModel()
            {
                Info = ToModel(pkCert),
                IsFinal = cert.IsFinalCA ?? false,
            });

            // Content is always filled here with the certificate's encoded bytes.
            model.Content = pkCert.EncodedValue;

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Entities.Certificate"/> entity to a <see cref="CACertificateSummary"/>.
        /// </summary>
        public CACertificateSummary ToSummaryCA(Entities.Certificate cert, CA associatedCA)
        {
            return fillSummaryCA(cert, associatedCA, new CACertificateSummary());
        }

        /// <summary>
        /// associatedCA may be null, and AssociatedCAId is then null. The certificate fields come
        /// from fillSummary2.
        /// </summary>
        private T fillSummaryCA<T>(Entities.Certificate cert, CA? associatedCA, T  model) where T : CACertificateSummary
        {
            fillSummary2(cert!, model);
            model.AssociatedCAId = associatedCA?.Id;

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Certificate"/> to a <see cref="CertificateInfo"/>.
        /// </summary>
        public CertificateInfo ToModel(Certificate cert)
        {
            // A certificate that is not PKCertificate gets no Brazilian PKI fields, and its IsCA
            // stays at its default.
            var icpCert = cert as PKCertificate;
            var icpFields = icpCert?.PkiBrazil;

            var model = new CertificateInfo()
            {
                SubjectName = ToModel(CryptoUtil.GetRequiredSubjectDN(cert)),
                EmailAddress = CryptoUtil.GetEmailAddress(cert),
                IssuerName = ToModel(CryptoUtil.GetRequiredIssuerDN(cert)),
                SerialNumber = cert.SerialNumber.ToString(),
                IsSelfSigned = cert.IsSelfSigned,
                ValidityStart = cert.ValidityStart,
                ValidityEnd = cert.ValidityEnd,
                CrlDistributionPoints = new(),
                OcspUris = new(),
                PkiBrazil = icpFields != null ? ToModel(icpFields) : null,
            };

            if (icpCert != null)
            {
                model.IsCA = icpCert.IsCA;
            }

            // get the CRL URIs of the certificate
            var crlUris = cert.Extensions.GetCrlDistributionPoints();
            // The URI lists follow the same rules as in the entity converter: an absent extension
            // leaves an empty list, and at most one OCSP URI is added.
            if (crlUris != null)
            {
                model.CrlDistributionPoints.AddRange(crlUris.Select(p => p.Uri.AbsoluteUri));
            }

            // get the OCSP URI of the certificate
            var aiaExtension = cert.Extensions.GetAuthorityInformationAccess();
            if (aiaExtension?.OcspUri != null)
            {
                model.OcspUris.Add(aiaExtension.OcspUri.AbsoluteUri);
            }

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Certificate"/> to a <see cref="CertificateInfo2"/>.
        /// </summary>
        public CertificateInfo2 ToModel2(Certificate cert)
        {
            // This mirrors ToModel(Certificate) but has no PkiBrazil field. The PKCertificate cast
            // is used only to read IsCA.
            var icpCert = cert as PKCertificate;

            var model = new CertificateInfo2()
            {
                SubjectName = ToModel(CryptoUtil.GetRequiredSubjectDN(cert)),
                EmailAddress = CryptoUtil.GetEmailAddress(cert),
                IssuerName = ToModel(CryptoUtil.GetRequiredIssuerDN(cert)),
                SerialNumber = cert.SerialNumber.ToString(),
                IsSelfSigned = cert.IsSelfSigned,
                ValidityStart = cert.ValidityStart,
                ValidityEnd = cert.ValidityEnd,
                CrlDistributionPoints = new(),
                OcspUris = new(),
            };

            if (icpCert != null)
            {
                model.IsCA = icpCert.IsCA;
            }

            // get the CRL URIs of the certificate
            var crlUris = cert.Extensions.GetCrlDistributionPoints();
            if (crlUris != null)
            {
                model.CrlDistributionPoints.AddRange(crlUris.Select(p => p.Uri.AbsoluteUri));
            }

            // get the OCSP URI of the certificate
            var aiaExtension = cert.Extensions.GetAuthorityInformationAccess();
            if (aiaExtension?.OcspUri != null)
            {
                model.OcspUris.Add(aiaExtension.OcspUri.AbsoluteUri);
            }

            return model;
        }

        /// <summary>
        /// Converts a <see cref="Entities.Crl" /> to a <see cref="CrlModel"/>.
        /// </summary>
        public CrlModel ToModel(Entities.Crl crl)
        {
            // All fields are copied straight from the CRL entity, with no lookups.
            var model = new CrlModel()
            {
                Id = crl.Id,
                CAId = crl.CAId,
                Number = crl.Number,
                DateIssued = crl.DateIssued,
                DateExpires = crl.DateExpires,
                RevokedCount = crl.RevokedCount,
            };

            return model;
        }

        /// <summary>
        /// Converts a <see cref="IcpBrasilCertificateFields"/> to a <see cref="PkiBrazilCertificateFieldsModel"/>.
        /// </summary>
        public PkiBrazilCertificateFieldsModel ToModel(IcpBrasilCertificateFields fields)
        {
            // DateOfBirth uses the same yyyy-MM-dd format as the order fields. Every other value
            // is copied as it is, nulls included.
            var model = new PkiBrazilCertificateFieldsModel()
            {
                Cpf = fields.CPF,
                Cnpj = fields.Cnpj,
                BirthDate = fields.DateOfBirth?.ToString("yyyy-MM-dd"),
                Responsavel = fields.Responsavel,
                CompanyName = fields.CompanyName,
                OabUF = fields.OabUF,
                OabNumero = fields.OabNumero,
                RGEmissor = fields.RGEmissor,
                RGEmissorUF = fields.RGEmissorUF,
                RGNumero = fields.RGNumero,
            };

            return model;
        }


        /// <summary>
        /// Convert a signing key entity to a <see cref="KeySummary" /> model.
        /// </summary>
        public KeySummary ToSummary(SigningKey key, CA associatedCA)
        {
            // The key summary needs no CSR. It carries only the fields that fillSummary writes.
            return fillSummary(key, associatedCA, new KeySummary());
        }

        /// <summary>
        /// Convert a signing key entity to a <see cref="KeyModel" />; the public-key fields come from the key's CSR, if it has one.
        /// </summary>
        public KeyModel ToModel(SigningKey key, CA associatedCA, Melsano.Pki.Csr csr, bool canDelete)
        {
            // csr may be null. It is still passed to GetType, so the key type is resolved either
            // way.
            var model = fillSummary(key, associatedCA, new KeyModel()
            {
                CanDelete = canDelete,
                KeyType = key.GetType(csr),
                KeyStore = key.Partition.KeyStore,
                KeyStorePartitionName = key.Partition.Name,
            });
            // Size, the CSR, its details, the public key and the recommended digest are all
            // derived from the CSR. Without one, these fields keep their defaults.
            if (csr != null)
            {
                model.Size = key.GetSize(csr);
                model.Csr = csr.GetPemEncoded();
                model.CsrInfo = ToModel(csr);
                model.PublicKey = csr.SubjectPublicKey.GetPemEncoded();
                // The recommended digest goes through ToModel(HashAlgorithmName), which throws
                // NotSupportedException for anything other than SHA-1, SHA-256, SHA-384 or
                // SHA-512.
                model.RecommendedDigestAlgorithm = ToModel(CryptoUtil.GetRecommendedDigestAlgorithm(csr.SubjectPublicKey));
            }
            return model;
        }

        /// <summary>
        /// Convert a signing key entity to a <see cref="KeyPurgeConfirmationSummary" /> model.
        /// </summary>
        public KeyPurgeConfirmationSummary ToPurgeConfirmationSummary(SigningKey key, CA associatedCA)
        {
            // The key must already be deleted. DateDeleted and DeletionReason must both have
            // values, or reading .Value on them throws.
            return fillSummary(key, associatedCA, new KeyPurgeConfirmationSummary()
            {
                DeletionDate = key.DateDeleted!.Value,
                DeletionReason = key.DeletionReason!.Value,
                PartitionKeyStore = key.Partition.KeyStore,
                PartitionName = key.Partition.Name,
                ManagedCertificateOrderNumber = key.ManagedCertificateToBeIssuedOrderNumber
            });
        }

        /// <summary>
        /// Convert a <see cref="Melsano.Pki.Csr" /> to a <see cref="CsrInfo" /> model.
        /// </summary>
        public CsrInfo ToModel(Melsano.Pki.Csr csr)
        {
            // The signature's digest algorithm goes through ToModel(DigestAlgorithm). A CSR signed
            // with another digest makes this throw NotSupportedException.
            var model = new CsrInfo()
            {
                Subject = ToModel(csr.Subject),
                DigestAlgorithm = ToModel(csr.SignatureAlgorithm.DigestAlgorithm),
            };

            return model;
        }

        /// <summary>
        /// A null associatedCA leaves AssociatedCAId null. All three key converters share this
        /// method.
        /// </summary>
        private T fillSummary<T>(SigningKey key, CA? associatedCA, T model) where T : KeySummary
        {
            model.Id = key.Id;
            model.SubscriptionId = key.SubscriptionId;
            model.Name = key.Name;
            model.AssociatedCAId = associatedCA?.Id;
            model.IsPinProtected = key.IsPinProtected;
            
            return model;
        }

        /// <summary>
        /// Converts a <see cref="RSAParameters"/> to a <see cref="RSAPublicParametersModel"/>.
        /// </summary>
        /// <param name="publicParams">The <see cref="RSAParameters"/> object to convert.</param>
        public RSAPublicParametersModel ToModel(RSAParameters publicParams)
        {
            // Only the modulus and the exponent are moved into the model, so no other part of the
            // parameters is exposed.
            var model = new RSAPublicParametersModel()
            {
                Modulus = publicParams.Modulus,
                Exponent = publicParams.Exponent
            };
            return model;
        }

        /// <summary>
        /// Converts a <see cref="SigningKey"/> entity to a <see cref="KeyParametersModel" />.
        /// </summary>
        public KeyParametersModel ToParametersModel(SigningKey key)
        {
            // Only the partition's key store and the key's store-specific parameters are returned.
            var model = new KeyParametersModel
            {
                KeyStore = key.Partition.KeyStore,
                KeyStoreParameters = key.GetKeyStoreParameters()
            };
            return model;
        }


        /// <summary>
        /// Converts a Ca entity to a CaSummary.
        /// </summary>
        public CASummary ToSummary(CA ca)
        {
            // Like every CA converter here, this reads ca.Key for SubscriptionId, so the key must
            // be loaded.
            return fillSummary(ca, new CASummary());
        }

        /// <summary>
        /// Converts a Ca entity to a CaModel.
        /// </summary>
        public CAModel ToModel(CA ca, PKCertificate pkCert, bool fillContent, bool canDelete = true, int certificatesIssued = 0, int crlsIssued = 0)
        {
            // The counts default to 0 and canDelete defaults to true when callers leave them out.
            // The chain link is a download link built by the access ticket provider for this CA's
            // chain file path.
            var model = new CAModel()
            {
                Certificate = ToModel(pkCert),
                InitialCertificateNumber = ca.InitialCertificateNumber,
                InitialCrlNumber = ca.InitialCrlNumber,
                CrlIssuePeriod = ca.CrlIssuePeriod,
                CrlIssueValidity = ca.CrlIssueValidity,
                CanDelete = canDelete,
                CertificatesIssued = certificatesIssued,
                CrlsIssued = crlsIssued,
                CertificateContent = fillContent ? pkCert.EncodedValue : null,
                CertificateChainType = ca.CertificateChainType,
                CertificateChainUrl = accessTicketProvider.GetDownloadLink($"/api/cas/{ca.Id}/certificate-chain-file")
            };

            // The shared CA fields are filled in last. They don't overlap with the fields set
            // above, so the order doesn't matter.
            return fillSummary(ca, model);
        }

        private T fillSummary<T>(CA ca, T model) where T : CASummary
        {
            model.Id = ca.Id;
            model.SubscriptionId = ca.Key.SubscriptionId;
            model.KeyId = ca.KeyId;
            model.CertificateId = ca.CertificateId;
            model.Name = ca.Name;
            model.SubjectDisplayName = ca.SubjectName;
            model.IsActive = ca.IsActive;
            model.IsFinal = ca.IsFinal;
            model.Kind = ca.Kind;

            return model;
        }

        /// <summary>
        /// Converts a <see cref="IKeyStore" /> to a <see cref="KeyStoreModel" />.
        /// </summary>
        public KeyStoreModel ToModel(IKeyStore keyStore, bool isDefault)
        {
            // The supported sizes and curves are the configuration's effective values. isDefault
            // is supplied by the caller, not read from the store.
            return new KeyStoreModel
            {
                Name = keyStore.Name,
                Type = keyStore.Config.Type,
                SupportsAes = keyStore.SupportsAes,
                SupportedKeySizes = keyStore.Config.EffectiveSupportedKeySizes,
                SupportedCurves = keyStore.Config.EffectiveSupportedCurves,
                IsDefault = isDefault
            };
        }


        /// <summary>
        /// Converts a <see cref="Template" /> to a <see cref="TemplateSummary" />.
        /// </summary>
        public TemplateSummary ToSummary(Template template)
        {
            return fillSummary(template, new TemplateSummary());
        }

        /// <summary>
        /// Converts a <see cref="Template" /> to a <see cref="ITemplateModel" />.
        /// </summary>
        public ITemplateModel ToModel(Template template)
        {
            // The check is made at runtime, so a PKTemplate held as a Template still gets the
            // richer PKTemplateModel. Only other templates fall through to the plain model.
            if (template is PKTemplate t)
            {
                return ToModel(t);
            }

            return fillModel(template, new TemplateModel()
            {
                Parameters = template.GetParameters(),
            });
        }

        /// <summary>
        /// Converts a <see cref="PKTemplate" /> to a <see cref="PKTemplateModel" />.
        /// </summary>
        public PKTemplateModel ToModel(PKTemplate template)
        {
            return fillModel(template, new PKTemplateModel()
            {
                Parameters = template.GetParameters(),
            });
        }

        /// <summary>
        /// Converts a <see cref="Template" /> to a <see cref="ITemplateModel{TParameters}" />.
        /// </summary>
        public ITemplateModel<TParameters> ToModel<TParameters>(Template template, TParameters parameters) where TParameters: TemplateParameters
        {
            // This is the same runtime dispatch as the untyped ToModel(Template), but the caller's
            // parameters are used instead of calling GetParameters.
            if (template is PKTemplate t)
            {
                return ToModel(t, parameters);
            }

            return fillModel(template, new TemplateModel<TParameters>()
            {
                Parameters = parameters,
            });
        }

        /// <summary>
        /// Converts a <see cref="PKTemplate" /> to a <see cref="PKTemplateModel{TParameters}" />.
        /// </summary>
        public PKTemplateModel<TParameters> ToModel<TParameters>(PKTemplate template, TParameters parameters) where TParameters : TemplateParameters
        {
            return fillModel(template, new PKTemplateModel<TParameters>()
            {
                Parameters = parameters,
            });
        }

        /// <summary>
        /// This overload is chosen when the template's static type is PKTemplate. It sets Policies
        /// itself, without going through the Template fillModel. An unset KeyMediaConstraints
        /// becomes null, not an empty list.
        /// </summary>
        private T fillModel<T>(PKTemplate t, T model) where T : PKTemplateBaseModel
        {
            fillSummary(t, model);

            model.Policies = t.AllPolicies;            
            model.KeyMediaConstraints = t.KeyMediaConstraints.HasValue ? ToModel(t.KeyMediaConstraints.Value) : null;
            model.MinimumKeySize = t.MinimumKeySize;
            model.DefaultKeySize = t.DefaultKeySize;
            model.RequireAgreementSignature = t.RequireAgreementSignature;

            return model;
        }

        /// <summary>
        /// This fills the shared summary fields and adds only the policies, with none of the key
        /// settings.
        /// </summary>
        private T fillModel<T>(Template t, T model) where T : TemplateBaseModel
        {
            fillSummary(t, model);

            model.Policies = t.AllPolicies;

            return model;
        }

        /// <summary>
        /// All template converters, summary or detailed, pass through this method for the common
        /// fields.
        /// </summary>
        private T fillSummary<T>(Template t, T model) where T : TemplateSummary
        {
            model.Id = t.Id;
            model.SubscriptionId = t.SubscriptionId;
            model.Name = t.Name;
            model.Kind = t.Kind;
            model.Format = t.Format;
            model.Validity = t.Validity;
            model.AllowCustomValidity = t.AllowCustomValidity;

            return model;
        }


        /// <summary>
        /// Converts a <see cref="Melsano.Amplia.Site.Classes.KeyMediaFlags" /> to a <see cref="KeyMedia" />.
        /// </summary>
        public List<KeyMedia> ToModel(KeyMediaFlags keyMediaConstraints)
        {
            var result = new List<KeyMedia>();
            // Every KeyMedia value is mapped to its flag and kept if that flag is set. The result
            // follows enum order: with flags for the first and third media set, you get a two-item
            // list in that order.
            foreach (KeyMedia media in Enum.GetValues(typeof(KeyMedia)))
            {
                // HasFlag returns true for a zero flag. A media value that maps to zero would
                // therefore always be listed.
                if (keyMediaConstraints.HasFlag(Util.ParseKeyMedia(media)))
                {
                    result.Add(media);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a <see cref="Melsano.Amplia.Api.CertificateKinds" /> to a <see cref="CertificateKinds" />.
        /// </summary>
        public List<CertificateKinds> ToModel(CertificateKinds kindContraints)
        {
            var result = new List<CertificateKinds>();
            // The model enum is tested against itself here, with no mapping. A member whose value
            // is zero, or a combined member whose bits are all set, also appears in the result.
            foreach (CertificateKinds kind in Enum.GetValues(typeof(CertificateKinds)))
            {
                if (kindContraints.HasFlag(kind))
                {
                    result.Add(kind);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a <see cref="Melsano.Pki.KeyUsage" /> to a <see cref="KeyUsages" />.
        /// </summary>
        public List<KeyUsages> ToModel(KeyUsage flags)
        {
            var result = new List<KeyUsages>();
            // Each model key usage is mapped to the library flag and kept when it is set. The
            // output keeps the enum order of the model type.
            foreach (KeyUsages usage in Enum.GetValues(typeof(KeyUsages)))
            {
                if (flags.HasFlag(Util.ParseKeyUsage(usage)))
                {
                    result.Add(usage);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a <see cref="Melsano.Pki.ExtendedKeyUsage" /> to a <see cref="ExtendedKeyUsages" />.
        /// </summary>
        public List<ExtendedKeyUsages> ToModel(ExtendedKeyUsage flags)
        {
            var result = new List<ExtendedKeyUsages>();
            // This works the same way as the key usage conversion, applied to extended key usages.
            foreach (ExtendedKeyUsages usage in Enum.GetValues(typeof(ExtendedKeyUsages)))
            {
                if (flags.HasFlag(Util.ParseExtendedKeyUsage(usage)))
                {
                    result.Add(usage);
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a <see cref="Grant.Id.Api.Models.UserModel" /> to a <see cref="UserModel" />.
        /// </summary>
        public override Api.Users.UserModel ConvertModel(Grant.Id.Api.Models.UserModel grantIdUserModel)
        {
            // The identity provider's Id becomes the user's Subject. E-mail, name and phone are
            // copied as they are.
            var amplifyUser = new Api.Users.UserModel()
            {
                EmailAddress = grantIdUserModel.Email,
                Name = grantIdUserModel.Name,
                Subject = grantIdUserModel.Id,
                Phone = grantIdUserModel.Phone,
            };

            // Cpf is filled only when the configuration names a claim for it. The first claim with
            // that exact name wins, and a null claim list or a missing claim leaves Cpf null.
            var cpfClaimName = oidcConfig.Value.CpfClaim;
            if (!String.IsNullOrEmpty(cpfClaimName))
            {
                amplifyUser.Cpf = grantIdUserModel.Claims?.FirstOrDefault(c => c.Name == cpfClaimName)?.Value;
            }

            return amplifyUser;
        }

        /// <summary>
        /// Converts a <see cref="User"/> entity to a <see cref="UserModel"/>.
        /// </summary>
        public override Api.Users.UserModel? ToModel(User user, SubscriptionSpecifier? subscriptionSpecifier, IEnumerable<SubscriptionAccessModel>? subAccessModels)
        {
            // The base converter builds the common user model, and the fields this site adds are
            // layered on top.
            var model = base.FillModel(user, subscriptionSpecifier, subAccessModels);
            model.Cpf = user.Cpf;
            model.DateOfBirth = user.DateOfBirth;
            model.Phone = user.Phone;

            return model;
        }

        /// <summary>
        /// Converts a <see cref="DigestAlgorithm" /> to a <see cref="DigestAlgorithms" />.
        /// </summary>
        public DigestAlgorithms ToModel(DigestAlgorithm digestAlg)
        {
            // Only these four algorithms are supported. Any other, such as MD5, throws
            // NotSupportedException naming the algorithm.
            if (digestAlg == DigestAlgorithm.SHA1) return DigestAlgorithms.SHA1;
            if (digestAlg == DigestAlgorithm.SHA256) return DigestAlgorithms.SHA256;
            if (digestAlg == DigestAlgorithm.SHA384) return DigestAlgorithms.SHA384;
            if (digestAlg == DigestAlgorithm.SHA512) return DigestAlgorithms.SHA512;
            throw new NotSupportedException($"Unsupported digest algorithm: {digestAlg.Name}");
        }

        /// <summary>
        /// Converts a <see cref="HashAlgorithmName" /> to a <see cref="DigestAlgorithms" />.
        /// </summary>
        public DigestAlgorithms ToModel(HashAlgorithmName hashAlgorithmName)
        {
            // HashAlgorithmName values compare by name, and anything outside these four throws
            // NotSupportedException.
            if (hashAlgorithmName == HashAlgorithmName.SHA1) return DigestAlgorithms.SHA1;
            if (hashAlgorithmName == HashAlgorithmName.SHA256) return DigestAlgorithms.SHA256;
            if (hashAlgorithmName == HashAlgorithmName.SHA384) return DigestAlgorithms.SHA384;
            if (hashAlgorithmName == HashAlgorithmName.SHA512) return DigestAlgorithms.SHA512;
            throw new NotSupportedException($"Unsupported digest algorithm: {hashAlgorithmName}");
        }

        /// <summary>
        /// Converts a <see cref="DigestAlgorithmAndValue"/> to a <see cref="DigestAlgorithmAndValueModel"/>.
        /// </summary>
        public DigestAlgorithmAndValueModel ToModel(DigestAlgorithmAndValue hash)
        {
            // The algorithm goes through ToModel(DigestAlgorithm), so an unsupported digest
            // throws. The value is passed as it is.
            return new DigestAlgorithmAndValueModel()
            {
                Algorithm = ToModel(hash.Algorithm),
                Value = hash.Value,
            };
        }

        /// <summary>
        /// Builds a lock state model from an authentication lock state.
        /// </summary>
        public AuthenticationLockStateModel ToModel(AuthenticationLockState state)
        {
            var model = new AuthenticationLockStateModel()
            {
                IsLocked = state.IsLocked,
                AttemptsRemaining = state.AttemptsRemaining,
                UnlocksIn = timeProvider.GetMillisecondsUntil(state.UnlocksOn)
            };
            return model;
        }
        
        /// <summary>
        /// Converts a <see cref="WebhookNotification"/> to a <see cref="WebhookNotificationSummary"/>.
        /// </summary>
        public WebhookNotificationSummary ToSummary(Entities.WebhookNotification webhookNotification)
        {
            return fillSummary(webhookNotification, new WebhookNotificationSummary());
        }

        /// <summary>
        /// The summary is filled in place and returned, so a derived notification model could reuse
        /// it.
        /// </summary>
        private T fillSummary<T>(Entities.WebhookNotification webhookNotification, T summary) where T: WebhookNotificationSummary
        {
            summary.Id = webhookNotification.Id;
            summary.SubscriptionId = webhookNotification.SubscriptionId;
            summary.Type = webhookNotification.Type;
            summary.EntityType = webhookNotification.EntityType;
            summary.EntityId = webhookNotification.EntityId;
            summary.DateEmitted = webhookNotification.DateEmitted;
            summary.Notified = webhookNotification.Notified;
            summary.Attempts = webhookNotification.Attempts;
            summary.DateLastAttempt = webhookNotification.DateLastAttempt;
            summary.LastResponseStatusCode = webhookNotification.LastResponseStatusCodeOrNull;
            // The response time is cast to int, which drops any fraction: 1234.9 ms is reported as
            // 1234. No recorded time gives null.
            summary.LastResponseTime = (int?)webhookNotification.LastResponseTime?.TotalMilliseconds;
            // An error body is offered only for notifications that have not yet succeeded and have
            // a stored error blob. Once Notified is true, this is false even if the blob id
            // remains.
            summary.ErrorResponseAvailable = (!webhookNotification.Notified && webhookNotification.LastErrorResponseBlobIdOrNull != null);
                
            return summary;
        }

        /// <summary>
        /// Converts a <see cref="WebhookSettings"/> to a <see cref="WebhookSettingsModel"/>.
        /// </summary>
        public WebhookSettingsModel ToModel(WebhookSettings webhookSettings)
        {
            // Null settings give an empty model with default values, not null.
            if (webhookSettings == null)
            {
                return new WebhookSettingsModel();
            }
            
            return new WebhookSettingsModel
            {
                AuthType = webhookSettings.AuthType,
                Url = webhookSettings.Url,
                Secret = webhookSettings.Secret,
                Enabled = webhookSettings.Enabled
            };
        }

        /// <summary>
        /// Builds a chain item model with a download link for the item.
        /// </summary>
        public CertificateChainItemModel ToModel(CertificateChainItem certificateChainItem)
        {
            return new CertificateChainItemModel
            {
                Id = certificateChainItem.Id,
                SubjectName = certificateChainItem.SubjectName,
                Url = accessTicketProvider.GetDownloadLink($"/api/certificate-chain-items/{certificateChainItem.Id}")
            };
        }

        /// <summary>
        /// Builds a short summary of a managed certificate.
        /// </summary>
        public ManagedCertificateSummary ToSummary(ManagedCertificate c)
        {
            return fillSummary(c, new ManagedCertificateSummary());
        }

        private T fillSummary<T>(ManagedCertificate c, T model) where T: ManagedCertificateSummary
        {
            model.Id = c.Id;
            model.OrderNumber = c.OrderNumber;
            model.CertificateType = c.CertificateType;
            model.SubjectIdentifier = c.SubjectIdentifier;
            model.SubjectDisplayName = c.SubjectDisplayName;
            model.DateCreated = c.DateCreated;
            // SubscriptionId comes from the certificate's key, so c.Key must be loaded.
            model.SubscriptionId = c.Key.SubscriptionId;
            return model;
        }

        /// <summary>
        /// Builds the full managed certificate model.
        /// </summary>
        public ManagedCertificateModel ToModel(ManagedCertificate c, PKCertificate pkCertificate)
        {
            return fillSummary(c, new ManagedCertificateModel()
            {
                SmsAuthenticationNumber = c.Key.Partition.SmsAuthNumber,
                Certificate = ToModel2(pkCertificate),
                CertificateContent = pkCertificate.EncodedValue,
                PinLockState = ToModel(c.Key.Partition.PinLock.GetState(timeProvider, certificateManagementConfig.Value.PinAuth)),
                PukLockState = ToModel(c.Key.Partition.PukLock.GetState(timeProvider, certificateManagementConfig.Value.PukAuth)),
                SmsLockState = ToModel(c.Key.Partition.SmsLock.GetState(timeProvider, certificateManagementConfig.Value.SmsAuth)),
                Metadata = c.Metadata != null ? getMetadataList(c.Metadata) : new(),
                CertificateDownloadUrl = accessTicketProvider.GetDownloadLink($"/api/managed-certificates/{c.Id}/content"),
                KeyId = c.Key.Id,
                KeyName = c.Key.Name,
                IsKeyDeleted = c.Key.IsDeleted
            });
        }

        /// <summary>
        /// Builds the response for starting a managed certificate issue.
        /// </summary>
        public StartIssueManagedCertificateResponse ToModel(CertificateIssuingServiceStartIssueResult result, PasswordPolicyModel pinPolicy, PasswordPolicyModel pukPolicy)
        {
            return new StartIssueManagedCertificateResponse()
            {
                Success = result.Success,
                Failure = result.Failure,
                IsOrderLocked = result.IsOrderLocked,
                OrderUnlocksIn = timeProvider.GetMillisecondsUntil(result.OrderUnlocksOn),
                SubjectIdentifier = result.SubjectIdentifier,
                SubjectDisplayName = result.SubjectDisplayName,
                SubjectEmailAddress = result.SubjectEmailAddress,
                CertificateType = result.CertificateType,
                Metadata = result.Metadata != null ? getMetadataList(result.Metadata.ToDictionary()) : new(),
                PinPolicy = pinPolicy,
                PukPolicy = pukPolicy
            };
        }

        /// <summary>
        /// Flattens a dictionary of names to lists of values, with one entry per value.
        /// </summary>
        private List<ManagedCertificateMetadata> getMetadataList(
            Dictionary<string, List<string>> managedCertificateMetadata)
        {
            var metadataList = new List<ManagedCertificateMetadata>();
            foreach (var metadataItem in managedCertificateMetadata)
            {
                // Each value becomes its own entry that repeats the name. For example, {"dept":
                // ["a", "b"]} gives two entries named dept, while a name with an empty list gives
                // none.
                foreach (var value in metadataItem.Value)
                {
                    metadataList.Add(new ManagedCertificateMetadata()
                    {
                        Name = metadataItem.Key,
                        Value = value,
                        Labels = certificateIssuingMetadataProvider.GetMetadataLabels(metadataItem.Key) ?? new()
                    });
                }
            }

            return metadataList;
        }
    }
}
