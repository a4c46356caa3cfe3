/*
 * Works out why an order needs manual confirmation and returns every applicable reason as a list,
 * where an empty list means none apply. It combines order, SAF, alert and Serpro settings with
 * fields of the order, and adds checks that apply only to Brazil orders: biometric status, SAF
 * occurrences, PEP status and a stored CNPJ enterprise query. It then adds flags from the
 * validation agent's relationship, the registration authority and document validations. A private
 * helper loads the newest stored CNPJ query file for the holder, decodes it and keeps it only if
 * its identifier matches the holder's organization identifier.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.SafClient;
using Melsano.SerproClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CnpjEnterpriseResult = Melsano.SerproClient.Api.CnpjEnterpriseV2.CnpjEnterpriseV2Result;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Returns a list or throws; the code shown never returns null. Checks only add reasons and
        /// never remove one, so the order of checks affects only the order of the list.
        /// </summary>
        public async Task<List<ConfirmationRequirementReasons>?> ComputeConfirmationRequirementAsync(Order order)
        {
            var reasons = new List<ConfirmationRequirementReasons>();

            // Forbidden mode returns before the agent check, so an order with no validation agent
            // gets an empty list instead of an exception.
            if (orderConfig.Value.ConfirmationRequirementMode == ConfirmationRequirementModes.Forbidden)
                return reasons;

            // The agent id is later read with .Value for the relationship lookup, so it must be
            // present.
            if (order.ValidationAgentId == null)
                throw new ApiException(ErrorCodes.InternalServerError, $"Order {order.Id} does not have a validation agent");

            // In Optional mode this reason is always added, so the result is never empty in that
            // mode.
            if (orderConfig.Value.ConfirmationRequirementMode == ConfirmationRequirementModes.Optional)
                reasons.Add(ConfirmationRequirementReasons.RequestedByRequester);

            if (orderConfig.Value.RequireConfirmationForPresentialIssuance && order.IssueType == IssueTypes.Presential)
                reasons.Add(ConfirmationRequirementReasons.IssueTypePresential);

            // A missing holder type counts as not requiring confirmation.
            if (order.HolderType?.ConfirmationRequired ?? false)
                reasons.Add(ConfirmationRequirementReasons.HolderTypeRequiresIt);

            if (order.Suspected)
                reasons.Add(ConfirmationRequirementReasons.Suspected);

            if (order is BrazilOrder brazilOrder)
            {
                if (brazilOrder.NorletraPSBioOperation == NorletraPSBioOperationTypes.Validation)
                    reasons.Add(ConfirmationRequirementReasons.NorletraPSBioOperation);

                // The SAF query runs only when SAF is enabled; AnyAsync executes it and checks
                // only whether any validation occurrence exists.
                if (safConfig.Value.Enabled &&
                    await safService.GetQuery(new() { Type = SafSearchTypes.Validation }, brazilOrder).AnyAsync())
                    reasons.Add(ConfirmationRequirementReasons.SafOccurrencesInValidation);

                // Cancelled and Unknown get their own reasons. Any other non-null status except
                // the two finished ones counts as not finished. A null status or a finished status
                // adds nothing.
                switch (brazilOrder.GetResolvedNorletraPSBioStatus())
                {
                    case BiometricCollectionStatus.Cancelled:
                        reasons.Add(ConfirmationRequirementReasons.NorletraPSBioStatusCancelled);
                        break;
                    case BiometricCollectionStatus.Unknown:
                        reasons.Add(ConfirmationRequirementReasons.NorletraPSBioStatusUnknown);
                        break;
                    case not null and not (BiometricCollectionStatus.Finished or BiometricCollectionStatus.FinishedWithAdditionalAssessment):
                        reasons.Add(ConfirmationRequirementReasons.NorletraPSBioStatusNotFinished);
                        break;
                }

                // One non-empty value among CEI, NIS or CAEPF is enough.
                if (!string.IsNullOrEmpty(brazilOrder.TypedHolder.Cei) || !string.IsNullOrEmpty(brazilOrder.TypedHolder.Nis) || !string.IsNullOrEmpty(brazilOrder.TypedHolder.Caepf))
                    reasons.Add(ConfirmationRequirementReasons.HolderHasCeiNisOrCaepf);

                if (await pepService.IsHolderPepAsync(brazilOrder))
                    reasons.Add(ConfirmationRequirementReasons.HolderIsPep);

                // CNPJ checks need Serpro to be configured and the holder to have an organization
                // identifier.
                if (serproOptions.Value.IsConfigured() && !string.IsNullOrEmpty(order.Holder.OrganizationIdentifier))
                {
                    // A null result covers three cases: no stored file, a file that could not be
                    // read or decoded, or a file whose identifier does not match the holder.
                    var cnpjQuery = await getLatestCnpjEnterpriseQueryResultAsync(order);

                    if (cnpjQuery is not null)
                    {
                        if (hasEmptyCorporateStructure(cnpjQuery))
                            reasons.Add(ConfirmationRequirementReasons.CnpjCnpjEnterpriseEstruturaEmpresarialVazia);

                        if (!isOrganizationActive(cnpjQuery))
                            reasons.Add(ConfirmationRequirementReasons.CnpjNotActive);
                    }
                    else
                    {
                        // With no usable query result, a reason is added only if the holder type
                        // lists this document type as required, matched by the enum's name.
                        if (order.HolderType?.RequiredDocumentTypes?.Contains(HolderFileTypes.CnpjEnterpriseQueryResult.ToString()) ?? false)
                            reasons.Add(ConfirmationRequirementReasons.CnpjQueryResultIsRequired);
                    }

                }
            }

            if (orderConfig.Value.LivenessEnabled && !order.LivenessSucceeded)
                reasons.Add(ConfirmationRequirementReasons.LivenessFailed);

            if (order.VideoIdentificationWaivedCriteriaAcceptance)
                reasons.Add(ConfirmationRequirementReasons.VideoIdentificationWaivedCriteriaAcceptance);

            // Looked up by validation agent and registration authority. The relationship and its
            // service place each contribute their own always-required flag.
            var agentRelationship = await registrationAgentRepository.SelectRequiredByUserAndSubscriptionAsync(order.ValidationAgentId.Value, order.RegistrationAuthorityId);

            if (agentRelationship.ConfirmationAlwaysRequired)
                reasons.Add(ConfirmationRequirementReasons.RequesterConfirmationAlwaysRequired);

            if (agentRelationship.ServicePlace.ConfirmationAlwaysRequired)
                reasons.Add(ConfirmationRequirementReasons.ServicePlaceConfirmationAlwaysRequired);

            if (order.RegistrationAuthority.ConfirmationAlwaysRequired)
                reasons.Add(ConfirmationRequirementReasons.RegistrationAuthorityConfirmationAlwaysRequired);

            {
                // Canceled validations are ignored. Failed or Impediment takes precedence, so at
                // most one of the two reasons is added. For example, Success and Failed gives
                // WithProblem, Success plus any other status gives NotEffectivated, and all
                // Success, or a null collection, gives neither.
                var dvs = order.DocumentValidations?.Where(dv => dv.Status != DocumentValidationStatus.Canceled);
                if (dvs?.Any(dv => dv.Status == DocumentValidationStatus.Failed || dv.Status == DocumentValidationStatus.Impediment) == true)
                    reasons.Add(ConfirmationRequirementReasons.DocumentValidationWithProblem);
                else if (dvs?.Any(dv => dv.Status != DocumentValidationStatus.Success) == true)
                    reasons.Add(ConfirmationRequirementReasons.DocumentValidationNotEffectivated);
            }

            if (order.WasEverPending)
                reasons.Add(ConfirmationRequirementReasons.WasEverPending);

            // Applies only when both the level and the threshold are set, and the comparison is
            // strict. With a threshold of 70, a level of 65 adds the reason and a level of 70 does
            // not.
            if (order.PreValidationDocumentMatchLevel != null &&
                orderConfig.Value.PreValidationDocumentMatchLevelConfirmationThreshold != null &&
                order.PreValidationDocumentMatchLevel.Value < orderConfig.Value.PreValidationDocumentMatchLevelConfirmationThreshold.Value)
                reasons.Add(ConfirmationRequirementReasons.LowPreValidationDocumentMatchLevel);

            // The order's alert flag counts only while alerts are enabled in configuration.
            if (alertConfig.Value.Enabled && order.Alert)
                reasons.Add(ConfirmationRequirementReasons.Alert);

            return reasons;
        }

        /// <summary>
        /// Returns the decoded CNPJ enterprise result for the order's holder, or null when none can
        /// be used.
        /// </summary>
        private async Task<CnpjEnterpriseResult?> getLatestCnpjEnterpriseQueryResultAsync(Order order)
        {
            const HolderFileTypes EntityConstitution = HolderFileTypes.CnpjEnterpriseQueryResult;
            string entityConstitutionCode = EntityConstitution.GetCode();

            // Picks the most recently created holder file of the CNPJ query type that has a stored
            // source, matched by type code.
            var queryResultFile = await dbContext.HolderFiles
                .Where(hf => hf.HolderId == order.HolderId &&
                             hf.TypeCode == entityConstitutionCode &&
                             hf.SourceStorageId != null)
                .OrderByDescending(hf => hf.CreationDateUtc)
                .FirstOrDefaultAsync();

            if (queryResultFile is null)
                return null;

            CnpjEnterpriseResult? result;
            try
            {
                // Any read or decode exception is logged as a warning and treated as no result, so
                // the caller falls back to the required-document check.
                var buffer = await blobStorage.GetStringAsync(BlobStorageFolders.HolderFileSources, queryResultFile.SourceStorageId.Value);
                result = serproService.DecodeCnpjEnterpriseV2Result(buffer);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, $"Could not read the CNPJ query result of holder file {queryResultFile.Id} of order {order.Id}");
                return null;
            }

            // Both identifiers are passed through DbNormalizeNumber before comparing, so the
            // stored query must belong to the holder's organization to be used.
            if (result is null || result.NI.DbNormalizeNumber() != order.Holder.OrganizationIdentifier.DbNormalizeNumber())
                return null;

            return result;
        }
    }
}
