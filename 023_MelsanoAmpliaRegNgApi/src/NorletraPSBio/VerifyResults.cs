/*
 * Verification outcomes. The three originals map to wire names such as "NO MATCH", while the
 * site's results are plain members 4 to 8 with no wire name.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum VerifyResults
    {
        [EnumMember(Value = "MATCH")]
        Match = 1,
        [EnumMember(Value = "NO MATCH")]
        NoMatch,
        [EnumMember(Value = "NOT_APPLICABLE")]
        NotApplicable,
        // Members the site (006) uses.
        Erro_Criticidade_Alta = 4,
        Erro_Criticidade_Baixa = 5,
        Identificado = 6,
        Identificado_Com_Recadastro_Altertado = 7,
        NegadoPorSuspeitaDeFraude = 8,
    }
}
