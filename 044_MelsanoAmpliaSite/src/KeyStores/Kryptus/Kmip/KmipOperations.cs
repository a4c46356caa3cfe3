/*
 * Lists the KMIP operation codes as unsigned values. It mixes standard operations below 0x30 with
 * extension operations at 0x80000000 and above, and the members are not declared in numeric order.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of supported operations
/// </summary>
public enum KmipOperations : uint
{
    /// <summary>
    /// Declared first but coded 0x80000018, so declaration order gives no hint of numeric order.
    /// </summary>
    ChangePassword = 0x80000018,

    Create = 0x00000001,

    CreateKeyPair = 0x00000002,

    CreateUser = 0x80000012,

    GetSessionCredential = 0x8000003E,

    Get = 0x0000000A,

    GetRequesterInfo = 0x80000056,

    SetSessionTimeout = 0x8000005B,

    GetSessionTimeout = 0x8000005C,

    Sign = 0x00000021,

    GetAttributes = 0x0000000B,

    GetAttributeList = 0x0000000C,

    ModifyAttribute = 0x0000000E,

    Activate = 0x00000012,

    DeleteUser = 0x0000002E,

    Encrypt = 0x0000001F,

    Decrypt = 0x00000020,

    Register = 0x00000003

}
