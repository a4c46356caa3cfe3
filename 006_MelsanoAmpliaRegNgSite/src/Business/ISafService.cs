/*
 * Declares the operations on SAF occurrences. An occurrence is loaded by id, and its face images,
 * attachments, synced response and view model are then read from that loaded instance. Listings
 * and reports are scoped to an order. Each paged list method has a matching query method over the
 * same search parameters. Search blobs are built and stored for an order.
 */
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.SafClient;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Site.Business;

public interface ISafService
{
        public Task<SafOccurrence> GetRequiredAsync(
        Guid id);

    /// <summary>
    /// The index selects one of the occurrence's face images. The tuple carries the bytes together
    /// with the file name and content type used to serve them.
    /// </summary>
    public Task<(byte[] Content, string FileName, string ContentType)> GetFaceBiometricsAsync(
        SafOccurrence occurrence,
        int index);

    public Task<(byte[] Content, string FileName, string ContentType)> GetAttachmentAsync(
        SafOccurrence occurrence,
        int index);

    public Task<TRespostaSincronizaOcorrencia> GetResponseAsync(
        SafOccurrence occurrence);

    public Task<SafOccurrenceModel> GetModelAsync(
        SafOccurrence occurrence);

    public Task<PaginatedSearchResponse<SafOccurrenceSummary>> ListPaginatedAsync(
            SafListPaginatedSearchParams searchParams,
            Order order);

    public Task<PaginatedSearchResponse<SafOccurrenceSummary>> ValidationListPaginatedAsync(
            ValidationSafListPaginatedSearchParams searchParams,
            Order order);

    public Task UpdateTopAsync(
        SafOccurrence occurrence,
        SafUpdateTopRequest request);

    public Task GenerateReportByOrderDataAsync(
        Stream outStream,
        Order order);

    public Task GenerateReportByQueryAsync(
    Stream outStream,
    Order order);

    public IQueryable<SafOccurrence> GetQuery(
        SafListPaginatedSearchParams searchParams,
        Order order);

    public IQueryable<SafOccurrence> ValidationGetQuery(
    ValidationSafListPaginatedSearchParams searchParams,
    Order order);

    /// <summary>
    /// Returns the Guid of the stored blob. The query variant also takes the feature ids and the
    /// requesting user.
    /// </summary>
    public Task<Guid> CreateAndStoreSafSearchByOrderDataBlobAsync(
        Order order,
        int matches);

    public Task<Guid> CreateAndStoreSafSearchByQueryBlobAsync(
    Order order,
    List<Guid> features,
    int matches,
    User user);
}
