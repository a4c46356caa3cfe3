using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// One document of an electronic signature batch (the batch job's step). The signer authenticated once for the
    /// whole batch, so the batch's evidences stand for each document: where the action requires an SMS or WhatsApp
    /// code, the authenticated phone must be the action's (or the user's). Batches carry no positions, initials or
    /// images: marks come from what the document holds. The batch's start already took the signer's consent, which
    /// its evidences carry.
    /// </summary>
    public async Task BatchElectronicSignatureAsync(Document document, User user, FlowAction flowAction, int? timeZoneCode,
        SignatureEvidencesModel evidences, bool isGroup, bool disableSendNotifications, bool isPublic, bool? consentTermsAccepted)
    {
        var signatureData = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, document);
        if (signatureData.RequireSms || signatureData.RequireWhatsapp)
        {
            var userActionPhone = flowActionService.GetActionPhoneWithUserId(flowAction, user.Id) ?? user.Phone;
            if (evidences.AuthenticatedPhoneNumber?.RemovePhoneFormatCharacters() != userActionPhone?.RemovePhoneFormatCharacters())
                throw exception.Api(ErrorCodes.BatchSignatureInvalidPhoneNumber);
        }

        await sealElectronicallyAsync(document, flowAction, user, null, null, null, null, timeZoneCode, evidences, disableSendNotifications, null);
    }
}
