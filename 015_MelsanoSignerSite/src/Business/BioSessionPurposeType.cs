using System.ComponentModel;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// What an electronic signature's bio session captures, as the signing page is told it.
/// </summary>
public enum BioSessionPurposeType
{
    [Description("SELFIE")]
    SELFIE,
    [Description("DOCUMENT")]
    DOCUMENT,
}

/// <summary>
/// On which device a bio session has to run (an identification document is captured with a phone).
/// </summary>
public enum BioSessionDeviceRestrictionType
{
    [Description("CELLPHONE")]
    CELLPHONE,
}

public static class EnumDescriptionExtensions
{
    /// <summary>
    /// The member's [Description] text, or its name when it has none.
    /// </summary>
    public static string ToDescriptionString<T>(this T value) where T : struct, Enum
        => typeof(T).GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false) is [DescriptionAttribute attribute, ..]
            ? attribute.Description
            : value.ToString();
}
