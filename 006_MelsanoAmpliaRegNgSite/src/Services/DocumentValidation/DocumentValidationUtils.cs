/*
 * Builds a new DocumentValidation entity that starts in Pending status and is linked to its order
 * only through OrderId. The Order navigation property is left unset, and the entity is not added
 * to any context; saving it is left to the caller.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation;

public static class DocumentValidationUtils
{
	public static Entities.DocumentValidation CreateDocumentValidation(
		Guid id, Order order, Guid? documentFrontId, Guid? documentBackId, Guid? documentQRCode,
		BiometricSource? biometricSource, Guid? biometricReferenceId, DocumentValidationTypes validationType, bool requiresManualApproval = false)
	{
		var validation = new Entities.DocumentValidation
		{
			Id = id,
			DocumentFrontId = documentFrontId,
			DocumentBackId = documentBackId,
			DocumentQRCodeId = documentQRCode,
			BiometricSource = biometricSource,
			BiometricReferenceId = biometricReferenceId,
			OrderId = order.Id,
			Status = DocumentValidationStatus.Pending,
			Type = validationType,
			RequiresManualApproval = requiresManualApproval
		};

		return validation;
	}
}
