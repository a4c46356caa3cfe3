namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    /// <summary>
    /// Names of the mother and father. Either may be left null.
    /// </summary>
    public class Filiacao
    {
        /// <summary>
        /// Nome da Mãe
        /// </summary>
        public string NomeMae { get; set; }
        /// <summary>
        /// Nome do Pai
        /// </summary>
        public string NomePai { get; set; }
    }
}
