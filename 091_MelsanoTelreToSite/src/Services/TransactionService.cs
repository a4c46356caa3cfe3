/*
 * Records one transaction entity for each operation done on behalf of the request's subscription,
 * and reads tier and success data back from stored transactions. Each public Register method picks
 * a TransactionTypesV2 value, an optional discriminator and an optional details text, then calls
 * register. register writes nothing and returns null when the RegisterTransactions setting is off.
 * A discriminator holds one of three things: a success flag as "1" or "0", a monthly-user tier as
 * its integer, or a timestamp tier id as a Guid string. The static Get helpers parse these back
 * and return null when the type does not match or the text does not parse.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services
{
    public class TransactionService
    {
        private TransactionRepository _transactionRepository;
        private IOptions<AppGeneralConfig> _appGeneralConfig;
        private TimestampManager _timestampManager;
        private RequestContext _requestContext;

        public TransactionService(
            TransactionRepository transactionRepository,
            IOptions<AppGeneralConfig> appGeneralConfig,
            TimestampManager timestampManager,
            RequestContext requestContext
        )
        {
            _transactionRepository = transactionRepository;
            _appGeneralConfig = appGeneralConfig;
            _timestampManager = timestampManager;
            _requestContext = requestContext;
        }

        public async Task<Transaction> GetAsync(Guid id)
        {
            var t = await _transactionRepository.SelectByIdAsync(id);
            // A missing id becomes an ApiException with EntityNotFound, so callers never receive
            // null from this method.
            if (t == null)
            {
                throw new ApiException(ErrorCodesV2.EntityNotFound, $"Transaction not found: {id}");
            }
            return t;
        }

        public void RegisterPdfMarks(string fileName)
        {
            // A null or empty file name is recorded as "Filename: ?", so the details text is never
            // just the bare label.
            register(TransactionTypesV2.PdfMarks, details: "Filename: " + (!String.IsNullOrEmpty(fileName) ? fileName : "?"));
        }

        public void RegisterPdfStamp(string fileName)
        {
            register(TransactionTypesV2.PdfStamp, details: "Filename: " + (!String.IsNullOrEmpty(fileName) ? fileName : "?"));
        }

        public void RegisterSignatureValidation(string fileDigest)
        {
            registerSignatureInspectionOrValidation(TransactionTypesV2.ValidationV2, fileDigest);
        }

        public void RegisterSignatureInspection(string fileDigest)
        {
            registerSignatureInspectionOrValidation(TransactionTypesV2.InspectionV2, fileDigest);
        }

        private void registerSignatureInspectionOrValidation(TransactionTypesV2 type, string fileDigest)
        {
            // Validation and inspection use the same details format; the digest string is stored
            // as given, labelled with the configured document digest algorithm name.
            register(type, details: getDocumentDetails(fileDigest, Constants.DocumentDigestAlgorithmName));
        }

        public void RegisterSignature(SignatureTypes type, byte[] signatureValue)
        {
            // The arguments are evaluated before register runs, so an unmapped signature type
            // throws NotImplementedException even when transaction registration is disabled. The
            // digest here is taken from the signature value, not from the document.
            register(
                type: GetTransactionType(type),
                details: "Signature " + Constants.DocumentDigestAlgorithmName + " digest: " + Util.ComputeDocumentDigest(signatureValue));
        }

        public Transaction RegisterArchivalSignatureExtension(SignatureTypes type)
        {
            // Returns the created Transaction, or null when registration is disabled. RawSignature
            // and PadesOrXades have no archival mapping and throw before register is reached.
            return register(
                type: GetArchivalSignatureExtensionTransactionType(type));
        }

        private static string getDocumentDetails(string thumbprint, string algorithmName)
        {
            return "Document " + algorithmName + " thumbprint: " + thumbprint;
        }

        public void RegisterCertificateAuthentication(PKCertificate cert)
        {
            register(TransactionTypesV2.Authentications, details: "Certificate SHA-1 thumbprint: " + Util.GetThumbprintSha1(cert));
        }

        public void RegisterTimestamp(TimestampTier tier, DigestAlgorithmAndValue digest)
        {
            // The tier's Guid Id is stored as text so that GetTierFromTransaction can recover it
            // with Guid.TryParse. The details hold the digest algorithm name and the digest value
            // in hex.
            register(
                TransactionTypesV2.Timestamps,
                typeDiscriminator: $"{tier.Id}",
                details: "Digest: " + digest.Algorithm.Name + " " + EngineUtil.ConvertToHexString(digest.Value));
        }

        public Transaction RegisterFaceTecTransaction(FaceTecSessionTypes sessionType, bool? success = null)
        {
            // When success is null the discriminator stays null, and GetSuccessInformation later
            // yields null for this transaction because int.TryParse fails on null.
            return register(
                type: sessionType.GetTransactionType(),
                typeDiscriminator: success != null ? getSuccessTypeDiscriminator(success.Value) : null);
        }

        public void UpdateFaceTecLiveness3dMonthlyUserTier(Transaction t, FaceTecLiveness3dMonthlyUserTransactionTiers tier)
        {
            // Only monthly-user transactions carry a tier discriminator, so any other type throws.
            // The discriminator is changed on the given entity only; no repository call is made
            // here.
            if (t.Type != TransactionTypesV2.FaceTecLiveness3dMonthlyUser)
            {
                throw new InvalidOperationException();
            }
            t.TypeDiscriminator = GetFaceTecLiveness3dMonthlyUserTierDiscriminator(tier);
        }

        public static string GetFaceTecLiveness3dMonthlyUserTierDiscriminator(FaceTecLiveness3dMonthlyUserTransactionTiers tier)
        {
            // The tier is stored as its underlying integer, for example an enum value of 2 becomes
            // "2"; GetLiveness3dMonthlyUserTier reverses this.
            return $"{((int)tier)}";
        }
        
        public Transaction RegisterFaceTecLiveness3dMonthlyUser(FaceTecLiveness3dMonthlyUserTransactionTiers tier)
        {
            return register(
                type: TransactionTypesV2.FaceTecLiveness3dMonthlyUser,
                typeDiscriminator: GetFaceTecLiveness3dMonthlyUserTierDiscriminator(tier));
        }

        public Transaction RegisterFaceTecLiveness2d(bool success)
        {
            return register(
                type: TransactionTypesV2.FaceTecLiveness2d,
                typeDiscriminator: getSuccessTypeDiscriminator(success));
        }

        public Transaction RegisterDatavalidFaceValidationV3(bool processed)
        {
            // The processed flag is stored in the same "1"/"0" form as the success flags of the
            // other face checks.
            return register(
                type: TransactionTypesV2.DatavalidFaceValidationV3,
                typeDiscriminator: getSuccessTypeDiscriminator(processed));
        }

        public Transaction RegisterFaceTecMatch2d2d(bool success)
        {
            return register(
                type: TransactionTypesV2.FaceTecMatch2d2d,
                typeDiscriminator: getSuccessTypeDiscriminator(success));
        }

        public Transaction RegisterFaceTecMatch2d2dLowQuality(bool success)
        {
            return register(
                type: TransactionTypesV2.FaceTecMatch2d2dLowQuality,
                typeDiscriminator: getSuccessTypeDiscriminator(success));
        }

        public Transaction RegisterFaceTecMatch3d2d(bool success)
        {
            return register(
                type: TransactionTypesV2.FaceTecMatch3d2d,
                typeDiscriminator: getSuccessTypeDiscriminator(success));
        }

        public Transaction RegisterFaceTecMatch3d2dLowQuality(bool success)
        {
            return register(
                type: TransactionTypesV2.FaceTecMatch3d2dLowQuality,
                typeDiscriminator: getSuccessTypeDiscriminator(success));
        }

        public void RegisterDocumentLookup(string formattedKey)
        {
            registerDocumentLookup(TransactionTypesV2.DocumentLookup, formattedKey);
        }

        public void RegisterPendingDocumentLookup(string formattedKey)
        {
            registerDocumentLookup(TransactionTypesV2.PendingDocumentLookup, formattedKey);
        }

        private void registerDocumentLookup(TransactionTypesV2 type, string formattedKey)
        {
            register(type, details: "Key: " + formattedKey);
        }

        public Transaction RegisterFortFaceLiveness(bool success)
        {
            return register(
                type: TransactionTypesV2.FortFaceLiveness,
                typeDiscriminator: getSuccessTypeDiscriminator(success));
        }

        public Transaction RegisterFortFaceCapture(bool success)
        {
            return register(
                type: TransactionTypesV2.FortFaceCaptureV1,
                typeDiscriminator: getSuccessTypeDiscriminator(success));
        }

        public Transaction RegisterPdfAConversion()
        {
            return register(
                type: TransactionTypesV2.PdfAConversion);
        }

        public Transaction RegisterPdfAValidation()
        {
            return register(
                type: TransactionTypesV2.PdfAValidation);
        }

        private Transaction register(
            TransactionTypesV2 type,
            string typeDiscriminator = null,
            string details = null)
        {
            // When registration is off this returns before the subscription check, so methods that
            // return a Transaction can hand null to their callers.
            if (!_appGeneralConfig.Value.RegisterTransactions)
            {
                return null;
            }
            // This check must come before the next line, which uses the null-forgiving operator on
            // RequestSubscription.
            _requestContext.EnsureNormalSubscriptionSpecified();
            var subscriptionId = _requestContext.RequestSubscription!.Value.NormalSubscriptionId;
            return _transactionRepository.Create(subscriptionId, type, typeDiscriminator, details);
        }

        internal static TransactionTypesV2 GetTransactionType(SignatureTypes type)
        {
            // Three signature types collapse into the single PadesOrXades transaction type; any
            // other value throws.
            return type switch
            {
                SignatureTypes.RawSignature => TransactionTypesV2.SignaturesRaw,
                SignatureTypes.Cades => TransactionTypesV2.SignaturesCades,
                SignatureTypes.PadesOrXades or SignatureTypes.Pades or SignatureTypes.Xades => TransactionTypesV2.SignaturesPadesOrXades,
                _ => throw new NotImplementedException($"Unsupported signature type: {type}")
            };
        }

        internal static TransactionTypesV2 GetArchivalSignatureExtensionTransactionType(SignatureTypes type)
        {
            // Only Cades, Xades and Pades have archival extension types; Pades maps to the LT
            // extension. PadesOrXades, RawSignature and any other value throw.
            return type switch
            {
                SignatureTypes.Cades => TransactionTypesV2.CAdESAExtension,
                SignatureTypes.Xades => TransactionTypesV2.XAdESAExtension,
                SignatureTypes.Pades => TransactionTypesV2.PAdESLTExtension,
                _ => throw new NotImplementedException($"Unsupported signature type: {type}")
            };
        }

        private static string getSuccessTypeDiscriminator(bool success)
        {
            // true becomes "1" and false becomes "0", matching what getTypeDiscriminatorSuccess
            // reads back.
            return (success ? 1 : 0).ToString();
        }

        private static bool? getTypeDiscriminatorSuccess(string typeDiscriminator)
        {
            // Null, empty or non-numeric text gives null. Any positive integer counts as success:
            // "1" gives true, while "0" and "-1" give false.
            if (!int.TryParse(typeDiscriminator, out var i))
            {
                return null;
            }
            return i > 0;
        }

        public static bool? GetSuccessInformation(Transaction t)
        {
            // Only the listed face-check types store a success flag. Every other type gives null,
            // including FaceTecLiveness3dMonthlyUser, whose discriminator holds a tier.
            return t.Type switch
            {
                TransactionTypesV2.FaceTecLiveness2d or
                TransactionTypesV2.DatavalidFaceValidationV3 or
                TransactionTypesV2.FaceTecMatch2d2d or
                TransactionTypesV2.FaceTecMatch2d2dLowQuality or
                TransactionTypesV2.FaceTecMatch3d2d or
                TransactionTypesV2.FaceTecMatch3d2dLowQuality or
                TransactionTypesV2.FortFaceLiveness or
                TransactionTypesV2.FortFaceCaptureV1 or
                TransactionTypesV2.FaceTecLiveness3d
                    => getTypeDiscriminatorSuccess(t.TypeDiscriminator),
                _ => null,
            };
        }

        public static FaceTecLiveness3dMonthlyUserTransactionTiers? GetLiveness3dMonthlyUserTier(Transaction t)
        {
            // The discriminator is parsed only for the monthly-user type. The cast that follows
            // does not check the value, so any integer becomes a tier value even if no enum member
            // is named for it.
            if (t.Type != TransactionTypesV2.FaceTecLiveness3dMonthlyUser ||
               !int.TryParse(t.TypeDiscriminator, out var i))
            {
                return null;
            }
            return (FaceTecLiveness3dMonthlyUserTransactionTiers)i;
        }

        public TimestampTier GetTierFromTransaction(Transaction transaction)
        {
            // Non-timestamp transactions, empty discriminators and text that is not a Guid all
            // give null.
            if (transaction.Type != TransactionTypesV2.Timestamps ||
                String.IsNullOrEmpty(transaction.TypeDiscriminator) ||
                !Guid.TryParse(transaction.TypeDiscriminator, out var tierId))
            {
                return null;
            }
            var tier = _timestampManager.GetTier(tierId);
            // A tier id that the manager no longer knows still yields a non-null placeholder
            // carrying only the Id. Callers therefore get null only when the discriminator itself
            // was unusable.
            if (tier == null)
            {
                // Tier has probably been deleted
                tier = new TimestampTier()
                {
                    Id = tierId
                };
            }
            return tier;
        }
    }
}
