/*
 * Request for expert review of the document validation with this id.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class RequireExpertReviewValidationRequest
    {
        public Guid DocumentValidationId { get; set; }
    }
}
