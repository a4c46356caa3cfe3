/*
 * Extends OrderSummary with the order's DocumentModel list, so it carries every summary field too.
 */
using Melsano.AmpliaReg.Api.Document;
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Order
{
    public class OrderModel : OrderSummary
    {
        /// <summary>
        /// Documentos da Order
        /// </summary>
        public List<DocumentModel> Documents { get; set; }
    }
}
