/*
 * Paginated search parameters extended with an order filter type and a StartConfirmation flag.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class OrderConfirmationListParams : PaginatedSearchParams {
        public OrderFilterTypes Type { get; set; }
        public bool StartConfirmation { get; set; }
    }
}
