namespace Melsano.Signer.Api
{
    /// <summary>
    /// Status of a document (members as the site uses them).
    /// </summary>
    public enum DocumentStatus
    {
        [Melsano.DataAnnotations.Code("INP")]
        InProgress,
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
        /// <summary>
        /// Another name of Refused (a refusal sets Refused; the refusal lookup reads Rejected).
        /// </summary>
        [Melsano.DataAnnotations.Code("RFS")]
        Rejected = Refused,
        [Melsano.DataAnnotations.Code("EFL")]
        EndingFlow = 9,
        [Melsano.DataAnnotations.Code("CCL")]
        Concluded,
        [Melsano.DataAnnotations.Code("WSG")]
        WaitingSigners,
        [Melsano.DataAnnotations.Code("WAI")]
        Waiting,
        [Melsano.DataAnnotations.Code("DFP")]
        DefinitionPending,
        /// <summary>
        /// Another name of Concluded (the flow concludes documents as Concluded; IsConcluded and the readers name it Completed).
        /// </summary>
        [Melsano.DataAnnotations.Code("CCL")]
        Completed = Concluded,
        /// <summary>
        /// Other names of InProgress, a document in its flow (set under DRAFT, Draft and InProgress, read under the others).
        /// </summary>
        [Melsano.DataAnnotations.Code("INP")]
        NotStarted = InProgress,
        [Melsano.DataAnnotations.Code("INP")]
        Opened = InProgress,
        [Melsano.DataAnnotations.Code("INP")]
        Draft = InProgress,
        [Melsano.DataAnnotations.Code("INP")]
        Pending = InProgress,
        [Melsano.DataAnnotations.Code("INP")]
        DRAFT = InProgress,
        [Melsano.DataAnnotations.Code("INP")]
        Running = InProgress,
        [Melsano.DataAnnotations.Code("INP")]
        WaitingSignatures = InProgress,
        [Melsano.DataAnnotations.Code("INP")]
        IN_PROGRESS = InProgress,
        /// <summary>
        /// Another name of Paused.
        /// </summary>
        [Melsano.DataAnnotations.Code("PSD")]
        PAUSED = Paused
    }
}
