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
        // Members the site (006) uses.
        [Code("AR")] AR = 6,
        [Code("CO")] Codename = 7,
        [Code("DI")] Diligence = 8,
        [Code("DT")] DocumentType = 9,
        [Code("IDT")] IdentityDocType = 10,
        [Code("IA")] IssuingAuthority = 11,
    }
}
