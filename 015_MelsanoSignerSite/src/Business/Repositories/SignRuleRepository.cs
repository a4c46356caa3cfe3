/*
 * Builds and maintains the signing rules that make up a document's flow. Create turns each
 * incoming flow-action model into a pending SignRule and attaches its participant rows (built by
 * SignRuleUserRepository), its pre-positioned marks and, for XML documents, its XAdES options.
 * When a model is an import model, the new rule is instead marked completed and each participant
 * receives the recorded signature or refusal data, matched by position. AddUser and RemoveUser
 * keep a rule's SignRuleUsers collection and the context's set in step. No method here calls
 * SaveChanges, so every change stays pending until the caller saves the context.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class SignRuleRepository
    {
        private readonly AppDbContext dbContext;
        private readonly SignRuleUserRepository signRuleUserRepository;
        private readonly ExceptionBuilder exception;
        private readonly XadesOptionsRepository xadesOptionsRepository;
        private readonly DocumentMarkRepository documentMarkRepository;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly ITimeService timeService;
        private readonly ICombProvider combProvider;

        public SignRuleRepository(AppDbContext dbContext,
            SignRuleUserRepository signRuleUserRepository,
            ExceptionBuilder exception,
            XadesOptionsRepository xadesOptionsRepository,
            DocumentMarkRepository documentMarkRepository,
            IdentifierHandlerProvider identifierHandlerProvider,
            ITimeService timeService,
            ICombProvider combProvider)
        {
            this.dbContext = dbContext;
            this.signRuleUserRepository = signRuleUserRepository;
            this.exception = exception;
            this.xadesOptionsRepository = xadesOptionsRepository;
            this.documentMarkRepository = documentMarkRepository;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.timeService = timeService;
            this.combProvider = combProvider;
        }

        /// <summary>
        /// Looks a rule up by key. A missing rule raises the API error SignRulesNotFound carrying
        /// the requested id, so callers never receive null.
        /// </summary>
        public async System.Threading.Tasks.Task<SignRule> SelectByIdAsync(Guid id)
        {
            var signRule = await dbContext.SignRules
                .FirstOrDefaultAsync(sr => sr.Id == id);

            return signRule ?? throw exception.Api(ErrorCodes.SignRulesNotFound, new { signRuleId = id });
        }

        /// <summary>
        /// fileId restricts pre-positioned marks to one upload, and isDocXml decides whether XAdES
        /// options are applied. usersDict must hold every participant id of every model, because
        /// SignRuleUserRepository.Create indexes it directly. Each created rule is registered with
        /// both the context and doc.FlowActions.
        /// </summary>
        public void Create<T>(Document doc, IEnumerable<T> signRules, Dictionary<Guid, User> usersDict, bool isDocXml, string fileId = null) where T : FlowActionCreateModel
        {
            // The handler is fetched once, outside the loop, and reused to normalize the company
            // identifier of every rule.
            var idHandler = identifierHandlerProvider.GetHandler();
            foreach (T signRule in signRules)
            {
                var signRuleUsers = signRuleUserRepository.Create(signRule.RuleUsers, usersDict);
                // With fileId "a" and marks whose UploadId is "a", "b" and null, the "a" and null
                // marks are kept. When PrePositionedMarks is null, the ?. yields null, and that
                // null is what CreatePrePositioned receives.
                var prePositionedMarks = fileId == null
                    ? signRule.PrePositionedMarks
                    : signRule.PrePositionedMarks?.FindAll(p => p.UploadId == fileId || p.UploadId == null);

                // The ten separate flags are collapsed into one list of required authentication
                // methods, which is stored on the rule.
                var auth = RequiredAuthenticationToSignElectronicallyUtil.ToList(
                    signRule.AllowElectronicSignature,
                    signRule.RequireSmsAuthenticationToSignElectronically,
                    signRule.RequireAuthenticatorAppToSignElectronically,
                    signRule.RequireSelfieAuthenticationToSignElectronically,
                    signRule.RequireDatavalidAuthenticationToSignElectronically,
                    signRule.RequirePixAuthenticationToSignElectronically,
                    signRule.DisableEmailAuthenticationToSignElectronically,
                    signRule.RequireWhatsappAuthenticationToSignElectronically,
                    signRule.RequireLivenessAuthenticationToSignElectronically,
                    signRule.RequireIdScanAuthenticationToSignElectronically);

                // The rule starts pending, with a fresh COMB id and both dates set to now. The
                // import branch below may overwrite these values. NumberRequiredActions is read
                // with .Value, so a model without it throws. An explicit holder type wins;
                // otherwise RequireCompanyCertificate == true gives Company, and anything else
                // gives null. Optional booleans default to false, and a missing
                // SignatureInitialsMode takes its default value.
                var signRuleToAdd = new SignRule()
                {
                    Id = combProvider.Create(),
                    RuleName = signRule.RuleName,
                    Status = ActionStatus.Pending,
                    Step = signRule.Step,
                    NumberRequiredSignatures = signRule.NumberRequiredActions!.Value,
                    SignRuleUsers = signRuleUsers,
                    Title = signRule.Title,
                    CreationDate = timeService.GetDateNow(),
                    UpdateDate = timeService.GetDateNow(),
                    DocumentMarks = documentMarkRepository.CreatePrePositioned(doc.Id, prePositionedMarks),
                    RequiredAuthenticationToSignElectronically = auth,
                    RequiredCertificateType = signRule.RequiredCertificateTypeToSign,
                    RequiredCertificateHolderType = signRule.RequiredCertificateHolderTypeToSign ?? (signRule.RequireCompanyCertificate == true ? CertificateHolderTypes.Company : null),
                    RequiredCompanyIdentifier = idHandler.NormalizeCompanyIdentifier(signRule.RequiredCompanyIdentifier),
                    SignatureInitialsMode = signRule.SignatureInitialsMode.GetValueOrDefault(),
                    AllowRuleFlowToContinueIfRefused = signRule.AllowRuleFlowToContinueIfRefused ?? false,
                    AllowTelrivikSignature = signRule.AllowTelrivikSignature ?? false,
                    DisableRefusal = signRule.DisableRefusal,
                    NotificationLanguage = signRule.NotificationLanguage,
                };

                // XAdES options are attached only when the document is XML and the model supplies
                // them. In every other case they are ignored without error.
                if (isDocXml && signRule.XadesOptions != null)
                {
                    xadesOptionsRepository.Create(signRuleToAdd, signRule.XadesOptions);
                }

                // An import model describes a rule that was already carried out. A supplied id
                // replaces the generated one, the status becomes Completed, and the creation date
                // falls back to the document's creation date. The update date is taken exactly as
                // the import gives it.
                if (signRule is FlowActionImportModel importModel)
                {
                    signRuleToAdd.Id = importModel.Id ?? signRuleToAdd.Id;
                    signRuleToAdd.Status = ActionStatus.Completed;
                    signRuleToAdd.CreationDate = importModel.CreationDate ?? doc.CreationDate;
                    signRuleToAdd.UpdateDate = importModel.UpdateDate;

                    //Match one-to-one rules with users
                    for (int i = 0; i < signRuleUsers.Count; i++)
                    {
                        // The pairing assumes SignRuleUsersInfo is in the same order as RuleUsers
                        // and has at least as many entries. Dates, field name and refusal data are
                        // copied for every participant, whether or not they signed.
                        var signRuleUser = signRuleUsers[i];
                        var ruleUserInfo = importModel.SignRuleUsersInfo[i];

                        signRuleUser.SignatureDate = ruleUserInfo.SignatureDate;
                        signRuleUser.SignatureFieldName = ruleUserInfo.SignatureFieldName;
                        signRuleUser.RefusalDate = ruleUserInfo.RefusalDate;
                        signRuleUser.RefusalReason = ruleUserInfo.RefusalReason;

                        // Electronic-signature details are filled in only for participants who
                        // signed and whose info states whether the signature was a timestamp. When
                        // IsElectronicTimestamp is null, those fields are left unset.
                        if (ruleUserInfo.SignatureDate != null)
                        {
                            if (ruleUserInfo.IsElectronicTimestamp != null)
                            {
                                signRuleUser.SigningCertificateThumbprint = ruleUserInfo.SigningCertificateThumbprint;
                                // A missing field name is generated from the rule id and the user
                                // id. That rule id is read after the import id override above, so
                                // the name refers to the final id.
                                signRuleUser.SignatureFieldName = ruleUserInfo.SignatureFieldName ??
                                    CustomSignatureFieldNameDto.CreateElectronicSelfSignedCertificate(signRuleToAdd.Id, signRuleUser.UserId).ToString();
                                signRuleUser.SignatureHash = ruleUserInfo.SignatureHash;
                                // true maps to Timestamp and false maps to SelfSigned.
                                signRuleUser.ElectronicSignatureType = ruleUserInfo.IsElectronicTimestamp.Value ? ElectronicSignatureTypes.Timestamp : ElectronicSignatureTypes.SelfSigned;
                                signRuleUser.EvidencesStorageId = ruleUserInfo.EvidencesStorageId;
                                signRuleUser.EvidencesSha256 = ruleUserInfo.EvidencesSha256;
                            }
                        }
                    }
                }

                // Adding the rule to both the context and the document's FlowActions makes it
                // tracked for insertion and linked to the document.
                dbContext.SignRules.Add(signRuleToAdd);
                doc.FlowActions.Add(signRuleToAdd);
            }
        }

        /// <summary>
        /// Attaches a new participant to an existing rule, setting both the foreign keys and the
        /// navigations. EmailAddress is stored only when it differs from the user's account email,
        /// so null means the two match.
        /// </summary>
        public SignRuleUser AddUser(SignRule signRule, User user, Api.Users.ParticipantUserModel newUser)
        {
            var signRuleUser = new SignRuleUser
            {
                Id = combProvider.Create(),
                SignRuleId = signRule.Id,
                SignRule = signRule,
                UserId = user.Id,
                User = user,
                EmailAddress = user.EmailAddress != newUser.Email ? newUser.Email : null,
                IdentifierType = newUser.IdentifierType,
            };
            signRule.SignRuleUsers.Add(signRuleUser);
            dbContext.SignRuleUsers.Add(signRuleUser);

            return signRuleUser;
        }

        /// <summary>
        /// Removes the participant from the rule's collection and marks it for deletion in the
        /// context. The row is actually deleted only when the context is saved.
        /// </summary>
        public void RemoveUser(SignRule signRule, SignRuleUser signRuleUser)
        {
            signRule.SignRuleUsers.Remove(signRuleUser);
            dbContext.SignRuleUsers.Remove(signRuleUser);
        }
    }
}
