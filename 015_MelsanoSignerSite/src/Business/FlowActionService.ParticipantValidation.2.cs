/*
 * Checks flow-action requests against the electronic signature settings and participant rules, and
 * finds the user, phone and email address behind a stored flow action. The validation methods do
 * not stop at the first problem. Each one records every issue through
 * business.AddIndexedModelError or AddIndexedRequiredProperty, keyed by a model name and the
 * item's list index, so one request can collect many errors. An unknown participant id is the
 * exception and throws an API error at once. The lookup methods switch on the concrete flow action
 * type: signers and approvers carry their own user, while rule actions pick one rule user by id
 * and throw a not-found API error when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.FlowActionCounter;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Offices;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories; 
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Controllers.Requests;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business
{
    public partial class FlowActionService
    {
        /// <summary>
        /// Walks the list in order and uses the loop index as the error index. For example, the
        /// third item with prefix "flow" reports under "flow.baseFlowAction" at index 2. Setting
        /// disableElectronicSignatureAuthChecks skips every authentication-method check but still
        /// checks whether electronic signature is enabled. A null subscriptionId skips the
        /// per-organization check. flowActions is only used to find the stored action behind an
        /// edit model.
        /// </summary>
        private async Task validateElectronicSignatureAuthenticationAsync(List<BaseFlowActionData> baseFlowAction, string modelNamePrefix = null, bool disableElectronicSignatureAuthChecks = false, List<FlowAction> flowActions = null, Guid? subscriptionId = null)
        {
            for (int i = 0; i < baseFlowAction.Count; i++)
            {
                var action = baseFlowAction[i];
                // The name is rebuilt on every pass, so the prefix is added exactly once per item
                // and never stacks.
                string modelName = "baseFlowAction";
                if (!string.IsNullOrEmpty(modelNamePrefix))
                {
                    modelName = modelNamePrefix + "." + modelName;
                }
                // The flag is a nullable bool, so the comparison treats null the same as false
                // here, and no enablement check runs.
                if (action.AllowElectronicSignature == true)
                {
                    // The organization lookup happens only when the global switch is on. A
                    // disabled global setting therefore gives one error and makes no service call.
                    if (!electronicSignatureConfig.Value.Enabled)
                    {
                        business.AddIndexedModelError(modelName, i, "AllowElectronicSignature", "The electronic signature is disabled");
                    }
                    else if (subscriptionId != null)
                    {
                        var isEnabled = await subscriptionService.IsOrganizationElectronicSignatureEnabledAsync(subscriptionId.Value);
                        if (!isEnabled)
                        {
                            business.AddIndexedModelError(modelName, i, "AllowElectronicSignature", "The electronic signature is disabled for this organization");
                        }
                    }
                }

                if (!disableElectronicSignatureAuthChecks)
                {
                    // These checks need an explicit false. If AllowElectronicSignature is null, a
                    // requested authentication method is not flagged by this group.
                    if (action.AllowElectronicSignature == false && action.RequireAuthenticatorAppToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireAuthenticatorAppToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    if (action.AllowElectronicSignature == false && action.RequireSmsAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireSmsAuthenticationToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    if (action.AllowElectronicSignature == false && action.RequireWhatsappAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireWhatsappAuthenticationToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    if (action.AllowElectronicSignature == false && action.RequireSelfieAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i,  "RequireSelfieAuthenticationToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    if (action.AllowElectronicSignature == false && action.RequireDatavalidAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireDatavalidAuthenticationToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    if (action.AllowElectronicSignature == false && action.RequirePixAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequirePixAuthenticationToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    if (action.AllowElectronicSignature == false && action.RequireLivenessAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireLivenessAuthenticationToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    if (action.AllowElectronicSignature == false && action.RequireIdScanAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireIdScanAuthenticationToSignElectronically", "This field is disabled when the parameter AllowElectronicSignature is false");
                    }
                    // These checks look at the configuration alone, whatever
                    // AllowElectronicSignature says. A field can collect two errors: for example,
                    // Allow false plus SMS requested while SMS is disabled reports both messages
                    // on the SMS field.
                    if (!electronicSignatureConfig.Value.EnableOtpAuthentication && action.RequireAuthenticatorAppToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireAuthenticatorAppToSignElectronically", "The authentication by OTP is disabled");
                    }
                    if (!electronicSignatureConfig.Value.EnableSmsAuthentication && action.RequireSmsAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireSmsAuthenticationToSignElectronically", "The authentication by SMS is disabled");
                    }
                    if (!electronicSignatureConfig.Value.EnableWhatsappAuthentication && action.RequireWhatsappAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireWhatsappAuthenticationToSignElectronically", "The authentication by Whatsapp is disabled");
                    }
                    if (!electronicSignatureConfig.Value.EnableSelfieAuthentication && action.RequireSelfieAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i,  "RequireSelfieAuthenticationToSignElectronically", "The authentication by selfie is disabled");
                    }
                    if (!electronicSignatureConfig.Value.EnableDatavalidAuthentication && action.RequireDatavalidAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireDatavalidAuthenticationToSignElectronically", "The authentication by datavalid is disabled");
                    }
                    if (!electronicSignatureConfig.Value.EnablePixAuthentication && action.RequirePixAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequirePixAuthenticationToSignElectronically", "The authentication by Pix is disabled");
                    }
                    if (!electronicSignatureConfig.Value.EnableLivenessAuthentication && action.RequireLivenessAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireLivenessAuthenticationToSignElectronically", "Liveness authentication is disabled");
                    }
                    if (!electronicSignatureConfig.Value.EnableIdScanAuthentication && action.RequireIdScanAuthenticationToSignElectronically == true)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireIdScanAuthenticationToSignElectronically", "The id scan authentication is disabled");
                    }
                    // A liveness value of null or false both count as missing. When a
                    // configuration flag is set, Datavalid and selfie each depend on liveness.
                    // Both rules report on the liveness field, so one item may get two liveness
                    // errors.
                    if (action.RequireLivenessAuthenticationToSignElectronically != true && action.RequireDatavalidAuthenticationToSignElectronically == true && electronicSignatureConfig.Value.RequireLivenessOnDatavalidAuthentication)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireLivenessAuthenticationToSignElectronically", "Liveness authentication is required when using DatavalidAuthentication");
                    }
                    if (action.RequireLivenessAuthenticationToSignElectronically != true && action.RequireSelfieAuthenticationToSignElectronically == true && electronicSignatureConfig.Value.RequireLivenessOnSelfieAuthentication)
                    {
                        business.AddIndexedModelError(modelName, i, "RequireLivenessAuthenticationToSignElectronically", "Liveness authentication is required when using SelfieAuthentication");
                    }
                    // A create model carries its participant data inline. An edit model only
                    // carries an id, so its participant must be read from the stored flow actions.
                    if (action is FlowActionCreateModel flowActionCreateModel)
                    {
                        if (flowActionCreateModel.Type == FlowActionType.SignerFlowAction)
                        {
                            // Because of the null-conditional access, a signer with no User object
                            // counts as missing an identifier.
                            var isIdentifierMissing = string.IsNullOrEmpty(flowActionCreateModel?.User?.Identifier);
                            validateIdentifierRequirementForAuth(flowActionCreateModel, isIdentifierMissing, "Participant must have an Identifier", modelName, i);
                        }
                        else if (flowActionCreateModel.Type == FlowActionType.SignRuleFlowAction)
                        {
                            // Only one rule user without an identifier is needed to fail this
                            // check. An empty RuleUsers list gives false, so no error is added.
                            var isIdentifierMissing = flowActionCreateModel.RuleUsers.Any(sru => string.IsNullOrEmpty(sru.Identifier));
                            validateIdentifierRequirementForAuth(flowActionCreateModel, isIdentifierMissing, "All rule users must have an Identifier", modelName, i);
                        }
                    }
                    else if (action is FlowActionEditModel editAction)
                    {
                        // If flowActions is null or has no action with this id, fa is null.
                        // Neither branch below then runs, and the identifier check is skipped for
                        // this item.
                        var fa = flowActions?.FirstOrDefault(fa => fa.Id == editAction.FlowActionId);
                        var defaultIdentifierType = identifierScopeConfig.Value.GetDefaultIdentifierType();
                        if (fa is Entities.Signer signer)
                        {
                            var user = signer.User;
                            // The comparison with true turns a null user into a missing
                            // identifier. The out value is not needed, only whether a usable
                            // identifier exists for the default type.
                            var hasIdentifier = user?.TryGetIdentifierForFlowAction(signer, defaultIdentifierType, out _) == true;
                            validateIdentifierRequirementForAuth(editAction, !hasIdentifier, "Participant must have an Identifier", modelName, i);
                        }
                        else if (fa is SignRule signRule)
                        {
                            // Uses the stored rule users, not the request, so identifiers already
                            // saved on the rule decide the outcome.
                            var isIdentifierMissing = signRule.SignRuleUsers.Any(sru => string.IsNullOrEmpty(sru.Identifier));
                            validateIdentifierRequirementForAuth(editAction, isIdentifierMissing, "All rule users must have an Identifier", modelName, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Of all the authentication methods, only Datavalid and Pix depend on an identifier. The
        /// base message is extended per method, for example "Participant must have an Identifier in
        /// order to use Pix authentication.".
        /// </summary>
        private void validateIdentifierRequirementForAuth(BaseFlowActionData action, bool isIdentifierMissing, string baseErrorMessage, string modelName, int index)
        {
            if (isIdentifierMissing == true)
            {
                if (action.RequireDatavalidAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(modelName, index, "RequireDatavalidAuthenticationToSignElectronically", $"{baseErrorMessage} in order to use Datavalid authentication.");
                }

                if (action.RequirePixAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(modelName, index, "RequirePixAuthenticationToSignElectronically", $"{baseErrorMessage} in order to use Pix authentication.");
                }
            }
        }

        /// <summary>
        /// Copies the entity identifiers into request-shaped models so the scope configuration can
        /// judge them together with the primary user.Identifier. If Identifiers is null, null is
        /// passed on instead of an empty list.
        /// </summary>
        private bool hasAnyAllowedIdentifier(User user)
        {
            var identifiers = user.Identifiers?.ConvertAll(i => new UserIdentifierModel()
            {
                Type = i.Type,
                Value = i.Value,
            });
            return identifierScopeConfig.Value.HasAnyAllowedIdentifier(user.Identifier, identifiers);
        }

        /// <summary>
        /// Has two paths. A participant given by Id must exist and, when required, hold an allowed
        /// identifier; its name, email and phone are not checked. A participant without an Id is
        /// validated field by field. requirePhoneNumber applies to both paths and reads the phone
        /// from the request. A null user adds one error and returns.
        /// </summary>
        private async Task validateParticipantAsync(string prefix, int index, ParticipantUserModel user, bool validateEmail = false, bool requirePhoneNumber = false)
        {
            if (user == null)
            {
                business.AddIndexedModelError(prefix, index, "User information is required");
                return;
            }
            // Runs before the Id branch, so the requested identifier type and value are checked on
            // both paths.
            identifierHandlerProvider.ValidateRequestedIdentifier(user.IdentifierType, user.Identifier);
            if (user.Id != null)
            {
                var userEntity = await userRepository.SelectByIdAsync(user.Id.Value);

                if (userEntity == null)
                {
                    // Unlike the other checks, this one throws, so errors already collected for
                    // other items are not returned with it.
                    throw exception.Api(ErrorCodes.ParticipantNotFound, new { Id = user.Id });
                }

                // The check uses the stored identifiers of the entity, not the ones sent in the
                // request.
                if (identifierScopeConfig.Value.IsAtLeastOneIdentifierRequired() && !hasAnyAllowedIdentifier(userEntity))
                {
                    business.AddIndexedModelError(prefix, index, "Identifier", "The participant has no identifier and at least one is required");
                }
            }
            else
            {
                if (string.IsNullOrEmpty(user.Name))
                {
                    business.AddIndexedRequiredProperty(prefix, index, "Name");
                }

                // The configuration decides whether something is missing, using the single
                // identifier, its type and the extra Identifiers list together.
                if (identifierScopeConfig.Value.IsRequiredIdentifierMissing(user.IdentifierType, user.Identifier, user.Identifiers))
                {
                    business.AddIndexedRequiredProperty(prefix, index, "Identifier");
                }

                // The handler is chosen by the requested identifier type, and the message uses
                // that handler's display name.
                var handler = identifierHandlerProvider.GetHandlerOfType(user.IdentifierType);
                if (!handler.IsValid(user.Identifier))
                {
                    business.AddIndexedModelError(prefix, index, "Identifier", $"{handler.Name} is invalid");
                }

                // An email is always required for a new participant. validateEmail only adds a
                // format check on top of this.
                if (string.IsNullOrEmpty(user.Email))
                {
                    business.AddIndexedRequiredProperty(prefix, index, "Email");
                }

                if (validateEmail)
                {
                    // EmailAddressAttribute treats null as valid. A null email therefore gets only
                    // the required error, while a malformed email gets the format error.
                    var emailValidator = new System.ComponentModel.DataAnnotations.EmailAddressAttribute();
                    if (!emailValidator.IsValid(user.Email))
                    {
                        business.AddIndexedModelError(prefix, index, "Email", "The email is invalid");
                    }
                }

                // For a new participant the phone is optional, and its format is checked only when
                // a value is present.
                if (!string.IsNullOrEmpty(user.Phone) && !Classes.ValidationsUtil.IsValidPhone(user.Phone))
                {
                    business.AddIndexedModelError(prefix, index, "Phone", $"{user.Phone} is invalid");
                }
            }

            // When both this path and the optional check above run, a new participant with a
            // malformed phone gets two Phone errors.
            if (requirePhoneNumber)
            {
                if (string.IsNullOrEmpty(user.Phone))
                {
                    business.AddIndexedModelError(prefix, index, "Phone", "Phone number is required");
                }
                else if (!Classes.ValidationsUtil.IsValidPhone(user.Phone))
                {
                    business.AddIndexedModelError(prefix, index, "Phone", $"{user.Phone} is an invalid phone number");
                }
            }
        }

        /// <summary>
        /// An id that is not in the document gives null, and the overload turns that into a
        /// FlowActionNotFound error.
        /// </summary>
        public User GetActionUser(Document doc, Guid flowActionId, Guid? ruleUserId)
        {
            var fa = doc.FlowActions.FirstOrDefault(fa => fa.Id == flowActionId);
            return GetActionUser(fa, ruleUserId);
        }

        public User GetActionUser(FlowAction flowAction, Guid? ruleUserId)
        {
            if (flowAction == null)
            {
                throw exception.Api(ErrorCodes.FlowActionNotFound, null);
            }
            // ruleUserId is only used for rule types. A signer or approver returns its own user
            // and ignores it.
            return flowAction switch
            {
                Entities.Signer signer => signer.User,
                Approver approver => approver.User,
                SignRule signRule => GetSignRuleUser(signRule, ruleUserId).User,
                ApproverRule approverRule => GetApproverRuleUser(approverRule, ruleUserId).User,
                _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}")
            };
        }

        public async Task<User> GetActionUserFromTicketAsync(string ticket, Document document = null)
        {
            // The ticket is decoded into the flow action id and the rule user id, and the
            // resolution is then passed to the data overload.
            var dto = await flowActionTicketProvider.DecodeAsync(ticket, true);
            return await GetActionUserFromTicketDataAsync(dto, document);
        }
        
        public async Task<User> GetActionUserFromTicketDataAsync(FlowActionTicketDto dto, Document document = null)
        {
            FlowAction fa;
            // Without a document the flow action is loaded from the repository by id. With a
            // document, only its in-memory FlowActions list is searched.
            if (document == null)
            {
                fa = await flowActionRepository.SelectByIdAsync(dto.FlowActionId, false, false);
            }
            else
            {
                fa = document.FlowActions.FirstOrDefault(fa => fa.Id == dto.FlowActionId);
            }
            return GetActionUser(fa, dto.RuleUserId);
        }

        /// <summary>
        /// The phone is taken from the signer or the rule user record, not from the linked User.
        /// Approver types have no phone, so null comes back for them.
        /// </summary>
        public string GetActionPhone(FlowAction flowAction, Guid? ruleUserId)
        {
            if (flowAction == null)
            {
                throw exception.Api(ErrorCodes.FlowActionNotFound, null);
            }

            return flowAction switch
            {
                Entities.Signer signer => signer.Phone,
                SignRule signRule => GetSignRuleUser(signRule, ruleUserId).Phone,
                Approver _ => null,
                ApproverRule approverRule => null,
                _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}")
            };
        }

        /// <summary>
        /// Same resolution as GetActionPhone, but the rule user is matched by its linked UserId
        /// instead of the rule user's own Id.
        /// </summary>
        public string GetActionPhoneWithUserId(FlowAction flowAction, Guid userId)
        {
            if (flowAction == null)
            {
                throw exception.Api(ErrorCodes.FlowActionNotFound, null);
            }

            return flowAction switch
            {
                Entities.Signer signer => signer.Phone,
                SignRule signRule => GetSignRuleUserByUserId(signRule, userId).Phone,
                Approver _ => null,
                ApproverRule approverRule => null,
                _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}")
            };
        }

        public SignRuleUser GetSignRuleUser(SignRule signRule, Guid? ruleUserId)
        {
            // Returns the first rule user whose Id matches. If none does, an API error is thrown
            // instead of returning null, so callers can dereference the result.
            var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(sru => sru.Id == ruleUserId);
            if (signRuleUser == null)
            {
                throw exception.Api(ErrorCodes.SignRuleUserNotFound, null);
            }
            return signRuleUser;
        }

        public string GetSignRuleUserEmail(SignRule signRule, Guid? ruleUserId)
        {
            var signRuleUser = GetSignRuleUser(signRule, ruleUserId);
            // An email set on the rule user takes precedence over the linked user's address. If
            // both are absent, the result is null.
            return signRuleUser.EmailAddress ?? signRuleUser.User?.EmailAddress;
        }

        public SignRuleUser GetSignRuleUserByUserId(SignRule signRule, Guid userId)
        {
            // If the same user appears more than once in the rule, the first entry wins.
            var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(sru => sru.UserId == userId);
            if (signRuleUser == null)
            {
                throw exception.Api(ErrorCodes.SignRuleUserNotFound, null);
            }
            return signRuleUser;
        }

        public ApproverRuleUser GetApproverRuleUser(ApproverRule approverRule, Guid? ruleUserId)
        {
            // Mirrors GetSignRuleUser for approver rules and uses its own not-found error code.
            var approverRuleUser = approverRule.ApproverRuleUsers.FirstOrDefault(sru => sru.Id == ruleUserId);
            if (approverRuleUser == null)
            {
                throw exception.Api(ErrorCodes.ApproverRuleUserNotFound, null);
            }
            return approverRuleUser;
        }

        public string GetApproverRuleUserEmail(ApproverRule approverRule, Guid? ruleUserId)
        {
            var approverRuleUser = GetApproverRuleUser(approverRule, ruleUserId);
            // Same precedence as the signer rule variant: the rule user's own address first, then
            // the linked user's.
            return approverRuleUser.EmailAddress ?? approverRuleUser.User?.EmailAddress;
        }

        /// <summary>
        /// For every type, an email stored on the flow action or rule user takes precedence over
        /// the linked user's address. Types not covered by the switch throw NotSupportedException.
        /// </summary>
        public string GetActionEmailAddress(FlowAction flowAction, Guid? ruleUserId)
        {
            if (flowAction == null)
            {
                throw exception.Api(ErrorCodes.FlowActionNotFound, null);
            }
            return flowAction switch
            {
                Entities.Signer signer => signer.EmailAddress ?? signer.User.EmailAddress,
                SignRule signRule => GetSignRuleUserEmail(signRule, ruleUserId),
                Approver approver => approver.EmailAddress ?? approver.User.EmailAddress,
                ApproverRule approverRule => GetApproverRuleUserEmail(approverRule, ruleUserId),
                _ => throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}")
            };
        }
    }
}
