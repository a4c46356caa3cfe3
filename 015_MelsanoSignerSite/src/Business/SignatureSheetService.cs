using Element = iTextSharp.text.Element;
using iTextSharp.text.pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// The signature sheet of a PDF document whose automatic signature positioning is SignatureSheet: a page
/// appended after the document's own pages (on its first signature) holding one signature slot per signing
/// action, in the order of the flow. Signers beyond the sheet's slots are drawn as the footnote visual
/// representation, on the sheet's last page.
/// </summary>
public class SignatureSheetService
{
    /// <summary>
    /// The sheet's pages and slots (millimeters, from the page's top left): two columns of five slots.
    /// </summary>
    public const int SheetPageCount = 1;
    private const int Columns = 2, Rows = 5;
    private const double SlotWidth = 85, SlotHeight = 40, FirstSlotLeft = 15, ColumnStep = 95, FirstSlotTop = 40, RowStep = 50;

    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly SubscriptionService subscriptionService;
    private readonly ExceptionBuilder exception;
    private readonly Dictionary<string, int> pageCounts = new();

    public SignatureSheetService(AppDbContext dbContext, BlobStorage blobStorage, SubscriptionService subscriptionService, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.subscriptionService = subscriptionService;
        this.exception = exception;
    }

    /// <summary>
    /// The page on which the signature sheet's footnote is stamped: the sheet's last page, or null
    /// when the document has no sheet.
    /// </summary>
    public static int? FootnotePage(int? sheetFirstPage, int? sheetPageCount)
        => sheetFirstPage is int first && sheetPageCount is int count && count > 0 ? first + count - 1 : null;

    public static int? FirstSheetPage(Document doc) => doc.SignatureSheetFirstPage;

    /// <summary>
    /// Whether a page number falls on the document's sheet.
    /// </summary>
    public static bool IsOnSheet(Document doc, int? pageNumber)
        => doc.SignatureSheetFirstPage is int first && pageNumber is int page && page >= first;

    /// <summary>
    /// The pages the file to be signed has once the sheet is appended.
    /// </summary>
    public static int PagesIncludingSheet(Document doc, int numberOfPages)
        => doc.SignatureSheetFirstPage is int first && numberOfPages < first ? numberOfPages + (doc.SignatureSheetPageCount ?? 0) : numberOfPages;

    /// <summary>
    /// Keeps the page count of a file stored in this request, so the sheet is placed without reading it again.
    /// </summary>
    public void RememberPageCount(string fileStorageId, int pageCount) => pageCounts[fileStorageId] = pageCount;

    /// <summary>
    /// The file with the document's sheet appended (blank pages of its last page's size, titled), when the
    /// document has one and the file does not carry it yet; else the same file.
    /// </summary>
    public MemoryStream AppendTo(MemoryStream file, Document doc)
    {
        if (doc.SignatureSheetFirstPage is not int first || doc.SignatureSheetPageCount is not int count)
            return file;

        var reader = new PdfReader(file.ToArray());
        var pages = reader.NumberOfPages;
        if (pages >= first)
        {
            file.Position = 0;
            return file;
        }

        var output = new MemoryStream();
        var stamper = new PdfStamper(reader, output);
        var size = reader.GetPageSize(pages);
        var font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false);
        for (var i = 1; i <= count; i++)
        {
            stamper.InsertPage(pages + i, size);
            var content = stamper.GetOverContent(pages + i);
            content.BeginText();
            content.SetFontAndSize(font, 14);
            content.ShowTextAligned(Element.ALIGN_CENTER, "Signatures", size.Width / 2, size.Height - 60, 0);
            content.EndText();
        }
        stamper.Close();
        reader.Close();
        return new MemoryStream(output.ToArray());
    }

    /// <summary>
    /// After the first signature the sheet is part of the signed file: its page count is the signed file's.
    /// </summary>
    public Task FreezeAsync(Document doc, Stream signedFile)
    {
        if (doc.SignatureSheetFirstPage is int first)
        {
            signedFile.Position = 0;
            var reader = new PdfReader(new IndisposableStream<Stream>(signedFile), forceRead: false);
            doc.SignatureSheetPageCount = reader.NumberOfPages - first + 1;
            reader.Close();
            signedFile.Position = 0;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// A document's pre-positioned marks must be on pages its file has.
    /// </summary>
    public async Task ValidatePrePositionedPagesAsync(Document doc)
    {
        var marks = await marksOfAsync(doc);
        if (!marks.Any(m => m.IsPrePositioned && !m.IsAutoPositioned && m.PageNumber > 0))
            return;
        var pageCount = await pageCountAsync(doc);
        var outside = marks.FirstOrDefault(m => m.IsPrePositioned && !m.IsAutoPositioned && m.PageNumber > pageCount);
        if (outside != null)
            throw exception.Api(ErrorCodes.InvalidDocumentMarkPosition, new { outside.PageNumber, PageCount = pageCount });
    }

    /// <summary>
    /// No mark placed by the document's participants may fall on the sheet the document has (or is to have).
    /// </summary>
    public async Task ValidatePrePositioningAsync(Document doc, Subscription subscription)
    {
        if (!takesSheet(doc, subscription))
            return;
        var firstSheetPage = await pageCountAsync(doc) + 1;
        refuseMarksFrom(await marksOfAsync(doc), firstSheetPage, firstSheetPage);
    }

    /// <summary>
    /// The footnote page (the sheet's last) carries only the sheet's slots and the footnote: no other mark.
    /// </summary>
    public async Task ValidateMarksTheFootnoteCannotCarryAsync(Document doc, Subscription subscription)
    {
        if (FootnotePage(doc.SignatureSheetFirstPage, doc.SignatureSheetPageCount) is int footnotePage)
            refuseMarksFrom((await marksOfAsync(doc)).Where(m => m.PageNumber == footnotePage), footnotePage, doc.SignatureSheetFirstPage!.Value);
    }

    /// <summary>
    /// Gives a new document (or a new version's file) its sheet, after the file's pages, and its slots, where its
    /// positioning mode takes a sheet.
    /// </summary>
    public async Task ApplyAsync(Document doc, Subscription subscription) => await refreshAsync(doc, subscription, afterTheFile: true);

    /// <summary>
    /// Follows a change of the document's positioning mode: the sheet and slots are given or taken away.
    /// </summary>
    public async Task ReconcileAsync(Document doc, Subscription subscription) => await RefreshAsync(doc, subscription);

    /// <summary>
    /// Places the sheet and one slot per signing action again (after the flow or the positioning changed).
    /// </summary>
    /// <returns>The signing actions left without a slot (their signatures go to the footnote)</returns>
    public Task<List<FlowAction>> RefreshAsync(Document doc, Subscription subscription) => refreshAsync(doc, subscription, afterTheFile: false);

    private async Task<List<FlowAction>> refreshAsync(Document doc, Subscription subscription, bool afterTheFile)
    {
        foreach (var slot in (await marksOfAsync(doc)).Where(isSlot(doc)).ToList())
        {
            doc.DocumentMarks?.Remove(slot);
            doc.FlowActions.ForEach(fa => fa.DocumentMarks?.Remove(slot));
            if (dbContext.Entry(slot).State != EntityState.Detached)
                dbContext.Remove(slot);
        }

        if (afterTheFile || !takesSheet(doc, subscription))
        {
            doc.SignatureSheetFirstPage = null;
            doc.SignatureSheetPageCount = null;
            if (!takesSheet(doc, subscription))
                return new List<FlowAction>();
        }

        doc.SignatureSheetFirstPage ??= await pageCountAsync(doc) + 1;
        doc.SignatureSheetPageCount ??= SheetPageCount;

        var signing = (doc.FlowActions ?? new List<FlowAction>())
            .Where(fa => fa is Entities.Signer or SignRule)
            .OrderBy(fa => fa.Step).ThenBy(fa => fa.CreationDate)
            .ToList();
        var slots = Columns * Rows * doc.SignatureSheetPageCount.Value;
        for (var i = 0; i < Math.Min(slots, signing.Count); i++)
        {
            var onPage = i % (Columns * Rows);
            // No key set: a mark added to a stored document's action is then inserted, not taken for a stored one.
            (signing[i].DocumentMarks ??= new()).Add(new DocumentMark
            {
                Type = DocumentMarkType.Signature,
                IsPrePositioned = true,
                IsAutoPositioned = true,
                PageNumber = doc.SignatureSheetFirstPage.Value + i / (Columns * Rows),
                TopLeftX = FirstSlotLeft + onPage % Columns * ColumnStep,
                TopLeftY = FirstSlotTop + onPage / Columns * RowStep,
                Width = SlotWidth,
                Height = SlotHeight,
                Document = doc,
                DocumentId = doc.Id,
                FlowAction = signing[i],
                FlowActionId = signing[i].Id,
            });
        }
        return signing.Skip(slots).ToList();
    }

    private bool takesSheet(Document doc, Subscription subscription)
        => doc.MimeType == "application/pdf" && !doc.ForceCadesSignature
           && subscriptionService.CheckAutomaticSignaturePositioning(subscription, doc.AutomaticSignaturePositioning) == AutomaticSignaturePositioningModes.SignatureSheet;

    private static Func<DocumentMark, bool> isSlot(Document doc)
        => m => m.IsAutoPositioned && m.Type == DocumentMarkType.Signature && IsOnSheet(doc, m.PageNumber);

    private void refuseMarksFrom(IEnumerable<DocumentMark> marks, int fromPage, int firstSheetPage)
    {
        var onSheet = marks.FirstOrDefault(m => !m.IsAutoPositioned && m.PageNumber >= fromPage);
        if (onSheet != null)
            throw exception.Api(ErrorCodes.E0438_CannotPlaceMarkOnSignatureSheet, new { AttemptedPage = onSheet.PageNumber, LastPreSheetPage = firstSheetPage - 1 });
    }

    /// <summary>
    /// The document's marks: its own and those its flow actions hold (a new document's are only there).
    /// </summary>
    private async Task<List<DocumentMark>> marksOfAsync(Document doc)
    {
        doc.DocumentMarks ??= await dbContext.DocumentMarks.Where(m => m.DocumentId == doc.Id).ToListAsync();
        return doc.DocumentMarks.Union(doc.FlowActions.SelectMany(fa => fa.DocumentMarks ?? new())).ToList();
    }

    private async Task<int> pageCountAsync(Document doc)
    {
        if (!pageCounts.TryGetValue(doc.FileStorageId, out var count))
        {
            var reader = new PdfReader(await blobStorage.GetAsync(BlobStorageFolders.Documents, doc.FileStorageId));
            pageCounts[doc.FileStorageId] = count = reader.NumberOfPages;
            reader.Close();
        }
        return count;
    }
}
