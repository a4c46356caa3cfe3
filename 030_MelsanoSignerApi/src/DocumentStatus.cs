namespace Melsano.Signer.Api
{
    /// <summary>
    /// Status of a document (members as the site uses them).
    /// </summary>
    public enum DocumentStatus
    {
        [Melsano.DataAnnotations.Code("NST")]
        NotStarted,
        [Melsano.DataAnnotations.Code("OPN")]
        Opened,
        [Melsano.DataAnnotations.Code("PSD")]
        Paused,
        [Melsano.DataAnnotations.Code("RFS")]
        Refused,
        [Melsano.DataAnnotations.Code("CRT")]
        Created,
        [Melsano.DataAnnotations.Code("CNC")]
        Canceled,
        [Melsano.DataAnnotations.Code("SRG")]
        Surrogated,
        [Melsano.DataAnnotations.Code("EXP")]
        Expired,
        [Melsano.DataAnnotations.Code("PRC")]
        Processing,
        [Melsano.DataAnnotations.Code("RJT")]
        Rejected,
        [Melsano.DataAnnotations.Code("EFL")]
        EndingFlow,
        [Melsano.DataAnnotations.Code("CCL")]
        Concluded,
        [Melsano.DataAnnotations.Code("INP")]
        InProgress,
        [Melsano.DataAnnotations.Code("WSG")]
        WaitingSigners,
        [Melsano.DataAnnotations.Code("DRF")]
        Draft,
        [Melsano.DataAnnotations.Code("PND")]
        Pending,
        [Melsano.DataAnnotations.Code("DRU")]
        DRAFT,
        [Melsano.DataAnnotations.Code("WAI")]
        Waiting,
        [Melsano.DataAnnotations.Code("RUN")]
        Running,
        [Melsano.DataAnnotations.Code("WST")]
        WaitingSignatures,
        [Melsano.DataAnnotations.Code("DFP")]
        DefinitionPending,
        [Melsano.DataAnnotations.Code("IPU")]
        IN_PROGRESS,
        [Melsano.DataAnnotations.Code("PSU")]
        PAUSED,
        /// <summary>
        /// Another name of Concluded (the flow concludes documents as Concluded; IsConcluded and the readers name it Completed).
        /// </summary>
        [Melsano.DataAnnotations.Code("CCL")]
        Completed = Concluded
    }
}
