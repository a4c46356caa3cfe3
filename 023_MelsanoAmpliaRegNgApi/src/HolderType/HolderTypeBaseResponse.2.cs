namespace Melsano.AmpliaRegNg.Api.HolderType
{
    /// <summary>
    /// Failure responses may also name the holder type that caused the conflict.
    /// </summary>
    public class HolderTypeBaseResponse : FailableResponse<HolderTypeBaseFailures>
    {
        /// <summary>
        /// Nome do tipo de titular com o qual o tipo criado/atualizado entra em conflito.
        /// </summary>
        public string ConflictingHolderTypeName { get; set; }
    }
}
