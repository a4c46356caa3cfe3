using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
    /// <summary>
    /// Initials the flow action requires must be placed by the participant when signer positioning
    /// is enabled and none were pre-positioned for the action (written from its caller, ApproveAsync).
    /// Only PDFs not forced to CAdES carry visual marks.
    /// </summary>
    private Task checkIfMarkHasBeenPositionedAsync(List<DocumentMarkPositionModel> signatureInitialsPositions, Document doc,
        FlowAction flowAction, bool isSignerPositioningEnabled)
    {
        bool initialsRequired = flowAction.SignatureInitialsMode == SignatureInitialsModes.Required;
        bool hasPrePositionedInitials = doc.DocumentMarks?.Any(m => m.FlowActionId == flowAction.Id
            && m.Type == DocumentMarkType.Initials && (m.IsPrePositioned || m.IsAutoPositioned)) == true;

        if (initialsRequired && isSignerPositioningEnabled && !hasPrePositionedInitials
            && !(signatureInitialsPositions?.Count > 0)
            && doc.MimeType == "application/pdf" && !doc.ForceCadesSignature)
        {
            throw exception.Api(ErrorCodes.DocumentMarkInitialsPositionsMissing);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Before a certificate signature (written from its callers, the HSM and trust service provider
    /// signatures): where positioning is required, a PDF not forced to CAdES gets its signature
    /// mark placed, by the request or in advance, and the initials the action requires. A browser
    /// coming back from the provider gave its positions on the way out.
    /// </summary>
    private async Task checkIfMarksHaveBeenPositionedAsync(ISignaturePositionRequest request, Document doc, FlowAction flowAction, bool browserReturned)
    {
        if (browserReturned || doc.MimeType != "application/pdf" || doc.ForceCadesSignature || doc.NotaryType != null)
        {
            return;
        }

        bool hasPrePositionedSignature = doc.DocumentMarks?.Any(m => m.FlowActionId == flowAction.Id
            && m.Type == DocumentMarkType.Signature && (m.IsPrePositioned || m.IsAutoPositioned)) == true;
        bool hasSignaturePosition = request.SignaturePosition != null || request.SignaturePositions?.Count > 0 || hasPrePositionedSignature;
        if (!hasSignaturePosition && (doc.SignatureType == SignatureTypes.Simple || visualRepresentationConfig.Value.SignaturePositioningRequired)
            && await subscriptionService.GetVisualRepresentationEnabledAsync(doc.SubscriptionId))
        {
            throw exception.Api(ErrorCodes.DocumentMarkSignaturePositionsMissing);
        }

        await checkIfMarkHasBeenPositionedAsync(request.SignatureInitialsPositions, doc, flowAction, subscriptionService.IsSignerPositioningEnabled(doc));
    }
}
