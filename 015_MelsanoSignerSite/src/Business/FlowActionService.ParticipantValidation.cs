using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.Extensions.Options;
using IdentifierType = Melsano.Signer.Api.IdentifierType;

namespace Melsano.Signer.Site.Business
{
    public partial class FlowActionService
    {
        /// <summary>
        /// Validates one action's pre-positioned marks. It checks that each mark type is accepted
        /// for the action type, that envelope marks carry no upload id, and that upload ids exist
        /// in the uploaded set. For non-simple signatures it also limits signature marks per
        /// upload.
        /// </summary>
        private void validatePrePositionedMarks(string prefix, int actionIndex, FlowActionCreateModel action, HashSet<string>? uploadsIdsSet = null, bool isEnvelope = false, SignatureTypes signatureType = default)
        {
            var acceptedMarkTypes = GetAcceptedPrePositioningMarkTypes(action.Type);

            for (var j = 0; j < action.PrePositionedMarks.Count; j++)
            {
                if (!acceptedMarkTypes.Contains(action.PrePositionedMarks[j].Type))
                {
                    business.AddIndexedModelError($"{prefix}[{actionIndex}].{nameof(FlowActionCreateBaseModel.PrePositionedMarks)}", j, nameof(PrePositionedDocumentMarkModel.Type), $"Positioning marks of type {action.PrePositionedMarks[j].Type} isn't supported on flow actions of type {action.Type}");
                }

                if (isEnvelope && !string.IsNullOrEmpty(action.PrePositionedMarks[j].UploadId))
                {
                    business.AddIndexedModelError($"{prefix}[{actionIndex}].{nameof(FlowActionCreateBaseModel.PrePositionedMarks)}", j, nameof(PrePositionedDocumentMarkModel.UploadId), "Upload Id must be null for envelope");
                    // Skips the upload-id lookup for this mark only; the type error above has
                    // already been recorded.
                    continue;
                }
                // A null or empty set turns off upload-id checks. A null upload id is never
                // checked against the set.
                if (uploadsIdsSet is { Count: > 0 })
                {
                    var uploadId = action.PrePositionedMarks[j].UploadId;
                    if (uploadId != null && !uploadsIdsSet.Contains(uploadId))
                    {
                        var message = $"Upload Id ({uploadId}) not found in uploaded files";
                        business.AddIndexedModelError($"{prefix}[{actionIndex}].{nameof(FlowActionCreateBaseModel.PrePositionedMarks)}", j, nameof(PrePositionedDocumentMarkModel.UploadId), message);
                    }
                }
            }

            // The per-upload limit is 1 for single participants. For signer and notifier groups
            // the limit is NumberRequiredActions.
            if (signatureType != SignatureTypes.Simple)
            {
                // A null NumberRequiredActions makes the limit null, and comparing a count with
                // null is always false, so no group is flagged. Example: a group needing 2
                // participants with 3 signature marks on one upload exceeds the limit, while 2
                // marks pass.
                int? markTypeLimit = action.Type is FlowActionType.SignersGroup or FlowActionType.NotifiersGroup ?
                action.NumberRequiredActions : 1;

                // Only signature marks are counted. Grouping by UploadId puts marks with no upload
                // id into one group of their own.
                var redundantMarks = action.PrePositionedMarks
                    .Select((mark, index) => new { mark, index })
                    .Where(x => x.mark.Type == DocumentMarkType.Signature)
                    .GroupBy(x => new { x.mark.UploadId, x.mark.Type })
                    .Where(g => g.Count() > markTypeLimit)
                    .SelectMany(g => g.Select(x => (x.mark.Type, x.index)));

                // Every mark in an over-limit group is reported, not only the extra ones. With a
                // limit of 1 and 3 marks on one upload, all 3 indexes get an error.
                foreach (var markAndIndex in redundantMarks)
                {
                    var message = action.Type is FlowActionType.SignersGroup or FlowActionType.NotifiersGroup ?
                        $"A rule with {action.NumberRequiredActions} required participants has a limit of {action.NumberRequiredActions} marks of type {markAndIndex.Type}" :
                        $"The mark type {markAndIndex.Type} appears multiple times on the same flow action, and this isn't supported by flow actions of type {action.Type}";
                    business.AddIndexedModelError(
                        $"{prefix}[{actionIndex}].{nameof(FlowActionCreateBaseModel.PrePositionedMarks)}",
                        markAndIndex.index,
                        nameof(PrePositionedDocumentMarkModel.Type),
                        message
                    );
                }
            }

        }

        /// <summary>
        /// Only signers and sign rules are inspected; other flow action kinds are never included.
        /// </summary>
        public static HashSet<Guid> GetFlowActionIdsRequiringDatavalid(IEnumerable<FlowAction> flowActions)
        {
            return flowActions
                .Where(fa => (fa is Entities.Signer signer && signer.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.DatavalidAuthentication)) ||
                             (fa is SignRule rule && rule.RequiredAuthenticationToSignElectronically.Contains(AuthenticationTypes.DatavalidAuthentication)))
                .Select(fa => fa.Id)
                .ToHashSet();
        }

        /// <summary>
        /// A security context takes precedence. Without one, Simple signatures use the Simple
        /// authentication section when it exists. Every other case uses the general
        /// electronic-signature settings.
        /// </summary>
        private (bool requireLiveness, bool requireDatavalidLiveness) getLivenessRequirement(SignatureTypes signatureType, SecurityContextSummary? securityContext)
        {
            if (securityContext != null)
            {
                return (securityContext.RequireLivenessOnSelfieAuthentication, securityContext.RequireLivenessOnDatavalidAuthentication);
            }

            var signatureTypeConfig = signatureType == SignatureTypes.Simple ?
                signatureTypesConfig.Value.Simple.Authentication : null;

            return signatureTypeConfig != null ?
                (signatureTypeConfig.RequireLivenessOnSelfieAuthentication, signatureTypeConfig.RequireLivenessOnDatavalidAuthentication) :
                (electronicSignatureConfig.Value.RequireLivenessOnSelfieAuthentication, electronicSignatureConfig.Value.RequireLivenessOnDatavalidAuthentication);
        }

        /// <summary>
        /// Error keys are "baseFlowAction", prefixed by modelNamePrefix when one is given, and
        /// indexed by the action's position in the list.
        /// </summary>
        private async Task validateElectronicSignatureAuthenticationAsync(List<BaseFlowActionData> baseFlowAction, SignatureTypes signatureType, SecurityContextSummary? securityContext, string? modelNamePrefix = null, bool disableElectronicSignatureAuthChecks = false, List<FlowAction>? flowActions = null, Guid? subscriptionId = null, ISet<Guid>? flowActionIdsRequiringDatavalid = null)
        {
            bool? orgDatavalidEnabled = null;
            var (requireLiveness, requireDatavalidLiveness) = getLivenessRequirement(signatureType, securityContext);
            
            for (var i = 0; i < baseFlowAction.Count; i++)
            {
                var action = baseFlowAction[i];
                var modelName = "baseFlowAction";
                if (!string.IsNullOrEmpty(modelNamePrefix))
                {
                    modelName = $"{modelNamePrefix}.{modelName}";
                }

                // A null AllowElectronicSignature skips these checks, as does false.
                if (action.AllowElectronicSignature == true)
                {
                    if (!electronicSignatureConfig.Value.Enabled)
                    {
                        business.AddIndexedModelError(modelName, i, nameof(action.AllowElectronicSignature), "The electronic signature is disabled");
                    }
                    else if (subscriptionId.HasValue)
                    {
                        var orgEnabled = await subscriptionService.IsOrganizationElectronicSignatureEnabledAsync(subscriptionId.Value);
                        if (!orgEnabled)
                        {
                            business.AddIndexedModelError(modelName, i, nameof(action.AllowElectronicSignature), "The electronic signature is disabled for this organization");
                        }
                    }
                }

                // This flag turns off the authentication and identifier rules. The enabled checks
                // above still run.
                if (!disableElectronicSignatureAuthChecks)
                {
                    // Only an explicit false rejects the authentication flags; null leaves them
                    // open.
                    if (action.AllowElectronicSignature == false)
                    {
                        if (action.RequireAuthenticatorAppToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireAuthenticatorAppToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");

                        if (action.RequireSmsAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireSmsAuthenticationToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");

                        if (action.RequireWhatsappAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireWhatsappAuthenticationToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");

                        if (action.RequireSelfieAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireSelfieAuthenticationToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");

                        if (action.RequireDatavalidAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireDatavalidAuthenticationToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");

                        if (action.RequirePixAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequirePixAuthenticationToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");

                        if (action.RequireLivenessAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireLivenessAuthenticationToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");

                        if (action.RequireIdScanAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireIdScanAuthenticationToSignElectronically), $"This field is disabled when the parameter {nameof(action.AllowElectronicSignature)} is false");
                    }

                    if (!electronicSignatureConfig.Value.EnableOtpAuthentication)
                        if (action.RequireAuthenticatorAppToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireAuthenticatorAppToSignElectronically), "The authentication by OTP is disabled");

                    if (!electronicSignatureConfig.Value.EnableSmsAuthentication)
                        if (action.RequireSmsAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireSmsAuthenticationToSignElectronically), "The authentication by SMS is disabled");

                    if (!electronicSignatureConfig.Value.EnableWhatsappAuthentication)
                        if (action.RequireWhatsappAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireWhatsappAuthenticationToSignElectronically), "The authentication by Whatsapp is disabled");

                    if (!electronicSignatureConfig.Value.EnableSelfieAuthentication)
                        if (action.RequireSelfieAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireSelfieAuthenticationToSignElectronically), "The authentication by selfie is disabled");

                    // Datavalid is checked at three levels: the global switch, then the
                    // organization setting, which needs a subscription id.
                    if (!electronicSignatureConfig.Value.EnableDatavalidAuthentication)
                    {
                        if (action.RequireDatavalidAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireDatavalidAuthenticationToSignElectronically), "The authentication by datavalid is disabled");
                    }
                    else if (action.RequireDatavalidAuthenticationToSignElectronically == true && subscriptionId.HasValue)
                    {
                        // An edited action whose stored flow action already requires Datavalid
                        // skips the organization check, so an existing requirement is not rejected
                        // here. New actions are always checked.
                        var isDatavalidRequiredForAction = action is FlowActionEditModel editAction && (flowActionIdsRequiringDatavalid?.Contains(editAction.FlowActionId) ?? false);
                        if (!isDatavalidRequiredForAction)
                        {
                            // The organization setting is fetched at most once per call and reused
                            // for later actions through the cached nullable.
                            var orgEnabled = orgDatavalidEnabled ??= await subscriptionService.IsOrganizationDatavalidEnabledAsync(subscriptionId.Value);
                            if (!orgEnabled)
                            {
                                business.AddIndexedModelError(modelName, i, nameof(action.RequireDatavalidAuthenticationToSignElectronically), "The authentication by datavalid is disabled for this organization");
                            }
                        }
                    }

                    if (!electronicSignatureConfig.Value.EnablePixAuthentication)
                        if (action.RequirePixAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequirePixAuthenticationToSignElectronically), "The authentication by Pix is disabled");

                    if (!electronicSignatureConfig.Value.EnableLivenessAuthentication)
                        if (action.RequireLivenessAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireLivenessAuthenticationToSignElectronically), "Liveness authentication is disabled");

                    if (!electronicSignatureConfig.Value.EnableIdScanAuthentication)
                        if (action.RequireIdScanAuthenticationToSignElectronically == true)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireIdScanAuthenticationToSignElectronically), "The id scan authentication is disabled");

                    // Whether Datavalid or selfie needs liveness comes from
                    // getLivenessRequirement. The error is attached to the liveness flag itself.
                    if (action.RequireLivenessAuthenticationToSignElectronically != true)
                    {
                        if (action.RequireDatavalidAuthenticationToSignElectronically == true && requireDatavalidLiveness)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireLivenessAuthenticationToSignElectronically), "Liveness authentication is required when using DatavalidAuthentication");
                    }
                    if (action.RequireLivenessAuthenticationToSignElectronically != true)
                    {
                        if (action.RequireSelfieAuthenticationToSignElectronically == true && requireLiveness)
                            business.AddIndexedModelError(modelName, i, nameof(action.RequireLivenessAuthenticationToSignElectronically), "Liveness authentication is required when using SelfieAuthentication");
                    }

                    if (action is FlowActionCreateModel createAction)
                    {
                        if (createAction.Type == FlowActionType.Signer)
                        {
                            // For new signers only the primary Identifier counts.
                            var isMissing = string.IsNullOrEmpty(createAction?.User?.Identifier);
                            validateIdentifierRequirementForAuth(createAction, isMissing, "Participant must have an Identifier", modelName, i);
                        }
                        else if (createAction.Type == FlowActionType.SignersGroup)
                        {
                            // One rule user without an identifier fails the whole rule. An empty
                            // rule user list passes.
                            var hasMissingIdentifierInRule = createAction.RuleUsers.Any(sru => string.IsNullOrEmpty(sru.Identifier));
                            validateIdentifierRequirementForAuth(createAction, hasMissingIdentifierInRule, "All rule users must have an Identifier", modelName, i);
                        }
                    }
                    else if (action is FlowActionEditModel editAction)
                    {
                        // If flowActions is null or holds no matching id, the entity is null and
                        // no identifier rule is applied to this action.
                        var flowAction = flowActions?.FirstOrDefault(fa => fa.Id == editAction.FlowActionId);
                        // Stored participants are checked against the default identifier type from
                        // the scope configuration.
                        var defaultIdentifierType = identifierScopeConfig.Value.GetDefaultIdentifierType();
                        if (flowAction is Entities.Signer signer)
                        {
                            var isMissing = signer.User == null || !signer.User.TryGetIdentifierForFlowAction(signer, defaultIdentifierType, out _);
                            validateIdentifierRequirementForAuth(editAction, isMissing, "Participant must have an Identifier", modelName, i);
                        }
                        else if (flowAction is SignRule signRule)
                        {
                            var hasMissingIdentifierInRule = signRule.SignRuleUsers.Any(sru => !sru.User.TryGetIdentifierForFlowAction(signRule, defaultIdentifierType, out _));
                            validateIdentifierRequirementForAuth(editAction, hasMissingIdentifierInRule, "All rule users must have an Identifier", modelName, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Datavalid and Pix need an identifier, so other authentication types never produce
        /// an error here.
        /// </summary>
        private void validateIdentifierRequirementForAuth(BaseFlowActionData action, bool isIdentifierMissing, string baseErrorMessage, string modelName, int index)
        {
            if (!isIdentifierMissing) return;

            if (action.RequireDatavalidAuthenticationToSignElectronically == true)
                business.AddIndexedModelError(modelName, index, nameof(action.RequireDatavalidAuthenticationToSignElectronically), $"{baseErrorMessage} in order to use Datavalid authentication.");
            if (action.RequirePixAuthenticationToSignElectronically == true)
                business.AddIndexedModelError(modelName, index, nameof(action.RequirePixAuthenticationToSignElectronically), $"{baseErrorMessage} in order to use Pix authentication.");
        }

        /// <summary>
        /// Identifiers may be null; it is then passed through as null rather than as an empty list.
        /// </summary>
        private bool hasAnyAllowedIdentifier(Entities.User user)
        {
            var identifiersModel = user.Identifiers?.ConvertAll(i => new UserIdentifierModel
            {
                Type = i.Type,
                Value = i.Value
            });
            return identifierScopeConfig.Value.HasAnyAllowedIdentifier(user.Identifier, identifiersModel);
        }

        /// <summary>
        /// Adds field errors for one participant at prefix[index]. A null user gets a single error
        /// with no property name.
        /// </summary>
        private async Task validateParticipantAsync(string prefix, int index, ParticipantUserModel user, bool validateEmail = false, bool requirePhoneNumber = false)
        {
            if (user == null)
            {
                business.AddIndexedModelError(prefix, index, "User information is required");
            }
            else
            {
                // This runs for both existing and new participants, before the branch.
                identifierHandlerProvider.ValidateRequestedIdentifier(user.IdentifierType, user.Identifier);

                // For an existing user only identifier presence is checked. Name, email and phone
                // values in the request are not validated here, apart from the phone rule below.
                if (user.Id.HasValue)
                {
                    // An unknown id throws instead of adding a field error, so validation stops at
                    // this participant.
                    var existingUser = await userRepository.SelectByIdAsync(user.Id.Value) ?? throw exception.Api(ErrorCodes.UserNotExist, new { Id = user.Id });
                    if (identifierScopeConfig.Value.IsAtLeastOneIdentifierRequired() && !hasAnyAllowedIdentifier(existingUser))
                        business.AddIndexedModelError(prefix, index, "Identifier", "The participant has no identifier and at least one is required");
                }
                else
                {
                    if (string.IsNullOrEmpty(user.Name))
                    {
                        business.AddIndexedRequiredProperty(prefix, index, nameof(user.Name));
                    }

                    // The scope configuration decides which identifier is required. Identifiers
                    // are also passed so alternative identifiers can be considered.
                    if (identifierScopeConfig.Value.IsRequiredIdentifierMissing(user.IdentifierType, user.Identifier, user.Identifiers))
                    {
                        business.AddIndexedRequiredProperty(prefix, index, nameof(user.Identifier));
                    }
                    // The handler is chosen by IdentifierType, and its Name is used in the error
                    // text.
                    var identifierHandler = identifierHandlerProvider.GetHandlerOfType(user.IdentifierType);
                    if (!identifierHandler.IsValid(user.Identifier))
                    {
                        business.AddIndexedModelError(prefix, index, nameof(user.Identifier), $"{identifierHandler.Name} is invalid");
                    }
                    if (string.IsNullOrEmpty(user.Email))
                    {
                        business.AddIndexedRequiredProperty(prefix, index, nameof(user.Email));
                    }

                    // The email format is checked only when the caller asks. Otherwise a non-empty
                    // value is accepted as is.
                    if (validateEmail && !Api.Attributes.Validations.IsValidEmail(user.Email))
                    {
                        business.AddIndexedModelError(prefix, index, nameof(user.Email), "The email is invalid");
                    }

                    // The phone number is optional for new participants but must parse when given.
                    if (!string.IsNullOrEmpty(user.Phone) && !PhoneNumberParser.IsValid(user.Phone))
                    {
                        business.AddIndexedModelError(prefix, index, nameof(user.Phone), $"{user.Phone} is invalid");
                    }
                }
                // This applies to both existing and new participants. A new participant with an
                // unparseable phone gets a Phone error both here and from the format check above.
                if (requirePhoneNumber)
                {
                    if (string.IsNullOrEmpty(user.Phone))
                    {
                        business.AddIndexedModelError(prefix, index, nameof(user.Phone), "Phone number is required");
                    }
                    else if (!PhoneNumberParser.IsValid(user.Phone))
                    {
                        business.AddIndexedModelError(prefix, index, nameof(user.Phone), $"{user.Phone} is an invalid phone number");
                    }
                }
            }
        }
    }
}
