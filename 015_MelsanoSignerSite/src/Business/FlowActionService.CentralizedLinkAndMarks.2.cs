/*
 * Validates flow-action input in three ways: a signer allowing Telrivik signature must be alone in
 * its step; the signature type's configuration or security context must permit each
 * electronic-signature authentication option requested; and pre-positioned document marks must fit
 * the action type, the uploaded files and per-upload count limits. Hard failures are thrown
 * through the exception builder, which stops validation at once. Per-item problems are recorded
 * through business.AddIndexedModelError with a path and index, so one request can report many
 * errors together. The mark and signature-type checks are private, so callers inside the class
 * decide which prefix, upload set and signature type apply.
 */
using Dinamo.PreCadastro.Model;
using Melsano.Commons.BlobStorage.Models;
using Melsano.Commons.EmailSender.Interfaces;
using Melsano.Commons.TrustArbitrator.Services;
using Melsano.Pki.ChannelBinding;
using Melsano.Signer.Api;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Api.SigningFlows;
using Melsano.Signer.Site.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Authentication.Adapters;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Spa.Engine.Models;
using Melsano.Datavalid.Client;
using Melsano.Commons.SmsSender.Interfaces;
using Melsano.Signer.Api.LGPD;
using Melsano.Commons.EmailSender.Models;
using Microsoft.AspNetCore.Components.Forms;
using Melsano.Commons.SmsSender.Models;

namespace Melsano.Signer.Site.Business
{
    public class FlowActionService
    {
        /// <summary>
        /// Collects indexed model errors, which the validation helpers add without interrupting
        /// their loops.
        /// </summary>
        private readonly BusinessService business;
        /// <summary>
        /// Builds API errors; Api results are thrown directly, while Assert is given a condition
        /// plus error data.
        /// </summary>
        private readonly ExceptionBuilder exception;
        private readonly SecurityContextService securityContextService;
        /// <summary>
        /// Site-wide signature-type settings: the global switch, the Simple disable flag and the
        /// Simple authentication options.
        /// </summary>
        private readonly IOptions<SignatureTypesConfig> signatureTypesConfig;
        private readonly SubscriptionService subscriptionService;
        /// <summary>
        /// A signer with AllowTelrivikSignature on must be the only flow action in its step.
        /// </summary>
        public void ValidateTelrivikStepExclusivity(List<FlowAction> flowActions, ISet<int>? stepsToValidate = null)
        {
            // Groups all actions by Step, keeping only the listed steps when stepsToValidate is
            // given (null means every step). It takes the first group with more than one action
            // that contains a Signer with AllowTelrivikSignature. Example: step 2 holding a
            // Telrivik signer and an approver is a violation with key 2. Step 3 holding only that
            // signer passes. Only the first violating step is reported.
            var violatedStepsGroup = flowActions
                .GroupBy(fa => fa.Step)
                .Where(g => stepsToValidate == null || stepsToValidate.Contains(g.Key))
                .FirstOrDefault(g => g.Count() > 1 && g.Any(fa => fa is Entities.Signer signer && signer.AllowTelrivikSignature));

            // The check passes only when no violating group was found; otherwise the offending
            // step number travels as error data.
            exception.Assert(violatedStepsGroup == null, ErrorCodes.TelrivikExclusivityViolated, new { Step = violatedStepsGroup?.Key });
        }

        /// <summary>
        /// Runs in a fixed order: the global switch, then the Simple disable flag, then the
        /// organization check. Next it builds the allowed authentication types, from configuration
        /// for Simple or from the security context for Classic. Last come the per-action checks.
        /// The first three steps throw; the per-action checks only add model errors.
        /// </summary>
        private async Task validateSignatureTypeAsync(SignatureTypes signatureType, Guid? securityContextId, List<BaseFlowActionData> flowActions, string? modelNamePrefix = null, Guid? subscriptionId = null)
        {
            // Rejects every signature type, Classic included, while the feature is switched off.
            if(!signatureTypesConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.SignatureTypeNotEnabled);
            }

            if (signatureType == SignatureTypes.Simple && signatureTypesConfig.Value.Simple.Disabled)
            {
                throw exception.Api(ErrorCodes.SimpleSignatureTypeNotEnabled);
            }

            // The organization check runs only when a subscription id is supplied; without one,
            // Simple signatures skip it.
            if (signatureType == SignatureTypes.Simple && subscriptionId != null)
            {
                var isEnabled = await subscriptionService.IsOrganizationElectronicSignatureEnabledAsync(subscriptionId.Value);
                if (!isEnabled)
                {
                    throw exception.Api(ErrorCodes.OrganizationElectronicSignatureNotEnabled);
                }
            }

            AuthenticationTypesModel? securityContextAuthenticationTypes = null;

            // For Simple, e-mail authentication is always allowed and every other method follows
            // its configuration flag. A null Authentication section leaves the types null, so the
            // per-action checks are skipped.
            if (signatureType == SignatureTypes.Simple && signatureTypesConfig.Value.Simple.Authentication != null)
            {
                var authenticationConfig = signatureTypesConfig.Value.Simple.Authentication;

                securityContextAuthenticationTypes = new AuthenticationTypesModel()
                {
                    Email = true,
                    SMS = authenticationConfig.EnableSmsAuthentication,
                    Whatsapp = authenticationConfig.EnableWhatsappAuthentication,
                    Datavalid = authenticationConfig.EnableDatavalidAuthentication,
                    Otp = authenticationConfig.EnableOtpAuthentication,
                    Pix = authenticationConfig.EnablePixAuthentication,
                    Selfie = authenticationConfig.EnableSelfieAuthentication,
                    Liveness = authenticationConfig.EnableLivenessAuthentication,
                    IdScan = authenticationConfig.EnableIdScanAuthentication
                };
            }

            if (signatureType == SignatureTypes.Classic)
            {
                // Classic signatures take their allowed methods from the referenced security
                // context, so a missing id is a hard error.
                if (securityContextId == null)
                {
                    throw exception.Api(ErrorCodes.SecurityContextRequiredForClassicSignature);
                }

                securityContextAuthenticationTypes = await securityContextService.GetAuthenticationTypesAsync(securityContextId.Value);
            }

            // Reached as null by signature types other than Simple and Classic, and by Simple
            // without Authentication config; no per-action checks apply then.
            if (securityContextAuthenticationTypes == null)
            {
                return;
            }

            // Treated as enabled when GetTrueBooleanProperties yields at least one entry for the
            // model.
            var securityContextAuthenticationIsEnabled = securityContextService.GetTrueBooleanProperties(securityContextAuthenticationTypes).Any();

            for (var i = 0; i < flowActions.Count; i++)
            {
                var flowAction = flowActions[i];
                // The interpolation yields the plain text "flowActions". With modelNamePrefix
                // "document" the error path becomes "document.flowActions" at index i.
                var baseParameterName = $"{"flowActions"}";

                if (!string.IsNullOrEmpty(modelNamePrefix))
                {
                    baseParameterName = $"{modelNamePrefix}.{baseParameterName}";
                }

                // With no authentication method allowed, any electronic option that is switched on
                // gives one error on AllowElectronicSignature. The continue skips the per-method
                // checks, so such an action gets exactly one error.
                if (!securityContextAuthenticationIsEnabled &&
                    (flowAction.AllowElectronicSignature == true ||
                    flowAction.RequireAuthenticatorAppToSignElectronically == true ||
                    flowAction.RequireSmsAuthenticationToSignElectronically == true ||
                    flowAction.RequireWhatsappAuthenticationToSignElectronically == true ||
                    flowAction.RequireSelfieAuthenticationToSignElectronically == true ||
                    flowAction.RequireDatavalidAuthenticationToSignElectronically == true ||
                    flowAction.RequirePixAuthenticationToSignElectronically == true ||
                    flowAction.RequireLivenessAuthenticationToSignElectronically == true ||
                    flowAction.RequireIdScanAuthenticationToSignElectronically == true))
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.AllowElectronicSignature), $"Electronic signature is not allowed for the selected signature type");

                    continue;
                }

                // AllowElectronicSignature with no extra method required means plain e-mail
                // authentication, so it is rejected only when Email is off. The nullable "!= true"
                // tests count null as not required.
                if (!securityContextAuthenticationTypes.Email && flowAction.AllowElectronicSignature == true
                    && flowAction.RequireAuthenticatorAppToSignElectronically != true
                    && flowAction.RequireSmsAuthenticationToSignElectronically != true
                    && flowAction.RequireWhatsappAuthenticationToSignElectronically != true
                    && flowAction.RequireSelfieAuthenticationToSignElectronically != true
                    && flowAction.RequireDatavalidAuthenticationToSignElectronically != true
                    && flowAction.RequirePixAuthenticationToSignElectronically != true
                    && flowAction.RequireIdScanAuthenticationToSignElectronically != true
                    && flowAction.RequireLivenessAuthenticationToSignElectronically != true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.AllowElectronicSignature), $"E-mail electronic signature is not allowed for the selected signature type");
                }

                // Each remaining check pairs one required method with its allowed flag. They are
                // independent, so an action asking for SMS and Pix, both disallowed, gets two
                // errors.
                if (!securityContextAuthenticationTypes.Otp && flowAction.RequireAuthenticatorAppToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequireAuthenticatorAppToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }

                if (!securityContextAuthenticationTypes.SMS && flowAction.RequireSmsAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequireSmsAuthenticationToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }

                if (!securityContextAuthenticationTypes.Whatsapp && flowAction.RequireWhatsappAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequireWhatsappAuthenticationToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }

                if (!securityContextAuthenticationTypes.Selfie && flowAction.RequireSelfieAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequireSelfieAuthenticationToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }

                if (!securityContextAuthenticationTypes.Datavalid && flowAction.RequireDatavalidAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequireDatavalidAuthenticationToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }

                if (!securityContextAuthenticationTypes.Pix && flowAction.RequirePixAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequirePixAuthenticationToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }

                if (!securityContextAuthenticationTypes.Liveness && flowAction.RequireLivenessAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequireLivenessAuthenticationToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }

                if (!securityContextAuthenticationTypes.IdScan && flowAction.RequireIdScanAuthenticationToSignElectronically == true)
                {
                    business.AddIndexedModelError(baseParameterName, i, nameof(flowAction.RequireIdScanAuthenticationToSignElectronically), $"This electronic signature authentication method is not allowed for the selected signature type");
                }
            }
        }

        /// <summary>
        /// Checks one action's marks. It collects type, upload-id and count errors under the path
        /// prefix[actionIndex].PrePositionedMarks, keyed by mark index. The count limit applies
        /// only when signatureType is not Simple; the default argument value counts as a non-Simple
        /// type.
        /// </summary>
        private void validatePrePositionedMarks(string prefix, int actionIndex, FlowActionCreateModel action, HashSet<string>? uploadsIdsSet = null,
            bool isEnvelope = false, SignatureTypes signatureType = default)
        {

            // Only Sign and Approval accept SignatureField marks; Read and Validate accept rubrics
            // only. Any other action type throws NotSupportedException instead of adding a model
            // error.
            DocumentMarkType[] marksTypeSupported = ((FlowActionType)action.Type) switch
            {
                FlowActionType.Sign => [DocumentMarkType.SignatureField, DocumentMarkType.Rubric],
                FlowActionType.Read => [DocumentMarkType.Rubric],
                FlowActionType.Approval => [DocumentMarkType.SignatureField, DocumentMarkType.Rubric],
                FlowActionType.Validate => [DocumentMarkType.Rubric],
                _ => throw new NotSupportedException($"Unsupported type: {action.Type}")
            };

            for (var j = 0; j < action.PrePositionedMarks.Count; j++)
            {
                if (!marksTypeSupported.Contains(action.PrePositionedMarks[j].Type))
                {
                    // nameof is resolved at compile time, so First() never runs and an empty mark
                    // list cannot throw here; it just supplies the name "Type".
                    business.AddIndexedModelError($"{prefix}[{actionIndex}].{nameof(action.PrePositionedMarks)}",
                        j, nameof(action.PrePositionedMarks.First().Type),
                        $"Positioning marks of type {action.PrePositionedMarks[j].Type} isn't supported on flow actions of type {action.Type}");
                }

                // Envelope marks must not name an upload. The else branch handles every other
                // case, including envelope marks with an empty upload id.
                if (isEnvelope && !string.IsNullOrEmpty(action.PrePositionedMarks[j].UploadId))
                {
                    business.AddIndexedModelError($"{prefix}[{actionIndex}].{nameof(action.PrePositionedMarks)}", j,
                        nameof(action.PrePositionedMarks.First().UploadId), "Upload Id must be null for envelope");
                }
                else if (uploadsIdsSet?.Count > 0)
                {
                    var uploadId = action.PrePositionedMarks[j].UploadId;
                    
                    // A null upload id is accepted; any other value must exactly match an id in
                    // the set.
                    if (uploadId != null && !uploadsIdsSet.Contains(uploadId))
                    {
                        var errorMessage = $"Upload Id ({uploadId}) not found in uploaded files";
                        business.AddIndexedModelError($"{prefix}[{actionIndex}].{nameof(action.PrePositionedMarks)}", j,
                            nameof(action.PrePositionedMarks.First().UploadId), errorMessage);
                    }
                }
            }

            // Simple signatures place no limit on how many signature fields an action may have per
            // upload.
            if (signatureType != SignatureTypes.Simple)
            {
                // Approval and Validate allow one signature field per required participant; every
                // other type allows one. Example: an Approval with NumberRequiredActions 2 may
                // place two fields on the same upload, but not three.
                var markTypeLimit = (FlowActionType)action.Type switch
                {
                    FlowActionType.Approval or FlowActionType.Validate => action.NumberRequiredActions,
                    _ => 1,
                };

                // Pairs each mark with its original index so errors point at the submitted list
                // positions. Only SignatureField marks are counted, and they are grouped by
                // UploadId, so the limit applies per upload and marks with a null upload share one
                // group. Every mark in an over-limit group is flagged, not only the extra ones:
                // three fields against a limit of 2 yield three errors.
                var markTypeCounts = action.PrePositionedMarks
                    .Select((mark, index) => new { mark, index })
                    .Where(x => x.mark.Type == DocumentMarkType.SignatureField)
                    .GroupBy(x => new { x.mark.UploadId, x.mark.Type })
                    .Where(g => g.Count() > markTypeLimit)
                    .SelectMany(g => g.Select(x => new { x.mark.Type, x.index }));

                foreach (var invalidGroup in markTypeCounts)
                {
                    // The message names the participant-based limit for Approval and Validate, and
                    // reports a duplicate for the other types, whose limit is 1.
                    var message = (FlowActionType)action.Type switch
                    {
                        FlowActionType.Approval or FlowActionType.Validate =>
                            $"A rule with {action.NumberRequiredActions} required participants has a limit of {action.NumberRequiredActions} marks of type {invalidGroup.Type}",
                        _ =>
                            $"The mark type {invalidGroup.Type} appears multiple times on the same flow action, and this isn't supported by flow actions of type {action.Type}"
                    };

                    business.AddIndexedModelError(
                        $"{prefix}[{actionIndex}].{nameof(action.PrePositionedMarks)}",
                        invalidGroup.index,
                        nameof(action.PrePositionedMarks.First().Type),
                        message
                    );
                }
            }


        }
    }
}
