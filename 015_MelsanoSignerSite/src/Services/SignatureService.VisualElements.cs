/*
 * Builds the PAdES visual stamp for a signature or an authentication, creates XML signers from
 * XAdES options, and finds the flow-action signers of a signed document. The stamp builder first
 * picks the image source, then places the stamp either in a free footnote slot or in a
 * caller-supplied mark, and finally composes the caption from the subscription's settings. A
 * supplied mark DTO is changed in place, so the caller sees its new flags afterwards. Signer
 * lookup trusts a field name that points at another document only if a SHA-256 of the signature
 * value matches that document's stored hash.
 */
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Pdfs;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public partial class SignatureService
    {
        /// <summary>
        /// Returns image, position and optional text for one stamp. Authentication stamps always
        /// use a generated image and a footnote position with no caption lines. Other signatures
        /// use the user's signature image and a caption built from the flags below.
        /// </summary>
        public async Task<Melsano.Pki.Pades.PadesVisualRepresentation2> BuildUserSignatureVisualElements(string name, IdentifierDto identifier, SignatureImage signatureImage, MemoryStream file, Guid? subscriptionId, SignatureImageUploadModel signatureImageUpload, User user, Classes.Dto.DocumentMarkDto signatureMark, int? footnotePage, int? numberOfExtraPagesToNotarize, bool isElectronic, string companyName, string companyIdentifier, string issuerName, string title, bool isAuthentication, IReadOnlyCollection<Business.Util.ReservedMarkArea> reservedMarks, AuthenticationProfile authProfile, string documentKey, int? userTimeZoneOffset)
        {
            // These settings are per subscription and are changed later in this method, where
            // authentication turns off the signing date.
            var visualRepresentationSettings = await settingService.GetVisualRepresentationSettingsAsync(subscriptionId);
            var imageMimeType = "";

            byte[] imageContent;
            if (isAuthentication)
            {
                // An authentication stamp cannot be drawn without a profile, so a missing profile
                // raises the no-signature-image API error.
                if (authProfile == null)
                {
                    throw exception.Api(ErrorCodes.DocumentNoUserSignatureImage);
                }

                if (string.IsNullOrEmpty(documentKey))
                {
                    throw new Exception("An authentication attempt was made with no document key");
                }
                
                byte[] authCompanyCustomImage = null;
                // The company image is optional. Without it, null is passed to the generator and
                // imageMimeType stays empty.
                if (!string.IsNullOrEmpty(authProfile.ImageStorageId))
                {
                    (authCompanyCustomImage, var imageMimeTypeFromAuth) =
                        await userService.GetAuthenticationProfileCompanyImageAsync(authProfile);
                    imageMimeType = imageMimeTypeFromAuth;
                }

                // The image is generated from the signer's name, the identifier value, the profile
                // and the document key, so identifier must be non-null on this path.
                imageContent = authenticationSignatureHelper.GetAuthenticationVisualRepresentationImage(
                    name, 
                    identifier.Value, 
                    authProfile, 
                    documentKey,
                    authCompanyCustomImage
                );
            }
            else
            {
                (signatureImage, imageContent, imageMimeType) = await GetSignatureImageContentAsync(signatureImage, subscriptionId, signatureImageUpload, user);
            }

            #region Visual Representation Position
            // Any stamp without a signature image is treated as a footnote. Because of the
            // short-circuit, signatureImage is only read when it is non-null.
            var footnoteSignature = isAuthentication || signatureImage == null;
            var alignTextOnTop = footnoteSignature || !signatureImage.AlignTextOnMiddle;
            PadesVisualPositioning positioning;
            PadesVisualRectangle keyspace;
            if (signatureMark == null)
            {
                var signatureSize = isAuthentication
                    ? new PadesSize(visualRepresentationConfig.Value.AuthenticationSignatureWidthCentimetersOnA4, visualRepresentationConfig.Value.AuthenticationSignatureHeightCentimetersOnA4)
                    : new PadesSize(visualRepresentationConfig.Value.SignatureWidthCentimetersOnA4, visualRepresentationConfig.Value.SignatureHeightCentimetersOnA4);
                // An explicit footnotePage wins. Otherwise the page is negative: 2 extra pages to
                // notarize give -3, and none gives -1.
                var pageNumber = footnotePage ?? (numberOfExtraPagesToNotarize.HasValue ? -(numberOfExtraPagesToNotarize.Value + 1) : -1);

                // FindFreeSlot returns null when no slot avoids the reserved marks. The stamp then
                // falls back to automatic positioning in centimeters inside the footnote
                // container.
                positioning = FootnoteSignaturePlacement.FindFreeSlot(file, pageNumber, signatureSize, reservedMarks)
                    ?? new PadesVisualAutoPositioning
                    {
                        MeasurementUnits = PadesMeasurementUnits.Centimeters,
                        PageNumber = pageNumber,
                        SignatureRectangleSize = signatureSize,
                        Container = FootnoteSignaturePlacement.Container
                    };

                // The margins are percentages of the stamp size. For example, a multiplier of 5 on
                // a 3 cm height gives a 0.15 cm margin.
                var verticalMargin = visualRepresentationConfig.Value.TextVerticalMarginMultiplier * signatureSize.Height / 100;
                var horizontalMargin = visualRepresentationConfig.Value.TextHorizontalMarginMultiplier * signatureSize.Width / 100;
                // A middle-aligned top is only possible for an image signature outside
                // authentication, which is why half of the regular signature height is used for
                // it.
                keyspace = new PadesVisualRectangle
                {
                    Left = horizontalMargin,
                    Right = horizontalMargin,
                    Top = alignTextOnTop ? verticalMargin : visualRepresentationConfig.Value.SignatureHeightCentimetersOnA4 / 2,
                    Bottom = verticalMargin
                };
            }
            else
            {
                // These flags are written onto the caller's mark object, not a copy, so they
                // persist with it.
                signatureMark.AlignTextOnTop = alignTextOnTop;
                signatureMark.IsReadyToBeStamped = true;
                signatureMark.IsStampedOnCMS = true;
                // The mark records where its image is stored, so the stamp can be rendered again
                // from the mark later.
                if (!footnoteSignature)
                {
                    signatureMark.ImageBlobStorageFolder = isAuthentication ? BlobStorageFolders.AuthenticationProfileImages : BlobStorageFolders.SignatureImages;
                    signatureMark.ImageStorageId = isAuthentication ? authProfile.ImageStorageId : signatureImage.ImageStorageId;
                    signatureMark.ImageMimeType = imageMimeType;
                }

                // A page of null or 0 passes through unchanged. Any other value is resolved
                // against the PDF's page count, and null later becomes -1.
                var markPageNumber = signatureMark.PageNumber is null or 0
                    ? signatureMark.PageNumber
                    : PdfStructureUtils.ResolvePageNumber(signatureMark.PageNumber, documentMarkService.GetPdfNumberOfPages(file));

                // The mark's coordinates are used as they are, in PDF points, with its top-left
                // corner as the rectangle origin.
                positioning = new PadesVisualManualPositioning
                {
                    MeasurementUnits = PadesMeasurementUnits.PdfPoints,
                    PageNumber = markPageNumber ?? -1,
                    SignatureRectangle = new PadesVisualRectangle
                    {
                        Left = signatureMark.TopLeftX,
                        Top = signatureMark.TopLeftY,
                        Height = signatureMark.Height,
                        Width = signatureMark.Width
                    }
                };

                // This is the same percentage margin rule as for footnotes, applied to the mark's
                // size in points.
                var verticalMargin = visualRepresentationConfig.Value.TextVerticalMarginMultiplier * signatureMark.Height / 100;
                var horizontalMargin = visualRepresentationConfig.Value.TextHorizontalMarginMultiplier * signatureMark.Width / 100;
                keyspace = new PadesVisualRectangle
                {
                    Left = horizontalMargin,
                    Right = horizontalMargin,
                    Top = alignTextOnTop ? verticalMargin : signatureMark.Height / 2,
                    Bottom = verticalMargin
                };
            }
            #endregion

            var description = new StringBuilder();
            // Authentication leaves the description empty, so its text holds no signer lines.
            if (isAuthentication)
            {
                // Authentication signatures always omit the signing date.
                visualRepresentationSettings.ShowSigningDate = false;
            }
            else
            {
                // The handler is chosen by identifier type. It formats both the person identifier
                // and the company identifier.
                var handler = identifierHandlerProvider.GetHandlerOfType(identifier?.Type);
                // The identifier line carries its own leading newline and is empty when hidden or
                // missing, so it can be appended directly after the name.
                var visibleIdentifier = visualRepresentationSettings.ShowSignerIdentifier &&
                                        !string.IsNullOrEmpty(identifier?.Value)
                    ? "\n" + handler.Name + ": " + handler.Format(identifier.Value, true)
                    : string.Empty;

                // The first line differs for electronic and digital signatures and ends with a
                // colon.
                description.Append($"{signatureServiceLocalizer[isElectronic ? ElectronicallySignedResource : DigitallySignedResource]}:");
                // Company lines need the setting plus both a company name and an identifier; a
                // single missing value suppresses them.
                var canHaveCompanyInformation = visualRepresentationSettings.ShowCompanyInformation &&
                                                !string.IsNullOrEmpty(companyName) &&
                                                !string.IsNullOrEmpty(companyIdentifier);
                var shouldOmitCompanyOwnerInProduceRubric = visualRepresentationSettings.OmitCompanyOwnerInformation &&
                                                            canHaveCompanyInformation;

                // The name line is dropped only for digital signatures where the company-owner
                // omission applies. Electronic signatures always show the name.
                if (isElectronic || !shouldOmitCompanyOwnerInProduceRubric)
                {
                    description.Append($"\n{name}{visibleIdentifier}");
                }

                // Issuer details belong to a certificate, so they are skipped for electronic
                // signatures.
                if (!isElectronic && visualRepresentationSettings.ShowIssuer && !string.IsNullOrEmpty(issuerName))
                {
                    description.Append($"\n{signatureServiceLocalizer["certificateIssuedBy"]} {issuerName}");
                }

                if (!isElectronic && canHaveCompanyInformation)
                {
                    // With owner omission on, the company name stands alone in place of the
                    // person. Otherwise it is prefixed with the localized "on behalf of" text
                    // after the person's line.
                    var furtherStatements = visualRepresentationSettings.OmitCompanyOwnerInformation
                        ? string.Empty
                        : $"{signatureServiceLocalizer["certificateInBehalfOf"]} ";

                    description.Append($"\n{furtherStatements}{companyName}");
                    description.Append($"\n{handler.CompanyIdentifierName}: {handler.FormatCompanyIdentifier(companyIdentifier)}");
                }

                if (visualRepresentationSettings.ShowTitle && !string.IsNullOrEmpty(title))
                {
                    description.Append($"\n{title}");
                }
            }

            // The font size defaults to 7 unless the mark sets one. The time zone offset is in
            // minutes, so -180 becomes a TimeSpan of minus three hours.
            var visualText = new Melsano.Pki.Pades.PadesVisualText
            {
                CustomText = description.ToString(),
                FontSize = signatureMark?.FontSize ?? 7,
                IncludeSigningTime = visualRepresentationSettings.ShowSigningDate,
                Container = keyspace,
                SigningTimeOffset = userTimeZoneOffset is null 
                    ? null
                    : new TimeSpan(0, userTimeZoneOffset.Value, 0)
            };

            // An image set to hide signer information drops the whole caption, including the
            // signing time. The mark is flagged so later stamping does the same.
            if (signatureImage != null && !signatureImage.ShowSignerInformation)
            {
                visualText = null;
                if (signatureMark != null)
                {
                    signatureMark.HideSignerInformation = true;
                }
            }
            
            // The image is always centered in the rectangle. Text may be null here, which leaves
            // an image-only stamp.
            var visualRepresentation = new Melsano.Pki.Pades.PadesVisualRepresentation2()
            {
                Image = new Melsano.Pki.Pades.PadesVisualImage
                {
                    Content = imageContent,
                    HorizontalAlign = Melsano.Pki.Pades.PadesHorizontalAlign.Center,
                    VerticalAlign = Melsano.Pki.Pades.PadesVerticalAlign.Center
                },
                Position = positioning,
                Text = visualText
            };
            return visualRepresentation;
        }
        /// <summary>
        /// Returns the signer together with the requested type; the type is null when options or
        /// their type are absent.
        /// </summary>
        public async Task<(Melsano.Pki.Xml.XmlSigner xmlSigner, XadesSignatureTypes? signatureType)> CreateXmlSignerBasedOnOptions(
            XadesOptions options, Guid? documentId)
        {
            // The document's stored namespace prefixes are loaded so that XPath targets and the
            // insertion location can use them.
            var namespaceManager = new NamespaceManager();
            if (documentId != null)
            {
                var documentNamespaces = await xmlNamespaceRepository.SelectByDocumentIdAsync(documentId.Value);
                documentNamespaces.ForEach(x => namespaceManager.Add(x.Prefix, x.Uri));
            }
            
            var signatureType = options?.SignatureType;
            Melsano.Pki.Xml.XmlSigner xmlSigner;
            if (signatureType != null)
            {
                // Enveloped and enveloping signatures sign the whole document. Detached signatures
                // sign one element, found by Id or by XPath. Any other value throws
                // NotSupportedException.
                switch (signatureType)
                {
                    case XadesSignatureTypes.Enveloped:
                    case XadesSignatureTypes.Envelopping:
                        xmlSigner = new FullXmlSigner();
                        break;
                    case XadesSignatureTypes.Detached:
                        var xmlElementSigner = new XmlElementSigner();
                        switch (options.ElementToSignIdentifierType)
                        {
                            case XadesElementIdentifierTypes.Id:
                                xmlElementSigner.SetToSignElementId(options.ElementToSignIdentifier);
                                break;
                            case XadesElementIdentifierTypes.XPath:
                                xmlElementSigner.SetToSignElementXPath(options.ElementToSignIdentifier, namespaceManager);
                                break;
                            default:
                                throw new NotSupportedException($"Unsupported type {options.ElementToSignIdentifierType}");
                        }
                        xmlSigner = xmlElementSigner;
                        break;
                    default:
                        throw new NotSupportedException($"Unsupported type: {signatureType}");
                }
            }
            else
            {
                // With no type given, the whole document is signed by default.
                xmlSigner = new FullXmlSigner();
            }

            if (options?.InsertionOption != null)
            {
                var location = xadesOptionsService.ToXmlInsertionOptions(options.InsertionOption.Value);
                // The location is set relative to the current context node ".", using the same
                // namespace manager.
                xmlSigner.SetSignatureElementLocation(".", namespaceManager, location);
            }

            return (xmlSigner, signatureType);
        }
        /// <summary>
        /// Returns an empty list when the field name cannot be parsed or when it names another
        /// document whose stored hash does not match. Otherwise it converts the matching flow
        /// actions using the validation results.
        /// </summary>
        public async Task<List<SignerDto>> GetDocumentSignersAsync(List<FlowAction> docFlowActions,
            string fieldName,
            byte[] signatureValue,
            Func<ValidationResults> validationMethod)
        {
            var signersList = new List<SignerDto>();
            
            // A field name that does not parse yields no signers rather than an error.
            var documentSignatureFieldName = CustomDocumentSignatureFieldNameDto.TryParse(fieldName, logger);
            
            if (documentSignatureFieldName == null)
            {
                return signersList;
            }
            
            Guid? documentId = default;
            // The document id comes from the first action, so all actions in the list are taken to
            // belong to one document.
            if (docFlowActions is { Count: > 0 })
            {
                documentId = docFlowActions[0].DocumentId;
            }

            // Validation runs here before the document check, even when the method then returns an
            // empty list.
            var vr = mc.ToModel(validationMethod());

            // A missing or empty action list also counts as a different document. In that case the
            // base64 SHA-256 of the signature value must equal the stored SignatureHash before
            // that document's signers replace the given list.
            if (documentId != documentSignatureFieldName.DocumentId)
            {
                using var sha256 = SHA256.Create();

                var hash = sha256.ComputeHash(signatureValue);
                var hashToStr = Convert.ToBase64String(hash);

                var d = await dbContext.Documents
                    .Where(d => d.Id == documentSignatureFieldName.DocumentId)
                    .Select(d => new {d.Id, d.SignatureHash})
                    .FirstOrDefaultAsync();

                if (d == null || d.SignatureHash != hashToStr)
                {
                    return signersList;
                }

                var flowActions =
                    await flowActionRepository.SelectSignersByDocumentAsync(documentSignatureFieldName.DocumentId);
                docFlowActions = flowActions;
            }

            signersList = await flowActionService.ConvertSignersAsync(docFlowActions, vr);

            return signersList;
        }
        /// <summary>
        /// Uses the given actions when there are any. Otherwise it loads the signers of the first
        /// field's document, and First() throws if fieldNameDataList is empty.
        /// </summary>
        public async Task<List<FlowAction>> GetDocumentFlowActionsAsync(List<FlowAction> docFlowActions,
            List<CustomSignatureFieldNameDto> fieldNameDataList)
        {
            List<FlowAction> flowActions;
            if (docFlowActions != null && docFlowActions.Any())
            {
                flowActions = docFlowActions;
            }
            else
            {
                flowActions = await flowActionRepository.SelectSignersByDocumentAsync(fieldNameDataList.First().DocumentId);
            }

            return flowActions;
        }
    }
}
