/*
 * Wire text is "F" or "M"; numbering starts at 1, so 0 names nothing.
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
