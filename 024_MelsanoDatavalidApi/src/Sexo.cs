/*
 * Sex as one-letter EnumMember codes, F and M, numbered from 1.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum Sexo
    {
        [EnumMember(Value = "F")]
        Feminino = 1,
        [EnumMember(Value = "M")]
        Masculino = 2
    }
}
