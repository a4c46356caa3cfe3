/*
 * Names the numeric KMIP message tags and the numbers for user types and wrapping methods. Tag
 * values whose middle byte is 0x42 are standard KMIP tags. Those with 0x54 fall in the range KMIP
 * reserves for extension tags. Every value is fixed explicitly, so none depends on declaration
 * order.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip {
    /// <summary>
    /// Each member packs a three-byte KMIP tag into an int, so the top byte is always zero; for
    /// example UniqueIdentifier is 0x00420094, tag bytes 42 00 94.
    /// </summary>
    public enum KmipTags
    {
        ActiveStatus = 0x005400DE,
        Attribute = 0x00420008,
        AttributeIndex = 0x00420009,
        AttributeName = 0x0042000A,
        AttributeValue = 0x0042000B,
        Authentication = 0x0042000C,
        BatchCount = 0x0042000D,
        BatchItem = 0x0042000F,
        BlockCipherMode = 0x00420011,
        CommonTemplateAttribute = 0x0042001F,
        CounterLength = 0x004200D0,
        Credential = 0x00420023,
        CredentialType = 0x00420024,
        CredentialValue = 0x00420025,
        CryptographicAlgorithm = 0x00420028,
        CryptographicLength = 0x0042002A,
        CryptographicParameters = 0x0042002B,
        Data = 0x004200C2,
        DigestedData = 0x00420107,
        DigitalSignatureAlgorithm = 0x004200AE,
        EncodingOption = 0x004200A3,
        EncryptionKeyInformation = 0x00420036,
        EnforceOTP = 0x0054008F,
        FinalIndicator = 0x004200D8,
        FixedFieldLength = 0x004200CF,
        HashingAlgorithm = 0x00420038,
        InitialCounterValue = 0x004200D1,
        InvocationFieldLength = 0x004200D2,
        IVCounterNonce = 0x0042003D,
        IVLength = 0x004200CD,
        KeyBlock = 0x00420040,
        KeyCompressionType = 0x00420041,
        KeyFormatType = 0x00420042,
        KeyMaterial = 0x00420043,
        KeyRoleType = 0x00420083,
        KeyValue = 0x00420045,
        KeyWrappingSpecification = 0x00420047,
        KeyWrapType = 0x004200F8,
        MACSignatureKeyInformation = 0x0042004E,
        MaskGenerator = 0x00420101,
        MaskGeneratorHashingAlgorithm = 0x00420102,
        Modulus = 0x00420052,
        Name = 0x00420053,
        NameType = 0x00420054,
        NameValue = 0x00420055,
        NewPassword = 0x00540036,
        ObjectType = 0x00420057,
        OldPassword = 0x00540035,
        Operation = 0x0042005C,
        PaddingMethod = 0x0042005F,
        Password = 0x004200A1,
        PIN = 0x00540029,
        PrivateKeyTemplateAttribute = 0x00420065,
        PrivateKeyUniqueIdentifier = 0x00420066,
        ProtocolVersion = 0x00420069,
        ProtocolVersionMajor = 0x0042006A,
        ProtocolVersionMinor = 0x0042006B,
        PSource = 0x00420103,
        PublicExponent = 0x0042006C,
        PublicKey = 0x0042006D,
        PublicKeyTemplateAttribute = 0x0042006E,
        PublicKeyUniqueIdentifier = 0x0042006F,
        RandomIV = 0x004200C5,
        RequesterInfo = 0x005400DD,
        RequestHeader = 0x00420077,
        RequestMessage = 0x00420078,
        RequestPayload = 0x00420079,
        ResponseHeader = 0x0042007A,
        ResponseMessage = 0x0042007B,
        ResponsePayload = 0x0042007C,
        ResultMessage = 0x0042007D,
        ResultReason = 0x0042007E,
        ResultStatus = 0x0042007F,
        SaltLength = 0x00420100,
        SecretData = 0x00420085,
        SecretDataType = 0x00420086,
        SessionTimeout = 0x005400EE,
        SessionToken = 0x005400B0,
        SignatureData = 0x004200C3,
        SymmetricKey = 0x0042008F,
        TagLength = 0x004200CE,
        TemplateAttribute = 0x00420091,
        TimeStamp = 0x00420092,
        UniqueIdentifier = 0x00420094,
        /// <summary>
        /// Username (0x00420099, standard) and UserName (0x00540025, extension) differ only in
        /// letter case but are distinct tags, so picking the wrong one yields a different tag
        /// value.
        /// </summary>
        Username = 0x00420099,
        UserName = 0x00540025,
        UserType = 0x00540028,
        WrappingMethod = 0x0042009E
    }

    /// <summary>
    /// Numbers are pinned explicitly, so adding or reordering members cannot shift the values of
    /// existing ones.
    /// </summary>
    public enum KmipUserTypes
    {
        VCO = 1,
        User = 2,
        PCO = 3
	}

    /// <summary>
    /// Values 1 to 5 match the KMIP Wrapping Method enumeration, where 5 stands for TR-31 key block
    /// wrapping.
    /// </summary>
    public enum KmipWrappingMethods
    {
		Encrypt = 1,
		MACSign = 2,
		EncryptThenMACSign = 3,
		MACSignThenEncrypt = 4,
		TR31 = 5
    }
}
