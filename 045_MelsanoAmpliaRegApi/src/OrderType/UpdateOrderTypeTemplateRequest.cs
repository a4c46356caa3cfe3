/*
 * Nullable TemplateId lets a request set or clear an order type's template.
 */
using System;

namespace Melsano.AmpliaReg.Api.OrderType
{
    public class UpdateOrderTypeTemplateRequest
    {
        public Guid? TemplateId { get; set; }
    }
}
