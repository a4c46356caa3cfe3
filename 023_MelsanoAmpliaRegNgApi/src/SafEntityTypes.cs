using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Three-letter codes, numbered from 1; default 0 names no entity type.
    /// </summary>
    public enum SafEntityTypes
    {
        [Code("AUT")]
        Autoridades = 1,
        [Code("DOC")]
        TiposDeDocumentos = 2,
        [Code("COD")]
        Codinomes = 3,
        [Code("DIL")]
        Diligencias = 4,
        [Code("ORG")]
        OrgaosEmissores = 5,
    }
}
