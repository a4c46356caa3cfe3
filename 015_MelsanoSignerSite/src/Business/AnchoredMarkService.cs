using System.Text.RegularExpressions;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Uploads;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Pdfs;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

/// <summary>
///     Places anchored document marks: marks the flow creator pinned to a piece of text in the uploaded PDF.
///     <para>
///         The PDF is scanned for every anchor and each anchored mark is resolved into a regular pre-positioned mark
///         on the flow action it was declared on
///     </para>
/// </summary>
public class AnchoredMarkService
{
    /// <summary>
    ///     A bracketed anchor tag, <i>"[[account-number]]"</i>, as searched for in uploaded PDFs by
    ///     <see cref="FindAnchors" />
    /// </summary>
    private static readonly Regex anchorTagPattern = new(@"\[\[(?<tag>[^\[\]]+)\]\]", RegexOptions.CultureInvariant);

    private readonly Microsoft.Extensions.Logging.ILogger<AnchoredMarkService> logger;
    private readonly BlobStorage blobStorage;
    private readonly ExceptionBuilder exception;

    private readonly VisualRepresentationConfig visualRepresentationConfig;

    /// <summary>
    ///     Where the anchors were found in each document uploaded in this request, keyed by the
    ///     <see cref="Melsano.Signer.Site.Entities.Document.FileStorageId" /> it was stored under, so the flows that reference
    ///     that document resolve their anchors without reading and parsing the same PDF again
    /// </summary>
    private readonly Dictionary<string, Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>>> occurrencesByStorageId =
        new();

    public AnchoredMarkService(
        Microsoft.Extensions.Logging.ILogger<AnchoredMarkService> logger,
        BlobStorage blobStorage,
        ExceptionBuilder exception,
        IOptions<VisualRepresentationConfig> visualRepresentationConfig)
    {
        this.logger = logger;
        this.blobStorage = blobStorage;
        this.exception = exception;
        this.visualRepresentationConfig = visualRepresentationConfig.Value;
    }

    /// <summary>
    ///     Whether anchored marks are switched on for this deployment
    /// </summary>
    public bool Enabled => visualRepresentationConfig.AnchoredMarksEnabled;

    /// <summary>
    ///     The distinct anchors used by the given flow actions
    /// </summary>
    /// <param name="flowActions">Flow actions whose anchored marks must be scanned for. Null is treated as empty</param>
    /// <returns>
    ///     The distinct anchors declared through <c>FlowActionCreateBaseModel.AnchoredMarks</c>. Empty silently when
    ///     <see cref="Enabled" /> is false, so the scan can be skipped even if a client sent anchored marks
    /// </returns>
    public IReadOnlyCollection<PdfTextAnchor> GetAnchors(IEnumerable<FlowActionCreateModel> flowActions)
    {
        // Feature behind a flag: silently ignore anything a client sent when it is disabled
        if (!Enabled || flowActions == null)
        {
            return Array.Empty<PdfTextAnchor>();
        }

        return flowActions
            .Where(a => a.AnchoredMarks != null)
            .SelectMany(a => a.AnchoredMarks)
            .Select(toAnchor)
            .Distinct()
            .ToList();
    }

    /// <summary>
    ///     Remembers where the anchors were found in a document uploaded in this request, keyed by the
    ///     <see cref="Melsano.Signer.Site.Entities.Document.FileStorageId" /> it was stored under, so the flows that
    ///     reference that document reuse it instead of reading and parsing the same PDF again
    /// </summary>
    /// <param name="fileStorageId">Where the document is stored</param>
    /// <param name="occurrences">Where each anchor was found in it. Null is ignored</param>
    public void RememberOccurrences(string fileStorageId,
        Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>> occurrences)
    {
        if (occurrences != null)
        {
            // A later call for the same storage id replaces what was stored before.
            occurrencesByStorageId[fileStorageId] = occurrences;
        }
    }

    /// <summary>
    ///     Turns the anchored marks placed in <paramref name="flowActions" /> into pre-positioned marks, against the
    ///     PDF they were actually placed in
    /// </summary>
    /// <param name="doc">The document the flow is going to be processed on</param>
    /// <param name="flowActions">
    ///     The flow actions of the request. The marks resolved from each action's anchors are added to its
    ///     pre-positioned marks
    /// </param>
    /// <param name="uploadId">
    ///     The upload the resolved marks are attached to. Ignored for an envelope, whose resolved marks are attached to
    ///     no upload
    /// </param>
    /// <returns>The distinct anchor texts that were not found in the document</returns>
    public async Task<List<string>> AddAnchoredMarksAsync<T>(Document doc, List<T> flowActions, string uploadId)
        where T : FlowActionCreateModel
    {
        var actionsWithMarks = flowActions?.Where(a => a.AnchoredMarks?.Count > 0).ToList() ?? [];
        // This check comes before the feature flag, so requests without anchored marks still pass
        // when the feature is switched off.
        if (actionsWithMarks.Count == 0)
        {
            return [];
        }

        // Unlike GetAnchors, which ignores anchored marks silently, a request that carries them
        // here is rejected while the feature is off.
        if (!Enabled)
        {
            throw exception.Api(ErrorCodes.AnchoredMarksNotEnabledForThisInstallation);
        }

        // Marks can only be drawn onto the pages of a PDF, so other files and CAdES signatures are left alone
        if (doc.MimeType != "application/pdf" || doc.ForceCadesSignature)
        {
            return [];
        }

        // An envelope has no single upload of its own, so its resolved marks are not attached to one
        var markUploadId = doc.IsEnvelope ? null : uploadId;

        // Reads "doc" once for the anchors of all flow actions, not once per flow action
        var occurrences = await findOccurrencesAsync(doc, actionsWithMarks
            .SelectMany(a => a.AnchoredMarks).Select(toAnchor));

        var notFoundAnchors = new List<string>();
        foreach (var action in actionsWithMarks)
        {
            foreach (var anchoredMark in action.AnchoredMarks)
            {
                // An anchor that is not in the document yields an empty list, never null
                var markOccurrences = occurrences.GetValueOrDefault(toAnchor(anchoredMark)) ?? [];
                // This is checked before the occurrences are used, so a required anchor that is
                // missing fails the request before any mark is added to an action.
                if (markOccurrences.Count == 0 && anchoredMark.IgnoreIfNotPresent is false)
                {
                    throw exception.Api(ErrorCodes.AnchorTextNotFoundInDocument,
                        new { anchoredMark.AnchorText, doc.Filename });
                }

                // Missing anchors that did not fail the request are reported back to the caller
                if (markOccurrences.Count == 0 && notFoundAnchors.Contains(anchoredMark.AnchorText) is false)
                {
                    // The list is kept distinct by anchor text alone. The same text used by
                    // several actions or marks is reported once.
                    notFoundAnchors.Add(anchoredMark.AnchorText);
                }

                // Ordering first means the cap below keeps the earliest occurrences. It also means
                // the per-page grouping keeps the topmost occurrence on each page, because
                // grouping keeps the order of the items within each group.
                var globalOccurrences = OrderFromTheStart(markOccurrences, o => o);

                // An action filling several rule slots may use every occurrence; any other action gets at most one
                // mark per page
                var occurrencesToPlace = fillsRuleSlots(action, anchoredMark.Type)
                    ? globalOccurrences
                    : globalOccurrences
                        .GroupBy(o => o.PageNumber)
                        .Select(page => page.First());

                // Only as many marks as the action can still take are placed
                var markLimit = getRemainingMarksLimit(doc, action, anchoredMark.Type, markUploadId);

                // A limit of int.MaxValue leaves the occurrences uncapped. A limit of 0 places
                // nothing for this anchored mark.
                var prePositionedMarks = occurrencesToPlace.Take(markLimit)
                    .Select(o => toPrePositionedMark(o, anchoredMark, markUploadId)).ToList();

                if (prePositionedMarks.Count > 0)
                {
                    // Adding the marks before the next anchored mark of this action is handled
                    // means that mark's remaining limit already counts them. Two anchored
                    // signature marks on an action needing two slots therefore place at most two
                    // marks together, not two each.
                    action.PrePositionedMarks ??= [];
                    action.PrePositionedMarks.AddRange(prePositionedMarks);
                }
            }
        }

        return notFoundAnchors;
    }

    /// <summary>
    ///     Whether an action requires more than one action of its kind and the mark is of the type it fills — a signature
    ///     for a rule action, initials for a visual representation action — so every occurrence of an anchor may be used
    /// </summary>
    private static bool fillsRuleSlots(FlowActionCreateModel action, DocumentMarkType type)
    {
        // A count that is not set is not greater than 1, so such an action never fills rule slots.
        var requiredActions = action.NumberRequiredActions;
        return requiredActions > 1 &&
               ((action.Type == FlowActionType.RuleAction && type == DocumentMarkType.Signature) ||
                (action.Type == FlowActionType.VisualRepresentationAction && type == DocumentMarkType.Initials));
    }

    /// <summary>
    ///     How many more marks of the given type an action can take: its number of required actions, less the marks of
    ///     that type it already holds for the same upload
    /// </summary>
    private static int getRemainingMarksLimit(Document doc, FlowActionCreateModel action, DocumentMarkType type,
        string uploadId)
    {
        // Only signature marks are capped, and on a CAdES document only for actions filling rule slots
        if (type != DocumentMarkType.Signature || doc.SignatureType == SignatureTypes.Cades &&
            !fillsRuleSlots(action, type))
        {
            return int.MaxValue;
        }

        // Only a rule action can need several marks. Any other action, or a rule action with no
        // count set, takes one. With 3 required and 1 already placed, the limit is 2. The floor of
        // 0 keeps the limit from going negative once the action is full.
        var requiredActions = action.Type == FlowActionType.RuleAction ? action.NumberRequiredActions ?? 1 : 1;
        // A mark with no upload counts against every upload, so it always uses up one of the
        // slots.
        var alreadyPlaced = action.PrePositionedMarks?.Count(m =>
            m.Type == type && (m.UploadId == null || m.UploadId == uploadId)) ?? 0;

        return Math.Max(0, requiredActions - alreadyPlaced);
    }

    /// <summary>
    ///     The anchor tags an uploaded PDF carries, with where each was found
    /// </summary>
    /// <param name="pdf">The uploaded document</param>
    /// <returns>
    ///     Every anchor tag in the PDF, in document order, and how many pages it has. An unreadable document is not an
    ///     error: it yields no anchors
    /// </returns>
    public UploadAnchors FindAnchors(Stream pdf)
    {
        if (!Enabled)
        {
            // With the feature off the PDF is never read, so no pages are counted.
            return new UploadAnchors([], 0);
        }

        try
        {
            var anchors = PdfTextAnchorFinder.FindMatches(pdf, anchorTagPattern, out var pages);
            // Anchor tags come back in document order, so clients list them from the top of the
            // first page.
            var result = OrderFromTheStart(anchors, m => m.Occurrence)
                .Select(m => new UploadAnchorModel
                {
                    Text = m.Text,
                    PageNumber = m.Occurrence.PageNumber,
                    TopLeftX = m.Occurrence.TopLeftX,
                    TopLeftY = m.Occurrence.TopLeftY,
                    Width = m.Occurrence.Width,
                    Height = m.Occurrence.Height,
                    PageWidth = m.Occurrence.PageWidth,
                    PageHeight = m.Occurrence.PageHeight
                })
                .ToList();

            return new UploadAnchors(result, pages);
        }
        catch (Exception ex)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(this.logger, ex,
                "Could not read the text layer of an uploaded PDF to find anchor tags");
            // A PDF whose text layer cannot be read reports zero pages as well as no anchors, the
            // same as when the feature is off.
            return new UploadAnchors([], 0);
        }
    }

    /// <summary>
    ///     Where each of the given anchors is in the document, reading it once for all of them. Reuses what
    ///     <see cref="RememberOccurrences" /> stored for the document when it covers all of them
    /// </summary>
    /// <param name="doc">The PDF marks are being anchored in</param>
    /// <param name="anchors">The anchors the flow actions ask for</param>
    /// <returns>
    ///     The anchors mapped to where they were found; an anchor that is not in the document may have no entry
    /// </returns>
    private async Task<Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>>> findOccurrencesAsync(Document doc,
        IEnumerable<PdfTextAnchor> anchors)
    {
        // The anchors are materialized once because they are enumerated both by the coverage check
        // and by the finder.
        var requested = anchors.ToList();
        // The stored result is used only when it holds an entry for every requested anchor.
        // Anchors with empty normalized text are left out of that check, so they alone never force
        // the PDF to be read again.
        if (occurrencesByStorageId.TryGetValue(doc.FileStorageId, out var remembered) &&
            requested.All(a => string.IsNullOrEmpty(a.NormalizedText) || remembered.ContainsKey(a)))
        {
            return remembered;
        }

        // The working file is disposed when the method returns, after the stream opened from it
        // has been disposed.
        await using var working =
            await this.blobStorage.OpenWorkingFileAsync(BlobStorageFolders.Documents, doc.FileStorageId);
        try
        {
            using var stream = working.OpenRead();
            // An unreadable document yields an empty map, so every anchor counts as not found.
            // Such anchors fail the request unless they are marked to be ignored when not present.
            return PdfTextAnchorFinder.Find(stream, requested);
        }
        catch (Exception ex)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(this.logger, ex,
                "Could not read the text layer of document {DocumentId} to find anchored marks", doc.Id);
            return new Dictionary<PdfTextAnchor, List<PdfTextAnchorOccurrence>>();
        }
    }

    /// <summary>
    ///     Orders items in document order: by page, then by vertical position, then by horizontal position
    /// </summary>
    /// <typeparam name="T">The type of the items being ordered</typeparam>
    /// <param name="items">The items to order</param>
    /// <param name="occurrence">Where each item was found</param>
    /// <returns>The items in document order</returns>
    public static IEnumerable<T> OrderFromTheStart<T>(IEnumerable<T> items,
        Func<T, PdfTextAnchorOccurrence> occurrence)
    {
        // Smaller TopLeftY comes first. Since a negative offset moves a mark up, this puts the
        // topmost occurrence first on each page.
        return items
            .OrderBy(i => occurrence(i).PageNumber)
            .ThenBy(i => occurrence(i).TopLeftY)
            .ThenBy(i => occurrence(i).TopLeftX);
    }

    private static PdfTextAnchor toAnchor(AnchoredDocumentMarkModel mark)
    {
        return new PdfTextAnchor(mark.AnchorText, mark.CaseSensitive);
    }

    /// <summary>
    ///     Positions an anchored mark at one of the occurrences of its anchor text
    /// </summary>
    /// <param name="occurrence">Where the anchor text was found in the document</param>
    /// <param name="anchoredMark">The mark the flow creator asked for</param>
    /// <param name="uploadId">
    ///     The upload the resolved mark is attached to (see
    ///     <see cref="AddAnchoredMarksAsync{T}" />), or null for none
    /// </param>
    /// <returns>A <see cref="PrePositionedDocumentMarkModel" /> ready to fill the flow action with</returns>
    private PrePositionedDocumentMarkModel toPrePositionedMark(PdfTextAnchorOccurrence occurrence,
        AnchoredDocumentMarkModel anchoredMark, string uploadId)
    {
        var (markWidth, markHeight) = getMarkSize(anchoredMark);

        return new PrePositionedDocumentMarkModel()
        {
            Type = anchoredMark.Type,
            PageNumber = occurrence.PageNumber,

            // "offsetX" / "offsetY" are relative to the anchor: negative values move the mark left and / or up. The
            // final position is kept inside the page
            TopLeftX = keepInsidePage(occurrence.TopLeftX + anchoredMark.OffsetX, occurrence.PageWidth - markWidth),
            TopLeftY = keepInsidePage(occurrence.TopLeftY + anchoredMark.OffsetY, occurrence.PageHeight - markHeight),

            Width = anchoredMark.Width,
            Height = anchoredMark.Height,
            UploadId = uploadId
        };
    }

    /// <summary>
    ///     How big the resolved mark ends up, falling back to the deployment's default signature or initials size for
    ///     what the mark omits
    /// </summary>
    /// <param name="anchoredMark">The mark the flow creator asked for</param>
    /// <returns>The mark size, falling back to the deployment defaults for what the mark omits</returns>
    private (double Width, double Height) getMarkSize(AnchoredDocumentMarkModel anchoredMark)
    {
        // Every mark type other than initials takes the signature size.
        var (defaultWidth, defaultHeight) = anchoredMark.Type == DocumentMarkType.Initials
            ? (visualRepresentationConfig.SignatureInitialsWidthPagePoints,
                visualRepresentationConfig.SignatureInitialsHeightPagePoints)
            : (visualRepresentationConfig.SignatureWidthPagePoints, visualRepresentationConfig.SignatureHeightPagePoints);

        // A width or height of 0 means the mark leaves it to the deployment default. Any other
        // value, including a negative one, is kept as it is.
        return (anchoredMark.Width == 0 ? defaultWidth : anchoredMark.Width,
            anchoredMark.Height == 0 ? defaultHeight : anchoredMark.Height);
    }

    private static double keepInsidePage(double position, double lastPosition)
    {
        // The position is clamped between 0 and the last position where the whole mark still fits.
        // With a page 595 wide and a mark 100 wide, an X of 600 becomes 495, and an X of -5
        // becomes 0. When the mark is wider than the page, the upper bound drops to 0 as well, so
        // the mark starts at the page edge.
        return Math.Min(Math.Max(position, 0), Math.Max(lastPosition, 0));
    }

    /// <summary>
    ///     The anchor tags found in an uploaded PDF and how many pages it has
    /// </summary>
    /// <param name="Anchors">Every anchor tag found in the uploaded PDF, in document order</param>
    /// <param name="PageCount">How many pages the PDF has</param>
    public record UploadAnchors(List<UploadAnchorModel> Anchors, int PageCount);
}
