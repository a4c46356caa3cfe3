/*
 * Response returning an order's Guid and number, plus video identification and pre-validation link
 * data.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class OrderCreateResponse
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public OrderCreateVideoIdentificationResponse VideoIdentification { get; set; }
        public PreValidationLinkResponse PreValidation { get; set; }
    }
}
