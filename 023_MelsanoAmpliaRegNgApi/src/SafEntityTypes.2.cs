/*
 * Entity kinds tagged with three-letter codes through the imported Code attribute, valued 1 to 5.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    public enum SafEntityTypes
    {
        [Code("AUT")]
        Autoridades = 1,
        [Code("DOC")]
        TiposDeDocumentos,
        [Code("COD")]
        Codinomes,
        [Code("DIL")]
        Diligencias,
        [Code("ORG")]
        OrgaosEmissores
    }
}
