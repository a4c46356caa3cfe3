/*
 * Wire text is the lower-case EnumMember phrase with spaces and accents, so only a serializer that
 * honors EnumMember, such as Newtonsoft's StringEnumConverter, maps it to a member; values run 1–8
 * and 0 names nothing.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum SituacaoCpf
    {
        [EnumMember(Value = "regular")]
        Regular = 1,

        [EnumMember(Value = "cancelada por encerramento de espólio")]
        CanceladaEncerramentoEspolio = 2,

        [EnumMember(Value = "suspensa")]
        Suspensa = 3,

        [EnumMember(Value = "cancelada por óbito sem espólio")]
        CanceladaObitoSemEspolio = 4,

        [EnumMember(Value = "pendente de regularização")]
        PendenteRegularizacao = 5,

        [EnumMember(Value = "cancelada por multiplicidade")]
        CanceladaMultiplicidade = 6,

        [EnumMember(Value = "nula")]
        Nula = 7,

        [EnumMember(Value = "cancelada de oficio")]
        CanceladaOficio = 8,
    }
}
