/*
 * Lists the KMIP key role type codes as unsigned values. The standard roles run from 0x01 to 0x15
 * without gaps, and the DUKPT roles, from 0x80000001 upward, lie in the extension range.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Key role types, used for legacy hsm keys
/// </summary>
public enum KmipKeyRoleTypes : uint
{
    BDK = 0x00000001,

    CVK = 0x00000002,

    DEK = 0x00000003,

    MKAC = 0x00000004,

    MKSMC = 0x00000005,

    MKSMI = 0x00000006,

    MKDAC = 0x00000007,

    MKDN = 0x00000008,

    MKCP = 0x00000009,

    MKOTH = 0x0000000A,

    KEK = 0x0000000B,

    MAC16609 = 0x0000000C,

    MAC97971 = 0x0000000D,

    MAC97972 = 0x0000000E,

    MAC97973 = 0x0000000F,

    MAC97974 = 0x00000010,

    MAC97975 = 0x00000011,

    ZPK = 0x00000012,

    PVKIBM = 0x00000013,

    PVKPVV = 0x00000014,

    PVKOTH = 0x00000015,

    /// <summary>
    /// From here on, members need the uint base type, since values from 0x80000001 upward exceed
    /// the int range.
    /// </summary>
    DUKPT_PIN = 0x80000001,

    DUKPT_DEK = 0x80000002,

    DUKPT_DEK_RESP = 0x80000003,

    DUKPT_MAC = 0x80000004,

    DUKPT_MAC_RESP = 0x80000005,

    DUKPT_IPEK = 0x80000006
}
