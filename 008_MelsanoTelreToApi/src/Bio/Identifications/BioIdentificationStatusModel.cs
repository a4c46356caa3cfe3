/*
 * Deferrable status wrapping a BioIdentificationResponse, keyed by its identification id.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.Identifications
{
    public class BioIdentificationStatusModel : DeferrableOperationStatus<BioIdentificationResponse>
    {
        public Guid IdentificationId { get; set; }
    }
}
