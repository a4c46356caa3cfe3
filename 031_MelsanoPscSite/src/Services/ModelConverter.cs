/*
 * Converts site entities, service results and external client responses into the API models that
 * the site returns. Most methods build one new model per call. Summary and detailed variants share
 * private `fillSummary` and `fillAccountSummary` helpers, so the common fields are set in one
 * place. Larger conversions call smaller ones: certificate issue calls the PIN/PUK policy and
 * metadata conversions, and a legacy certificate calls the paired-user conversion. The only state
 * is the injected issue configuration, which is read when PIN/PUK policies are built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Accounts;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Api.Devices;
using Melsano.Psc.Api.CertificateIssue;
using Melsano.Psc.Api.PairedUsers;
using Melsano.Psc.Api.Certificates;
using Melsano.Psc.Api.CodeVerification;
using Melsano.Psc.Api.ManagedCertificates;
using Melsano.Psc.Api.Notifications;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Psc.Api.OtpClients;
using Melsano.Psc.Api.PscApplication;
using Melsano.Psc.Api.Signatures;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Api.Subscriptions;
using Melsano.Psc.Api.AuthorizationRequest;
using Melsano.Psc.Api.CertificateNotifications;
using Melsano.Psc.Api.PendingSignatures;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Classes.Json;
using Melsano.Amplia.Api.ManagedCertificates;
using PendingSignatureModel = Melsano.Psc.Api.PendingSignatures.PendingSignatureModel;
using PendingSignatureDocumentModel = Melsano.Psc.Api.PendingSignatures.PendingSignatureDocumentModel;
using Melsano.Amplia.Client.CertificateManagement;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Services;
using Grant.Id.Api.Models;
using Grant.Id.Api.Users;
using Grant.Id.Client;
using System.Numerics;
using Microsoft.Extensions.Options;
using Certificate = Melsano.Psc.Site.Entities.Certificate;
using UserModel = Melsano.Psc.Api.Users.UserModel;

namespace Melsano.Psc.Site.Services
{
    /// <summary>
    /// Supplies the engine's generic converter with this site's entity, model, role and event
    /// types. The constructor passes the child role mapper provider to the base class, and this
    /// class adds the site-specific conversions.
    /// </summary>
    public class ModelConverter : EngineModelConverter<Subscription, Agent, User, Entities.Application, SubscriptionAccess, ApplicationKey, SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, Roles, RootRoles>
    {
        /// <summary>
        /// Options wrapper for issue settings. It is read through `.Value` at each call, so the
        /// PIN/PUK save options come from the current configuration rather than from a copy taken
        /// at construction.
        /// </summary>
        private readonly IOptions<IssueConfig> issueConfig;

        public ModelConverter(
            IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider,
            IOptions<IssueConfig> issueConfig
            ) :
            base(childRoleMapperProvider)
        {
            this.issueConfig = issueConfig;
        }

        /// <summary>
        /// The secret comes from the caller and is not read from the application entity. The status
        /// and message are fixed strings, so this model always reports success.
        /// </summary>
        public NewClientWithoutCertificateModel ToNewClientWithoutCertificateModel(PscApplication application, string secret)
        {
            return new NewClientWithoutCertificateModel()
            {
                ClientId = application.ClientId,
                ClientSecret = secret,
                Status = "success",
                Message = "New application created."
            };
        }

        /// <summary>
        /// Same as the model above but without status or message fields. Only the client id and the
        /// caller-supplied secret are set.
        /// </summary>
        public NewClientWithCertificateModel ToNewClientWithCertificateModel(PscApplication application, string secret)
        {
            return new NewClientWithCertificateModel()
            {
                ClientId = application.ClientId,
                ClientSecret = secret
            };
        }

        /// <summary>
        /// Carries only the client id of the given application.
        /// </summary>
        public ClientMaintenanceModel ToClientMaintenanceModel(PscApplication application)
        {
            return new ClientMaintenanceModel()
            {
                ClientId = application.ClientId
            };
        }

        /// <summary>
        /// Always returns a model, even when no application was found. A null application gives the
        /// NotFound status code with empty strings for ClientId and DisplayName, and any other
        /// value gives Success.
        /// </summary>
        public ClientDiscoveryModel ToModel(PscApplication? application)
        {
            var status = (application == null ? DiscoveryStatus.NotFound : DiscoveryStatus.Success);

            return new ClientDiscoveryModel()
            {
                ClientId = application?.ClientId ?? "",
                DisplayName = application?.DisplayName ?? "",
                Status = status.GetCode()
            };
        }

        /// <summary>
        /// Builds the lightweight view of a pairing through the shared generic fill below.
        /// </summary>
        public PairedUserSummary ToSummary(PairedUser pairing)
        {
            return fillSummary(pairing, new PairedUserSummary());
        }

        /// <summary>
        /// Returns the detailed pairing model. Its fields are filled by the same helper because
        /// `PairedUserModel` must derive from `PairedUserSummary` to satisfy the constraint.
        /// </summary>
        public PairedUserModel ToModel(PairedUser pairing)
        {
            return fillSummary(pairing, new PairedUserModel());
        }
        /// <summary>
        /// Copies the common pairing fields onto a summary or a subclass and returns the same
        /// instance so callers can chain. The email is read through `pairing.User`, so the User
        /// navigation must be loaded.
        /// </summary>
        private T fillSummary<T>(PairedUser pairing, T summary) where T : PairedUserSummary
        {
            summary.Id = pairing.Id;
            summary.CertificateId = pairing.CertificateId;
            summary.UserId = pairing.UserId;
            summary.UserEmail = pairing.User.EmailAddress;
            summary.DatePaired = pairing.DatePaired;
            return summary;
        }

        /// <summary>
        /// Copies the certificate fields inline instead of using `fillSummary`. OtpClientId comes
        /// from the first entry in PairedDevices whose DeviceId equals the given deviceId, and it
        /// is null when the list is null or nothing matches. PairedUsers must not be null, because
        /// `ConvertAll` is called on it and each entry goes through `ToModel(PairedUser)`.
        /// IsKeyDeleted here is taken from the certificate entity.
        /// </summary>
        public CertificateLegacyModel ToLegacyModel(Certificate certificate, Guid? deviceId)
        {
            return new CertificateLegacyModel
            {
                Id = certificate.Id,
                TotalUses = certificate.TotalUses,
                PinPukVersion = certificate.PinPukVersion,
                SubjectName = certificate.SubjectName,
                SubjectIdentifier = certificate.SubjectIdentifier,
                CertificateAuthority = certificate.CertificateAuthority,
                Thumbprint = certificate.Thumbprint,
                SerialNumber = certificate.SerialNumber,
                LastUsedDate = certificate.LastUsedDate,
                ValidityStartDate = certificate.ValidityStartDate,
                ValidityEndDate = certificate.ValidityEndDate,
                OrderNumber = certificate.OrderNumber,
                CertificateType = certificate.CertificateType,
                ManagedCertificateId = certificate.ManagedCertificateId,
                OtpClientId = certificate.PairedDevices?.Find(p => p.DeviceId == deviceId)?.OtpClientId,
                PairedUsers = certificate.PairedUsers.ConvertAll(p => this.ToModel(p)),
                IsKeyDeleted = certificate.IsKeyDeleted,
            };
        }

        /// <summary>
        /// Produces the base certificate view used in lists such as an account's paired
        /// certificates.
        /// </summary>
        public CertificateSummary ToSummary(Certificate certificate)
        {
            return fillSummary(certificate, new CertificateSummary());
        }

        /// <summary>
        /// The object initializer first sets the detail fields, then `fillSummary` adds the base
        /// certificate fields to the same object. Lock states and IsKeyDeleted come from the
        /// managed certificate, not the local entity. ThumbprintHex expects a Base64 thumbprint:
        /// for example "AQI=" decodes to bytes 0x01 0x02, which `EngineUtil.ConvertToHexString`
        /// then renders as hex. SerialNumber must be a decimal integer string for
        /// `BigInteger.Parse`, and the parsed value goes through `Utils.GetDerValue` before hex
        /// conversion. Invalid input makes either parse throw `FormatException`.
        /// </summary>
        public CertificateModel ToModel(Certificate certificate, ManagedCertificate managedCertificate, List<PairedUser> pairedUsers, PairedDevice? pairedDevice)
        {
            // PairedUsers uses the caller's list, not the certificate's own collection.
            // YourOtpClientId is null when no paired device is given.
            var model = fillSummary(certificate, new CertificateModel
            {
                PairedUsers = pairedUsers.ConvertAll(p => this.ToSummary(p)),
                YourOtpClientId = pairedDevice?.OtpClientId,
                PhoneHint = managedCertificate.SmsAuthenticationNumber.ObfuscatePhoneNumber(),
                IsSmsLocked = managedCertificate.SmsLockState.IsLocked,
                SmsUnlocksOn = managedCertificate.SmsLockState.UnlocksOn,
                IsPinLocked = managedCertificate.PinLockState.IsLocked,
                PinUnlocksOn = managedCertificate.PinLockState.UnlocksOn,
                IsPukLocked = managedCertificate.PukLockState.IsLocked,
                PukUnlocksOn = managedCertificate.PukLockState.UnlocksOn,
                ThumbprintHex = EngineUtil.ConvertToHexString(Convert.FromBase64String(certificate.Thumbprint)),
                SerialNumberHex = EngineUtil.ConvertToHexString(Utils.GetDerValue(BigInteger.Parse(certificate.SerialNumber))),
                IsKeyDeleted = managedCertificate.IsKeyDeleted
            });
            return model;
        }

        /// <summary>
        /// Shared by the summary and detailed certificate models. It assigns every base field and
        /// returns the same instance it was given.
        /// </summary>
        private T fillSummary<T>(Certificate certificate, T summary) where T : CertificateSummary
        {
            summary.Id = certificate.Id;
            summary.TotalUses = certificate.TotalUses;
            summary.PinPukVersion = certificate.PinPukVersion;
            summary.SubjectName = certificate.SubjectName;
            summary.SubjectIdentifier = certificate.SubjectIdentifier;
            summary.CertificateAuthority = certificate.CertificateAuthority;
            summary.Thumbprint = certificate.Thumbprint;
            summary.SerialNumber = certificate.SerialNumber;
            summary.LastUsedDate = certificate.LastUsedDate;
            summary.ValidityStartDate = certificate.ValidityStartDate;
            summary.ValidityEndDate = certificate.ValidityEndDate;
            summary.OrderNumber = certificate.OrderNumber;
            summary.CertificateType = certificate.CertificateType;
            summary.ManagedCertificateId = certificate.ManagedCertificateId;
            return summary;
        }

        /// <summary>
        /// Combines both ids with the managed certificate's lock states. Each lock gives a flag
        /// plus its UnlocksOn value, copied as-is.
        /// </summary>
        public ManagedCertificateInfoModel ToManagedCertificateInfoModel(ManagedCertificate managedCertificate, Certificate certificate)
        {
            return new ManagedCertificateInfoModel
            {
                CertificateId = certificate.Id,
                ManagedCertificateId = managedCertificate.Id,
                PhoneHint = managedCertificate.SmsAuthenticationNumber.ObfuscatePhoneNumber(),
                IsSmsLocked = managedCertificate.SmsLockState.IsLocked,
                SmsUnlocksOn = managedCertificate.SmsLockState.UnlocksOn,
                IsPinLocked = managedCertificate.PinLockState.IsLocked,
                PinUnlocksOn = managedCertificate.PinLockState.UnlocksOn,
                IsPukLocked = managedCertificate.PukLockState.IsLocked,
                PukUnlocksOn = managedCertificate.PukLockState.UnlocksOn,
                IsKeyDeleted = managedCertificate.IsKeyDeleted
            };
        }

        /// <summary>
        /// The metadata list is dereferenced with the null-forgiving operator, so callers must pass
        /// a non-null list. A label is used only when Labels exists and has an entry for the exact
        /// locale; otherwise the item's Name is used. For example, Labels {"pt": "Nome"} with
        /// locale "en" falls back to Name. The `== true` comparison turns the null produced by a
        /// missing Labels dictionary into false.
        /// </summary>
        public ManagedCertificateMetadataModel ToModel(List<Melsano.Amplia.Api.ManagedCertificates.ManagedCertificateMetadata>? metadata, string locale)
        {
            return new ManagedCertificateMetadataModel
            {
                Metadata = metadata!.ConvertAll(m =>
                {
                    return new Api.ManagedCertificates.ManagedCertificateMetadata
                    {
                        Label = m.Labels?.TryGetValue(locale, out var label) == true ? label : m.Name,
                        Value = m.Value
                    };
                })
            };
        }

        /// <summary>
        /// A slot exposes only the certificate id and subject name.
        /// </summary>
        public Api.Certificates.CertificateSlots ToCertificateSlotsModel(Certificate certificate)
        {
            return new Api.Certificates.CertificateSlots()
            {
                Id = certificate.Id,
                SubjectName = certificate.SubjectName
            };
        }

        /// <summary>
        /// A list with at least one certificate gives Success. An empty list gives NotFound with an
        /// empty Slots list, so Slots is never null.
        /// </summary>
        public UserCertificatesDiscoveryModel ToModel(List<Certificate> certificates)
        {
            var status = (certificates.Count > 0) ? DiscoveryStatus.Success : DiscoveryStatus.NotFound;

            return new UserCertificatesDiscoveryModel()
            {
                Slots = certificates.ConvertAll(c => ToCertificateSlotsModel(c)),
                Status = status.GetCode()
            };
        }

        /// <summary>
        /// Tolerates a null certificate or missing bytes even though the parameter is not declared
        /// nullable. Both cases, and a zero-length array, give NotFound with an empty Certificates
        /// list. On success exactly one entry is added, with the subject display name as its alias.
        /// </summary>
        public CertificateDiscoveryModel ToModel(PKCertificate pkCertificate)
        {
            var certBytes = pkCertificate?.EncodedValue;
            var status = (certBytes?.Length > 0) ? DiscoveryStatus.Success : DiscoveryStatus.NotFound;

            var model = new CertificateDiscoveryModel()
            {
                Status = status.GetCode(),
                Certificates = new List<DiscoveredCertificateModel>()
            };

            if (status == DiscoveryStatus.Success)
            {
                model.Certificates.Add(ToModel(certBytes!, pkCertificate!.SubjectDisplayName));
            }

            return model;
        }

        /// <summary>
        /// Wraps the raw certificate bytes in PEM text under the certificate object type. The alias
        /// is passed through unchanged.
        /// </summary>
        public DiscoveredCertificateModel ToModel(byte[] certificate, string alias)
        {
            return new DiscoveredCertificateModel()
            {
                Alias = alias,
                Certificate = PkiUtil.EncodePem(PemObjects.PKCertificate, certificate)
            };
        }

        /// <summary>
        /// The output encoding depends on the requested format. Raw signatures become plain Base64,
        /// and CMS signatures become PEM text under the CMS object type. Any other enum value
        /// throws `NotSupportedException` instead of returning a model.
        /// </summary>
        public SignatureModel ToModel(ToSignHashData data, byte[] signature)
        {
            return new SignatureModel()
            {
                Id = data.Id,
                SignatureRaw = data.SignatureFormat switch
                {
                    SignatureFormats.Raw => Convert.ToBase64String(signature),
                    SignatureFormats.Cms => PkiUtil.EncodePem(PemObjects.Cms, signature),
                    _ => throw new NotSupportedException($"Unsupported signature format: {data.SignatureFormat}")
                }
            };
        }

        /// <summary>
        /// The certificate alias is the string form of the certificate entity's Id. The signature
        /// list is attached by reference.
        /// </summary>
        public SignatureResponseModel ToModel(Certificate certificate, List<SignatureModel> signatures)
        {
            return new SignatureResponseModel()
            {
                CertificateAlias = certificate.Id.ToString(),
                Signatures = signatures
            };
        }

        /// <summary>
        /// Wraps the request status unchanged.
        /// </summary>
        public AuthorizationStatusModel ToAuthorizationStatusModel(AuthorizationRequestStatus status)
        {
            return new AuthorizationStatusModel()
            {
                Status = status,
            };
        }

        /// <summary>
        /// Same wrapping as the status model, in the completion response type.
        /// </summary>
        public DirectAuthorizationCompletionModel ToDirectAuthorizationCompletionModel(AuthorizationRequestStatus status)
        {
            return new DirectAuthorizationCompletionModel()
            {
                Status = status,
            };
        }

        /// <summary>
        /// Subject is null when no identity user was found, which lets one model report both
        /// outcomes.
        /// </summary>
        public Api.Users.UserStatusModel ToUserStatusModel(Grant.Id.Api.Models.UserModel? user)
        {
            return new Api.Users.UserStatusModel
            {
                Subject = user?.Id
            };
        }

        /// <summary>
        /// DeviceId is null when the login did not involve a registered device. Both tokens are
        /// copied from the sign-in result.
        /// </summary>
        public Api.Users.UserLoginModel ToUserLoginModel(SignInResult signInResult, Device? device, bool emailConfirmed)
        {
            return new Api.Users.UserLoginModel
            {
                DeviceId = device?.Id,
                AccessToken = signInResult.AccessToken,
                RefreshToken = signInResult.RefreshToken,
                IsEmailConfirmed = emailConfirmed
            };
        }

        /// <summary>
        /// Like the login model, with the identity subject added from the caller.
        /// </summary>
        public Api.Users.UserRegistrationModel ToUserRegistrationModel(SignInResult signInResult, Device? device, string subject, bool emailConfirmed)
        {
            return new Api.Users.UserRegistrationModel
            {
                DeviceId = device?.Id,
                Subject = subject,
                AccessToken = signInResult.AccessToken,
                RefreshToken = signInResult.RefreshToken,
                IsEmailConfirmed = emailConfirmed
            };
        }

        /// <summary>
        /// Only reports whether recovery succeeded.
        /// </summary>
        public Api.Users.UserRecoveryModel ToUserRecoveryModel(bool succeeded)
        {
            return new Api.Users.UserRecoveryModel
            {
                Succeeded = succeeded
            };
        }

        /// <summary>
        /// Maps the identity service's email-factor response. AlreadyVerified tells the client that
        /// no code was needed because the email is already confirmed.
        /// </summary>
        public CodeVerificationSentModel ToModel(UserEmailFactorResponse response)
        {
            return new CodeVerificationSentModel
            {
                CodeSent = response.EmailSent,
                AlreadyVerified = response.EmailAlreadyConfirmed,
            };
        }

        /// <summary>
        /// AttemptsLeft is null when the response carries no lockout information. The recovery
        /// session is optional and defaults to null.
        /// </summary>
        public CodeVerificationModel ToModel(UserEmailFactorVerificationResponse response, string? accountRecoverySession = null)
        {
            return new CodeVerificationModel
            {
                IsVerified = response.IsVerified,
                AttemptsLeft = response.Lockout?.AttemptsLeft,
                AccountRecoverySession = accountRecoverySession
            };
        }

        /// <summary>
        /// Reuses the code verification model for SMS confirmation. IsVerified mirrors the result's
        /// Success, and no attempt count is set on this path.
        /// </summary>
        public Api.CodeVerification.CodeVerificationModel ToModel(ConfirmSmsAuthenticationResult result, string smsAuthenticationSession)
        {
            return new CodeVerificationModel
            {
                IsVerified = result.Success,
                SmsAuthenticationSession = smsAuthenticationSession,
            };
        }

        /// <summary>
        /// Builds the response that starts an issue session. It delegates to the PIN/PUK policy
        /// conversion, which also reads configuration, and to the metadata conversion, so
        /// `result.Metadata` must not be null. The order number and locale come from the caller,
        /// not from the issue result.
        /// </summary>
        public StartCertificateIssueModel ToModel(string certificateIssueSession, StartIssueResult result, string orderNumber, string locale, string subject)
        {
            return new StartCertificateIssueModel
            {
                CertificateIssueSession = certificateIssueSession,
                PinPukPolicy = this.ToModel(result.PinPolicy, result.PukPolicy),
                IssueDetails = new CertificateIssueDetailsModel
                {
                    OrderNumber = orderNumber,
                    CertificateType = result.CertificateType,
                    SubjectIdentifier = result.SubjectIdentifier,
                    SubjectDisplayName = result.SubjectDisplayName,
                    SubjectEmailAddress = result.SubjectEmailAddress,
                    CertificateMetadata = this.ToModel(result.Metadata, locale),
                },
                Subject = subject
            };
        }

        /// <summary>
        /// GeneratedPuk is copied as returned. The OTP client goes through the OTP conversion, so
        /// `GeneratedOtpClient` must not be null. The agreement URL is supplied by the caller, and
        /// only the content type is taken from the result.
        /// </summary>
        public GenerateCertificateKeyModel ToModel(GenerateKeyResult2 result, string certificateIssueSession, string agreementUrl)
        {
            return new GenerateCertificateKeyModel
            {
                CertificateIssueSession = certificateIssueSession,
                GeneratedPuk = result.GeneratedPuk,
                OtpClient = this.ToModel(result.GeneratedOtpClient),
                Agreement = new CertificateAgreementModel
                {
                    Url = agreementUrl,
                    ContentType = result.Agreement.ContentType
                }
            };
        }

        /// <summary>
        /// Maps OTP parameters to API names. The code size becomes Length, the step in seconds
        /// becomes Interval, and the digest algorithm is translated by the `ToPscApiEnum`
        /// extension.
        /// </summary>
        public OtpClientModel ToModel(GeneratedOtpClient otpClient)
        {
            return new OtpClientModel
            {
                ClientId = otpClient.Id,
                Seed = otpClient.SeedBase32,
                Length = otpClient.CodeSize,
                Interval = otpClient.StepSeconds,
                Algorithm = otpClient.DigestAlgorithm.ToPscApiEnum()
            };
        }

        /// <summary>
        /// Wraps a single timestamp.
        /// </summary>
        public OtpClientDateModel ToOtpClientDateModel(DateTimeOffset otpDate)
        {
            return new OtpClientDateModel()
            {
                OtpDate = otpDate
            };
        }

        /// <summary>
        /// Pairings without a LastUsedDate are ignored, and the latest remaining one wins. When
        /// Pairings is null or none has been used, both last-certificate fields are null. The label
        /// has the form "Subject (42)", built from the pairing's certificate, so that navigation
        /// must be loaded.
        /// </summary>
        public Api.Devices.DeviceModel ToModel(Device device)
        {
            // `OrderByDescending` is stable, so among pairings with equal dates the first in
            // collection order is chosen.
            var mostRecentPairing = device.Pairings?.Where(p => p.LastUsedDate != null).OrderByDescending(p => p.LastUsedDate).FirstOrDefault();
            return new DeviceModel()
            {
                Id = device.Id,
                Platform = device.Platform,
                PlatformVersion = device.PlatformVersion,
                PlatformDeviceId = device.PlatformDeviceId,
                Name = device.Name,
                FriendlyName = device.FriendlyName,
                LastUsedDate = device.LastUsedDate,
                LastCertificateUsed = mostRecentPairing != null ? (mostRecentPairing.Certificate.SubjectName + " (" + mostRecentPairing.Certificate.OrderNumber + ")") : null,
                LastCertificateUseDate = mostRecentPairing?.LastUsedDate
            };
        }

        /// <summary>
        /// Renames the external policy fields to the API's names, for example MinDigits becomes
        /// MinNumericCharacters and MinLowercaseLetters becomes MinLowercaseCharacters. Values are
        /// copied without checks.
        /// </summary>
        public Api.ManagedCertificates.PasswordPolicyModel ToModel(Melsano.Amplia.Api.ManagedCertificates.PasswordPolicyModel policy)
        {
            return new Api.ManagedCertificates.PasswordPolicyModel
            {
                MinLength = policy.MinLength,
                MaxLength = policy.MaxLength,
                MinLowercaseCharacters = policy.MinLowercaseLetters,
                MinUppercaseCharacters = policy.MinUppercaseLetters,
                MinSpecialCharacters = policy.MinSpecialCaracters,
                MinNumericCharacters = policy.MinDigits
            };
        }

        /// <summary>
        /// Both policies use the single-policy overload above. The save options are read from the
        /// issue configuration on every call.
        /// </summary>
        public PinPukPolicyModel ToModel(Melsano.Amplia.Api.ManagedCertificates.PasswordPolicyModel pinPolicy, Melsano.Amplia.Api.ManagedCertificates.PasswordPolicyModel pukPolicy)
        {
            return new PinPukPolicyModel
            {
                PinPolicy = this.ToModel(pinPolicy),
                PukPolicy = this.ToModel(pukPolicy),
                SaveOptions = this.issueConfig.Value.GetPinPukWebSaveOptionList()
            };
        }
        /// <summary>
        /// Only the generated PUK is exposed.
        /// </summary>
        public ChangeCertificatePinPukModel ToModel(ChangePinPukResult result)
        {
            return new ChangeCertificatePinPukModel
            {
                GeneratedPuk = result.GeneratedPuk
            };
        }

        /// <summary>
        /// Card content and the send result stay nullable, so callers can report a card that was
        /// not produced or not sent.
        /// </summary>
        public PinPukCardNotificationModel ToModel(byte[]? cardContent, bool? wasSentSuccessfully, string cardTicket)
        {
            return new PinPukCardNotificationModel()
            {
                CardContent = cardContent,
                WasSentSuccessfully = wasSentSuccessfully,
                CardTicket = cardTicket
            };
        }

        /// <summary>
        /// Non-generic helper. It mutates the given summary and returns the same instance.
        /// </summary>
        private PscApplicationSummary fillSummary(PscApplication pscApplication, PscApplicationSummary summary)
        {
            summary.DisplayName = pscApplication.DisplayName;
            summary.Id = pscApplication.Id;
            return summary;
        }

        /// <summary>
        /// Returns only the display name and id of the application.
        /// </summary>
        public PscApplicationSummary ToSummary(Site.Entities.PscApplication pscApplication)
        {
            return fillSummary(pscApplication, new PscApplicationSummary());
        }

        /// <summary>
        /// RedirectUris is stored as JSON array text. For example, '["x","y"]' becomes a
        /// two-element list, and a null column gives an empty list. IsPublic is true only when the
        /// stored client type equals the public client type constant.
        /// </summary>
        public Api.PscApplication.PscApplicationModel ToPscApplicationModel(Site.Entities.PscApplication pscApplication)
        {
            var model = new PscApplicationModel
            {
                ClientId = pscApplication.ClientId,
                Comments = pscApplication.Comments,
                RedirectUris = pscApplication.RedirectUris != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(pscApplication.RedirectUris) : new List<string>(),
                Email = pscApplication.EmailAddress,
                IsPublic = pscApplication.ClientType == OpenIddict.Abstractions.OpenIddictConstants.ClientTypes.Public
            };
            // The return value is ignored because the helper fills the model in place. Without
            // this call the model would lack Id and DisplayName.
            fillSummary(pscApplication, model);
            return model;
        }



        /// <summary>
        /// With no argument the failure is null, which represents a deletion without a reported
        /// failure.
        /// </summary>
        public UserDeletionResponse ToUserDeletionResponseModel(UserDeletionFailures? failure = null)
        {
            return new UserDeletionResponse
            {
                Failure = failure
            };
        }

        /// <summary>
        /// Account summaries carry only id and email.
        /// </summary>
        public AccountSummary ToAccountSummary(User user)
        {
            return fillAccountSummary(user, new AccountSummary());
        }

        /// <summary>
        /// Each pairing contributes a summary of its certificate. User.Pairings and every pairing's
        /// Certificate must be loaded.
        /// </summary>
        public AccountModel ToAccountModel(User user)
        {
            return fillAccountSummary(user, new AccountModel
            {
                PairedCertificates = user.Pairings.ConvertAll(p => this.ToSummary(p.Certificate)),
            });
        }

        /// <summary>
        /// Sets the shared account fields on a summary or a subclass and returns the same instance.
        /// </summary>
        private T fillAccountSummary<T>(User user, T summary) where T : AccountSummary
        {
            summary.Id = user.Id;
            summary.EmailAddress = user.EmailAddress;
            return summary;
        }

        /// <summary>
        /// The PNG bytes are produced only when requested, so callers that only need the URL skip
        /// image generation and get null.
        /// </summary>
        public DirectAuthorizationRequestModel ToAuthorizationRequestModel(Guid authorizationRequestId, Uri authorizeUri, bool generateQrCodeImage)
        {
            return new DirectAuthorizationRequestModel
            {
                AuthorizationRequestId = authorizationRequestId,
                AuthorizeUrl = authorizeUri,
                AuthorizeQrCodePngBytes = generateQrCodeImage ? Utils.GenerateQrCodeImage(authorizeUri) : null
            };
        }

        /// <summary>
        /// Copies the OAuth parameters of the stored request, including redirect URI, state and
        /// PKCE challenge, for use when the flow continues.
        /// </summary>
        public AuthorizationRequestOAuthParamsModel ToOAuthParamsModel(AuthorizationRequestJsonV1 request)
        {
            return new AuthorizationRequestOAuthParamsModel()
            {
                ResponseType = request.ResponseType,
                ClientId = request.ClientId,
                RedirectUri = request.RedirectUri,
                State = request.State,
                Lifetime = request.Lifetime,
                Scope = request.Scope,
                CodeChallenge = request.CodeChallenge,
                CodeChallengeMethod = request.CodeChallengeMethod,
                LoginHint = request.LoginHint
            };
        }

        /// <summary>
        /// Copies the request's version, creation date, user-agent details and remote address. Of
        /// the OAuth fields it keeps only the response type, client id, lifetime and scope, not the
        /// redirect URI, state or code challenge.
        /// </summary>
        public AuthorizationRequestParamsModel ToParamsModel(AuthorizationRequestJsonV1 request)
        {
            return new AuthorizationRequestParamsModel()
            {
                Version = request.Version,
                CreationDate = request.CreationDate,
                UserAgentString = request.UserAgentString,
                UserAgentBrowser = request.UserAgentBrowser,
                UserAgentDevice = request.UserAgentDevice,
                UserAgentOS = request.UserAgentOS,
                RemoteIpAddress = request.RemoteIpAddress,
                CertificateId = request.CertificateId,
                ResponseType = request.ResponseType,
                ClientId = request.ClientId,
                Lifetime = request.Lifetime,
                Scope = request.Scope
            };
        }

        /// <summary>
        /// Exposes the managed certificate's content unchanged.
        /// </summary>
        public ManagedCertificateContentModel ToContentModel(ManagedCertificate managedCertificate)
        {
            return new ManagedCertificateContentModel
            {
                Content = managedCertificate.CertificateContent
            };
        }

        /// <summary>
        /// Name and Details are stored as JSON and deserialized into LocalizedString on each call.
        /// The null-forgiving operator assumes the stored JSON never deserializes to null.
        /// </summary>
        public CertificateNotificationSummary ToSummary(CertificateNotification certificateNotification)
        {
            return new CertificateNotificationSummary
            {
                Id = certificateNotification.Id,
                CertificateId = certificateNotification.CertificateId,
                Name = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalizedString>(certificateNotification.Name)!,
                Details = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalizedString>(certificateNotification.Details)!,
                Status = certificateNotification.Status,
                CreationDate = certificateNotification.CreationDate,
                ActionId = certificateNotification.ActionId,
                ActionType = certificateNotification.ActionType,
                ExpirationDate = certificateNotification.ExpirationDate
            };
        }

        /// <summary>
        /// CertificateId and NotificationName are read through the CertificateNotification
        /// navigation and its Certificate, so both must be loaded. The document is optional and
        /// stays null when not supplied. The details card and display texts are deserialized from
        /// stored JSON, without a null assertion.
        /// </summary>
        public PendingSignatureModel ToModel(Site.Entities.PendingSignature pendingSignature, PendingSignatureDocumentModel? documentModel = null)
        {
            return new PendingSignatureModel
            {
                Id = pendingSignature.Id,
                CertificateId = pendingSignature.CertificateNotification.Certificate.Id,
                Document = documentModel,
                NotificationName = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalizedString>(pendingSignature.CertificateNotification.Name)!,
                DetailsCard = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DetailsCardItem>>(pendingSignature.DetailsCard),
                DisplayIntroductionText = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalizedString>(pendingSignature.DisplayIntroductionText),
                DisplaySuccessMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<LocalizedString>(pendingSignature.DisplaySuccessMessage)
            };
        }

        /// <summary>
        /// A null pending signature gives a model whose PendingSignature is null. Otherwise the
        /// conversion above is used without a document.
        /// </summary>
        public CompleteCertificateIssueModel ToCompleteCertificateIssueModel(Site.Entities.PendingSignature? pendingSignature)
        {
            return new CompleteCertificateIssueModel()
            {
                PendingSignature = pendingSignature != null ? this.ToModel(pendingSignature) : null
            };
        }

        /// <summary>
        /// The thumbprint and order number come from the notification's certificate. SignedHash is
        /// the stored signature value.
        /// </summary>
        public PendingSignatureConcludedModel ToPendingSignatureConcludedModel(Site.Entities.PendingSignature pendingSignature)
        {
            return new PendingSignatureConcludedModel()
            {
                CertificateThumbprint = pendingSignature.CertificateNotification.Certificate.Thumbprint,
                OrderNumber = pendingSignature.CertificateNotification.Certificate.OrderNumber,
                SignedHash = pendingSignature.Signature
            };
        }
    }
}
