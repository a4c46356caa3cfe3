/*
 * Dashboard view of one Datavalid check: the Cpf string, processed and timed-out flags, face
 * biometrics availability and similarity, transaction and prepared image ids, violations text and
 * any HTTP error code.
 */
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class DatavalidSessionModel
    {
        public Guid Id { get; set; }
        public string Cpf { get; set; }
        public bool Processed { get; set; }
        public bool TimedOut { get; set; }
        public bool? FaceBiometricsAvailable { get; set; }
        public float? FaceBiometricsSimilarity { get; set; }
        public Guid? TransactionId { get; set; }
        public Guid? PreparedImageId { get; set; }
        public string Violations { get; set; }
        public int? HttpErrorCode { get; set; }
    }
}
