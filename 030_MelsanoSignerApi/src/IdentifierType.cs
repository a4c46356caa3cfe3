using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    ///     Supported Identifier Types.
    /// </summary>
    public enum IdentifierType
    {
        /// <summary>
        ///     CPF - Brazillian CPF
        /// </summary>
        [Display(Name = "CPF")]
        Cpf = 0,

        /// <summary>
        ///     EcuadorCydetorId - Card ID used in Ecuador.
        /// </summary>
        [Display(Name = "EcuadorCydetorId")]
        EcuadorCydetorId = 1,

        /// <summary>
        ///     Paraguay's Cedula de Identidad.
        /// </summary>
        [Display(Name = "Paraguay Cedula de Identidad")]
        ParaguayCedulaIdentidad = 2,
        // Members the site uses that this version lacked (appended).
        EquadorCydetor
    }
}
