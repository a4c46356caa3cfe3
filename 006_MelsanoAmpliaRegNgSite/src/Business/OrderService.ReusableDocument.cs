/*
 * Picks an identification document and its validation file for reuse on an order, searching the
 * order's holder first and then the holder of the latest similar order.
 */
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Business
{
    public partial class OrderService : IOrderService
    {
        /// <summary>
        /// Yields null if neither search finds one; the order number stays null for the order's own
        /// holder's files and carries the similar order's number otherwise.
        /// </summary>
        private async Task<(HolderFile documentFile, HolderFile documentValidationFile, string orderNumber)?> SelectLatestReusableIdentificationDocumentAsync(Order order)
        {
            var identificationDocuments = await holderRepository
                .SelectFilesByTypeAsync(order.HolderId, HolderFileTypes.IdentificationDocument);

            var latestReusableDocument = findReusableIdentificationDocument(identificationDocuments);

            if (latestReusableDocument.HasValue)
            {
                return (latestReusableDocument.Value.Item1, latestReusableDocument.Value.Item2, null);
            }

            // Reads only number and holder id from the first row, not the whole order.
            var similar = await getLatestSimilarQuery(getLatestSimilarDocumentsOrderBaseQuery(order, false), order)
                .Select(o => new { o.Number, o.HolderId })
                .FirstOrDefaultAsync();

            if (similar is null)
            {
                return null;
            }

            var similarDocuments = await holderRepository
                .SelectFilesByTypeAsync(similar.HolderId, HolderFileTypes.IdentificationDocument);

            // Same selection rule as for the order's own files.
            latestReusableDocument = findReusableIdentificationDocument(similarDocuments);

            if (!latestReusableDocument.HasValue)
            {
                return null;
            }

            return (latestReusableDocument.Value.Item1, latestReusableDocument.Value.Item2, similar.Number);
        }
    }
}
