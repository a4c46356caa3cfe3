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
        // Names the site (006) reads the lists under; SafSyncJob stores them under the names above.
        [Code("AUT")] AR = Autoridades,
        [Code("COD")] Codename = Codinomes,
        [Code("DIL")] Diligence = Diligencias,
        [Code("DOC")] DocumentType = TiposDeDocumentos,
        [Code("DOC")] IdentityDocType = TiposDeDocumentos,
        [Code("ORG")] IssuingAuthority = OrgaosEmissores,
    }
}
