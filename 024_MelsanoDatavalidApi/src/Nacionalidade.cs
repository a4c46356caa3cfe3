using Newtonsoft.Json;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Nacionalidade do titular na CNH
    /// </summary>
    public enum Nacionalidade
    {
        /// <summary>
        /// The numbers 1 to 4 match NacionalidadeV5, so a cast between the two keeps the meaning.
        /// </summary>
        Brasileiro = 1,
        BrasileiroNaturalizado = 2,
        Estrangeiro = 3,
        BrasileiroNascinoNoExterior = 4
    }
}
