/*
 * Resolves the participants named in flow action and observer create models to users, validates
 * flow action create and edit requests, and persists new actions through one repository per action
 * type. FindOrCreateParticipantsUserAsync returns a user dictionary keyed by Guid, and AddActions
 * hands that dictionary to each repository. ValidateFlowActionsAsync mostly records indexed model
 * errors through business and keeps going, but throws through exception for health document count
 * mismatches. The edit path and the AddActions duplicate check throw through exception.Assert
 * instead of collecting errors.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Business;

public partial class FlowActionService
{
    /// <summary>
    /// Signer and Approver actions contribute their single User, and SignRule and ApproverRule
    /// actions contribute every entry of RuleUsers. Observers are added when the list is present,
    /// and userService resolves the combined list in one call.
    /// </summary>
    public async Task<Dictionary<Guid, User>> FindOrCreateParticipantsUserAsync(List<FlowActionCreateModel> actions, List<ObserverCreateModel> observers, Subscription subscription, bool disablePendingActionNotifications = false)
    {
        var participants = new List<ParticipantUserModel?>();

        // The list element type is nullable, so an action with no User adds a null entry, and
        // userService receives it as is.
        participants.AddRange(actions.Where(fa => fa.Type == FlowActionType.Signer || fa.Type == FlowActionType.Approver).Select(fa => fa.User));
        participants.AddRange(actions.Where(fa => fa.Type == FlowActionType.SignRule).SelectMany(fa => fa.RuleUsers));
        participants.AddRange(actions.Where(fa => fa.Type == FlowActionType.ApproverRule).SelectMany(fa => fa.RuleUsers));
        // A null observers list is tolerated here and simply adds nothing.
        if (observers is not null) participants.AddRange(observers.Select(o => o.User));

        return await userService.FindOrCreateParticipantsAsync(participants, disablePendingActionNotifications, subscription, true);
    }

    /// <summary>
    /// Mutates the incoming models first, then rejects duplicate resolved rule users, then creates
    /// each action type through its repository, and finally refreshes the document's user list.
    /// Users are looked up in usersDict by the repositories.
    /// </summary>
    public void AddActions<T>(Document doc, List<T> actionsToAdd, List<ObserverCreateModel> observersToAdd, Dictionary<Guid, User> usersDict, Agent? docCreator = null, string? fileUploadId = null) where T : FlowActionCreateModel
    {
        foreach (var action in actionsToAdd)
        {
            // OnlyElectronic forces the flag to true and OnlyIcp forces it to false. Any other
            // signature type keeps the value sent in the request.
            if (doc.SignatureType == SignatureTypes.OnlyElectronic) action.AllowElectronicSignature = true;
            else if (doc.SignatureType == SignatureTypes.OnlyIcp) action.AllowElectronicSignature = false;
        }
        
        // This throws before any repository call, so a duplicate stops this method from creating
        // anything.
        validateResolvedRuleUsersAreDistinct(actionsToAdd);

        // These Where queries are deferred and are enumerated inside the repositories against the
        // already normalized models.
        var signers = actionsToAdd.Where(fa => fa.Type == FlowActionType.Signer);
        var approvers = actionsToAdd.Where(fa => fa.Type == FlowActionType.Approver);
        var signRules = actionsToAdd.Where(fa => fa.Type == FlowActionType.SignRule);
        var approverRules = actionsToAdd.Where(fa => fa.Type == FlowActionType.ApproverRule);
        // Mime type and the forced CAdES flag together decide this flag, which is passed to the
        // signer and sign rule repositories as their isDocXml (XAdES options are kept only then).
        var isPdfDocument = !doc.ForceCadesSignature && MimeTypes.Xml.Contains(doc.MimeType);
        // Only the signer and sign rule repositories receive the XML flag and the upload id. The
        // approver repositories get just the document, actions and users.
        signerRepository.Create(doc, signers, usersDict, isPdfDocument, fileUploadId);
        approverRepository.Create(doc, approvers, usersDict);
        signRuleRepository.Create(doc, signRules, usersDict, isPdfDocument, fileUploadId);
        approverRulesRepository.Create(doc, approverRules, usersDict);

        if (observersToAdd is not null)
            observerRepository.Create(doc, observersToAdd, usersDict);

        // This runs after every repository has created its actions and observers, with docCreator
        // passed through when given.
        documentUserService.UpdateDocumentUsersWithFlowAction(doc, docCreator);
    }

    /// <summary>
    /// A null flag counts as not required. The result is true only when SMS or WhatsApp
    /// authentication is explicitly true.
    /// </summary>
    public static bool DoesFlowActionRequirePhoneNumber(FlowActionCreateBaseModel action)
    {
        return action.RequireSmsAuthenticationToSignElectronically == true ||
                action.RequireWhatsappAuthenticationToSignElectronically == true;
    }

    /// <summary>
    /// Validates in four steps: the health document action count, per-action field checks, shared
    /// electronic signature authentication and signature type checks, and finally observers. Most
    /// problems are added as indexed model errors, so one call can report many of them.
    /// </summary>
    public async Task ValidateFlowActionsAsync(List<FlowActionCreateModel> flowActions, 
        List<ObserverCreateModel> observers, bool hasXadesSignature, DocumentTypes? documentType = null, int? pendingStep = null, 
        HashSet<string>? uploadIdsSet = null, bool validateEmail = false, string? modelNamePrefix = null,
        bool isEnvelope = false, bool disableElectronicSignatureAuthChecks = false, SignatureTypes signatureType = SignatureTypes.NotDefined,
        Guid? securityContextId = null, Guid? subscriptionId = null, bool disableDuplicateRuleUserCheck = false)
    {
        bool isHealthDocument = documentType.IsHealthType();

        // Approvers are not counted here. A health document with two signers, or with one signer
        // and one sign rule, throws before any per-action check runs.
        if (isHealthDocument && flowActions.Count(fa => fa.Type == FlowActionType.Signer || fa.Type == FlowActionType.SignRule) != 1)
        {
            throw exception.Api(ErrorCodes.FlowActionCountMismatchedWithHealthDocumentType);
        }

        for (int i = 0; i < flowActions.Count; i++)
        {
            var action = flowActions[i];
            string modelName = "flowActions";

            if (!string.IsNullOrEmpty(modelNamePrefix))
            {
                // With prefix "documents[0]" the errors for this action are keyed under
                // "documents[0].flowActions" and index i.
                modelName = $"{modelNamePrefix}.{modelName}";
            }

            if (!string.IsNullOrEmpty(action.RequiredCompanyIdentifier))
            {
                // Rule actions have no single User, so they use the default handler. Other actions
                // use the handler for their user's identifier type.
                var identifierHandler = action.Type.IsRuleAction()
                    ? identifierHandlerProvider.GetHandler()
                    : identifierHandlerProvider.GetHandlerOfType(action.User.IdentifierType);

                if (!identifierHandler.IsValidCompanyIdentifier(action.RequiredCompanyIdentifier))
                {
                    business.AddIndexedModelError(modelName, i, nameof(action.RequiredCompanyIdentifier), "The company identifier is not valid.");
                }
            }

            // This is independent of the validity check above, so an invalid identifier combined
            // with Individual reports two errors.
            if (!string.IsNullOrEmpty(action.RequiredCompanyIdentifier) &&
                action.RequiredCertificateHolderTypeToSign == CertificateHolderTypes.Individual)
            {
                business.AddIndexedModelError(modelName, i, nameof(action.RequiredCertificateHolderTypeToSign), "Holder certificate type cannot be Individual if a company identifier is specified.");
            }

            // With pendingStep 3, an action at step 2 is rejected, while step 3 or later passes. A
            // null pendingStep skips the check.
            if (pendingStep is not null && action.Step < pendingStep)
            {
                business.AddIndexedModelError(modelName, i, nameof(action.Step), "Cannot add an action in a completed step.");
            }

            if (action.PrePositionedMarks is not null)
            {
                validatePrePositionedMarks(modelName, i, action, uploadIdsSet, isEnvelope, signatureType);
            }

            if (action.XadesOptions is not null)
            {
                // A missing XAdES capability is reported, but the type-specific checks below still
                // run and can add more errors.
                if (!hasXadesSignature)
                {
                    business.AddIndexedModelError(modelName, i, nameof(action.XadesOptions), "This parameter is only supported when at least one file has the content type text/xml or application/xml and the ForceCadesSignature is false.");
                }

                // Enveloping and Detached forbid the element identifier and its type, Sibling or
                // Child insertion, and disabling the XPath transformation. Internally requires
                // both the identifier type and the identifier.
                switch (action.XadesOptions.SignatureType)
                {
                    case XadesSignatureTypes.Enveloping:
                    case XadesSignatureTypes.Detached:
                        if (action.XadesOptions.ElementToSignIdentifierType.HasValue)
                        {
                            business.AddIndexedModelError(modelName, i, $"{nameof(action.XadesOptions)}.{nameof(action.XadesOptions.ElementToSignIdentifierType)}", $"The element identifier isn't supported on XAdES signature of type {action.XadesOptions.SignatureType}");
                        }

                        if (action.XadesOptions.ElementToSignIdentifier != null)
                        {
                            business.AddIndexedModelError(modelName, i, $"{nameof(action.XadesOptions)}.{nameof(action.XadesOptions.ElementToSignIdentifier)}", $"The element identifier isn't supported on XAdES signature of type {action.XadesOptions.SignatureType}");
                        }

                        if (action.XadesOptions.InsertionOption == XadesInsertionOptions.Sibling || action.XadesOptions.InsertionOption == XadesInsertionOptions.Child)
                        {
                            business.AddIndexedModelError(modelName, i, $"{nameof(action.XadesOptions)}.{nameof(action.XadesOptions.InsertionOption)}", $"Insert option of type {action.XadesOptions.InsertionOption} isn't supported on XAdES signature of type {action.XadesOptions.SignatureType}");
                        }

                        if (action.XadesOptions.DisableXPathTransformation is true)
                        {
                            business.AddIndexedModelError(modelName, i, $"{nameof(action.XadesOptions)}.{nameof(action.XadesOptions.DisableXPathTransformation)}", $"Cannot disable XPath transformation on signature of type {action.XadesOptions.SignatureType}");
                        }
                        break;

                    case XadesSignatureTypes.Internally:
                        if (!action.XadesOptions.ElementToSignIdentifierType.HasValue)
                        {
                            business.AddIndexedModelError(modelName, i, $"{nameof(action.XadesOptions)}.{nameof(action.XadesOptions.ElementToSignIdentifierType)}", $"The element identifier type is required on XAdES signature of type {XadesSignatureTypes.Internally}");
                        }

                        if (action.XadesOptions.ElementToSignIdentifier is null)
                        {
                            business.AddIndexedModelError(modelName, i, $"{nameof(action.XadesOptions)}.{nameof(action.XadesOptions.ElementToSignIdentifier)}", $"The element identifier is required on XAdES signature of type {XadesSignatureTypes.Internally}");
                        }
                        break;

                    default:
                        business.AddIndexedModelError(modelName, i, $"{nameof(action.XadesOptions)}.{nameof(action.XadesOptions.SignatureType)}", $"Invalid type {action.XadesOptions.SignatureType}");
                        break;
                }
            }

            bool requirePhoneNumber = DoesFlowActionRequirePhoneNumber(action);
            // Non-rule actions validate their single User with the caller's email setting. Rule
            // actions validate each rule user with email validation off, but with the rule's phone
            // requirement.
            if (action.Type != FlowActionType.SignRule && action.Type != FlowActionType.ApproverRule)
            {
                await validateParticipantAsync(modelName, i, action.User, validateEmail, requirePhoneNumber);
            }
            else
            {
                if (action.Type == FlowActionType.SignRule)
                {
                    if (action.AllowTelrivikSignature == true)
                    {
                        // Import models may carry TelriVik on a sign rule; other create models may
                        // not.
                        if (action is not Melsano.Signer.Api.FlowActions.FlowActionImportModel)
                        {
                            business.AddIndexedModelError(modelName, i, nameof(action.AllowTelrivikSignature), "TelriVik signature isn't supported for signature rules.");
                        }
                    }
                }

                // These checks form a chain, so duplicate and per-user checks run only once the
                // count is present, positive and covered by RuleUsers. For example,
                // NumberRequiredActions 3 with two rule users reports one error and skips both
                // per-user checks.
                if (action.NumberRequiredActions is null)
                {
                    business.AddIndexedModelError(modelName, i, nameof(action.NumberRequiredActions), "The number of required actions must be provided.");
                }
                else if (action.NumberRequiredActions <= 0)
                {
                    business.AddIndexedModelError(modelName, i, nameof(action.NumberRequiredActions), "The number of required actions must be greater than zero.");
                }
                else if (action.RuleUsers is null || action.RuleUsers.Count < action.NumberRequiredActions)
                {
                    business.AddIndexedModelError(modelName, i, nameof(action.RuleUsers), $"Too few rule users. Excpected more than {action.NumberRequiredActions}");
                }
                else
                {
                    // Turning the check off yields an empty collection, so the loop below still
                    // validates each rule user but reports no duplicates.
                    var duplicates = disableDuplicateRuleUserCheck
                        ? []
                        : RuleUserDuplicateUtil.FindDuplicates(action.RuleUsers, identifierScopeConfig.Value, appGeneralConfig.Value.SearchByIdentifierOnlyForUniqueIdentifierMode);
                    for (int j = 0; j < action.RuleUsers.Count; j++)
                    {
                        var ru = action.RuleUsers[j];
                        // Each duplicate entry carries the rule user index, so it is reported on
                        // that user. For action 1 and user j the errors are keyed under
                        // "flowActions[1].RuleUsers" and index j.
                        foreach (var duplicateInfo in duplicates.Where(d => d.Index == j))
                        {
                            business.AddIndexedModelError(
                                $"{modelName}[{i}].{nameof(action.RuleUsers)}",
                                j,
                                getDuplicateFieldName(duplicateInfo.Field),
                                $"The same participant was added more than once on the same rule, {duplicateInfo.Value}");
                        }

                        await validateParticipantAsync(
                            $"{modelName}[{i}].{nameof(action.RuleUsers)}",
                            j,
                            ru,
                            false,
                            requirePhoneNumber);
                    }
                }
            }

            var allowElectronicSignature = action.AllowElectronicSignature;

            if (isHealthDocument)
            {
                // Does not allow electronic signature for signer and approver
                if (allowElectronicSignature == true)
                {
                    business.AddIndexedModelError(modelName, i, nameof(action.AllowElectronicSignature), "Electronic signature isn't supported for health document types");
                }

                // Together with the count check at the start, this leaves a health document with
                // exactly one signer or one rule requiring a single action.
                if (action.Type == FlowActionType.SignRule && action.NumberRequiredActions != 1)
                {
                    throw exception.Api(ErrorCodes.FlowActionCountMismatchedWithHealthDocumentType);
                }
            }
        }

        // Only models deriving from BaseFlowActionData take part in the authentication and
        // signature type checks.
        var baseFlowActions = flowActions.OfType<BaseFlowActionData>().ToList();
        // The security context is loaded at most once and shared by both checks below. It is null
        // when no id is given.
        var securityContext = securityContextId.HasValue ? await securityContextRepository.SelectSummaryByIdAsync(securityContextId.Value) : null;
        await validateElectronicSignatureAuthenticationAsync(baseFlowActions, signatureType, securityContext, nameof(flowActions), disableElectronicSignatureAuthChecks, subscriptionId: subscriptionId);
        
        // NotDefined skips signature type validation entirely.
        if (signatureType != SignatureTypes.NotDefined)
            await validateSignatureTypeAsync(signatureType, securityContext, baseFlowActions, modelNamePrefix, subscriptionId);

        for (int i = 0; i < observers.Count; i++)
        {
            // Observers are keyed as "observers" without modelNamePrefix and are never required to
            // have a phone number.
            await validateParticipantAsync("observers", i, observers[i].User, validateEmail, false);
        }
    }

    /// <summary>
    /// Unlike creation, this checks the stored flow actions, so duplicate and TelriVik rules are
    /// enforced against the persisted state.
    /// </summary>
    public async Task ValidateEditFlowActionsAsync(List<FlowActionEditModel> flowActionEdit, List<FlowAction> flowActions, string? modelNamePrefix = null, SignatureTypes signatureType = SignatureTypes.NotDefined, Guid? securityContextId = null, Guid? subscriptionId = null, ISet<Guid>? flowActionIdsRequiringDatavalid = null)
    {
        // The authentication check here receives the stored flow actions, the subscription and the
        // set of ids requiring Datavalid, and its disable flag is always false. The checks that
        // follow it throw rather than collect errors.
        var baseFlowActions = flowActionEdit.OfType<BaseFlowActionData>().ToList();
        var securityContext = securityContextId.HasValue ? await securityContextRepository.SelectSummaryByIdAsync(securityContextId.Value) : null;
        await validateElectronicSignatureAuthenticationAsync(baseFlowActions, signatureType, securityContext, nameof(flowActionEdit), false, flowActions, subscriptionId, flowActionIdsRequiringDatavalid);
        validateNoDuplicateRuleUsers(flowActions);
        validateTelrivikNotUsedWithSignRule(flowActionEdit, flowActions);

        if (signatureType != SignatureTypes.NotDefined)
            await validateSignatureTypeAsync(signatureType, securityContext, baseFlowActions, modelNamePrefix, subscriptionId);
    }

    /// <summary>
    /// Maps a duplicate kind to the participant property that keys the model error. An unmapped
    /// value throws NotSupportedException.
    /// </summary>
    private static string getDuplicateFieldName(RuleUserDuplicateFields field) =>
        field switch
        {
            RuleUserDuplicateFields.Identifier => nameof(ParticipantUserModel.Identifier),
            RuleUserDuplicateFields.User => nameof(ParticipantUserModel.Id),
            RuleUserDuplicateFields.Email => nameof(ParticipantUserModel.Email),
            _ => throw new NotSupportedException($"Unsupported duplicate field: {field}"),
        };

    /// <summary>
    /// Rule users without a resolved Id are ignored. The first Id that appears more than once fails
    /// the assertion; for Ids A, B, A plus one unresolved user, A is reported.
    /// </summary>
    private void validateResolvedRuleUsersAreDistinct<T>(List<T> actionsToAdd) where T : FlowActionCreateModel
    {
        foreach (var action in actionsToAdd)
        {
            // Import models skip this check, as they also skip the TelriVik restriction during
            // validation.
            if (action is not FlowActionImportModel && action.RuleUsers != null)
            {
                var duplicatedResolvedId = action.RuleUsers
                    .Where(ru => ru.Id.HasValue)
                    .GroupBy(ru => ru.Id!.Value)
                    .FirstOrDefault(g => g.Count() > 1)
                    ?.Key;

                exception.Assert(duplicatedResolvedId == null, ErrorCodes.DuplicateParticipantOnSameRule, new { duplicatedResolvedId });
            }
        }
    }

    private void validateTelrivikNotUsedWithSignRule(List<FlowActionEditModel> flowActionEdit, List<FlowAction> flowActions)
    {
        foreach (var edit in flowActionEdit)
        {
            if (edit.AllowTelrivikSignature == true)
            {
                // When no stored action matches the id, flowAction is null, and null is not a
                // SignRule, so the assertion passes for that edit.
                var flowAction = flowActions.FirstOrDefault(fa => fa.Id == edit.FlowActionId);

                exception.Assert(flowAction is not SignRule, ErrorCodes.InvalidTelrivikWithSignRule, new { edit.FlowActionId });
            }
        }
    }

    private void validateNoDuplicateRuleUsers(List<FlowAction> flowActions)
    {
        // Verify if there are more than one signer/approver with the same person
        foreach (var action in flowActions.OfType<SignRule>())
        {
            // Compares the number of distinct user ids with the total. Users u1, u2, u1 give 2
            // against 3, so the assertion fails and reports the rule's Id.
            exception.Assert(
                action.SignRuleUsers.Select(sru => sru.UserId).Distinct().Count() == action.SignRuleUsers.Count,
                ErrorCodes.DuplicateParticipantOnSameRule, new { action.Id });
        }

        // Approver rules get the same distinct-count check on their ApproverRuleUsers.
        foreach (var action in flowActions.OfType<ApproverRule>())
        {
            exception.Assert(
                action.ApproverRuleUsers.Select(aru => aru.UserId).Distinct().Count() == action.ApproverRuleUsers.Count,
                ErrorCodes.DuplicateParticipantOnSameRule, new { action.Id });
        }
    }
}
