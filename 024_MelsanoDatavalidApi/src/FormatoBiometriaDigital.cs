/*
 * Fingerprint image formats numbered from 1. No converter is attached here, so the EnumMember
 * texts apply only where a string enum converter is used.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Formatos disponíveis para biometrias digitais
    /// </summary>
    public enum FormatoBiometriaDigital
    {
        [EnumMember(Value = "PNG")]
        Png = 1,
        [EnumMember(Value = "JPG")]
        Jpg = 2,
        [EnumMember(Value = "WSQ")]
        Wsq = 3

    }
}
