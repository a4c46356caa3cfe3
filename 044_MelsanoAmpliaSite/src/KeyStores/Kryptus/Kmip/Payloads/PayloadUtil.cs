/*
 * Builds request payload objects for the KMIP operations this key store uses, filling each with
 * the attributes and parameters that operation takes. It also defines the two Register request
 * payloads and the parser for the Register response. Builders only assemble objects; serialization
 * happens later through each payload's Value list, which fixes the field order. Key and object
 * names are always sent as Name attributes of type UninterpretedTextString. Response parsing picks
 * the batch item for the expected operation and reads required fields from its payload.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.StructureObjects;
using Melsano.Spa.Engine;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Payloads;

public static class PayloadUtil
{
    /// <summary>
    /// Takes no arguments and sets nothing on the new payload.
    /// </summary>
    public static GetRequesterInfoRequestPayload BuildGetRequesterInfoRequestPayload() => new();

    /// <summary>
    /// Algorithm and length go into the common template attributes so both keys of the pair share
    /// them, while each key gets its own Name and usage mask; length is passed on as given, with no
    /// range check here.
    /// </summary>
    public static CreateKeyPairRequestPayload BuildCreateKeyPairRequestPayload(
        string privateKeyName,
        string publicKeyName,
        KmipCryptographicUsageMasks privateKeyUsageMask,
        KmipCryptographicUsageMasks publicKeyUsageMask,
        KmipCryptographicAlgorithms algorithm,
        int length)
    {
        var payload = new CreateKeyPairRequestPayload();

        payload.CommonTemplateAttributes.AddRange(new List<KmipAttribute>
        {
            AttributeUtil.CreateCryptographicAlgorithmAttribute(algorithm),
            AttributeUtil.CreateCryptographicLengthAttribute(length)
        });

        payload.PrivateKeyTemplateAttributes.AddRange(new List<KmipAttribute>
        {
            AttributeUtil.CreateNameAttribute(privateKeyName, KmipNameTypes.UninterpretedTextString),
            AttributeUtil.CreateCryptographicUsageMaskAttribute(privateKeyUsageMask)
        });

        payload.PublicKeyTemplateAttributes.AddRange(new List<KmipAttribute>
        {
            AttributeUtil.CreateNameAttribute(publicKeyName, KmipNameTypes.UninterpretedTextString),
            AttributeUtil.CreateCryptographicUsageMaskAttribute(publicKeyUsageMask)
        });

        return payload;
    }

    public static CreateRequestPayload BuildCreateKeyRequestPayload(
        string keyName,
        KmipCryptographicUsageMasks keyUsageMask,
        KmipCryptographicAlgorithms algorithm,
        int length)
    {
        // The object type is fixed to SymmetricKey, and all four attributes go into a single
        // template list because only one key is made.
        var payload = new CreateRequestPayload
        {
            ObjectType = KmipObjectTypes.SymmetricKey
        };

        payload.TemplateAttributes.AddRange(new List<KmipAttribute>
        {
            AttributeUtil.CreateCryptographicAlgorithmAttribute(algorithm),
            AttributeUtil.CreateCryptographicLengthAttribute(length),
            AttributeUtil.CreateNameAttribute(keyName, KmipNameTypes.UninterpretedTextString),
            AttributeUtil.CreateCryptographicUsageMaskAttribute(keyUsageMask)
        });

        return payload;
    }

    /// <summary>
    /// The flag is copied straight to EnforceOtp, and the username is not checked here.
    /// </summary>
    public static CreateUserRequestPayload BuildCreateUserRequestPayload(string username, KmipUserTypes kmipUserType, bool enforceOtp) => new()
    {
        UserName = username,
        UserType = kmipUserType,
        EnforceOtp = enforceOtp
    };

    public static DeleteUserRequestPayload BuildDeleteUserRequestPayload(string username, KmipUserTypes kmipUserType) => new()
    {
        Username = username,
        UserType = kmipUserType
    };

    public static ChangePasswordRequestPayload BuildChangePasswordRequestPayload(string oldPassword, string newPassword) => new()
    {
        OldPassword = oldPassword,
        NewPassword = newPassword
    };

    /// <summary>
    /// Every argument may be null, including the identifier, and each is assigned as given.
    /// </summary>
    public static GetRequestPayload BuildGetRequestPayload(
        string? uniqueIdentifier,
        KmipKeyFormatTypes? keyFormatType,
        KmipKeyWrapTypes? keyWrapType = null,
        KmipKeyCompressionTypes? keyCompressionType = null,
        KeyWrappingSpecification? keyWrappingSpecification = null) => new()
    {
        UniqueIdentifier = uniqueIdentifier,
        KeyFormatType = keyFormatType,
        KeyWrapType = keyWrapType,
        KeyCompressionType = keyCompressionType,
        KeyWrappingSpecification = keyWrappingSpecification
    };

    /// <summary>
    /// Signs raw data: the bytes go into Data and no padding method is set, unlike
    /// BuildSignHashRequestPayload, which sends a precomputed digest as DigestedData together with
    /// a padding method.
    /// </summary>
    public static SignRequestPayload BuildSignDataRequestPayload(string uniqueIdentifier, byte[] data, KmipCryptographicAlgorithms cryptographicAlgorithm, KmipHashingAlgorithms hashingAlgorithm) => new()
    {
        UniqueIdentifier = uniqueIdentifier,
        Data = data,
        CryptographicParameters = new CryptographicParameters(cryptographicAlgorithm: cryptographicAlgorithm, hashingAlgorithm: hashingAlgorithm)
    };

    /// <summary>
    /// The hashing algorithm is still sent alongside the digest in the cryptographic parameters.
    /// </summary>
    public static SignRequestPayload BuildSignHashRequestPayload(string uniqueIdentifier, byte[] hash, KmipCryptographicAlgorithms cryptographicAlgorithm, KmipHashingAlgorithms hashingAlgorithm, KmipPaddingMethods paddingMethod) => new()
    {
        UniqueIdentifier = uniqueIdentifier,
        DigestedData = hash,
        CryptographicParameters = new CryptographicParameters(paddingMethod: paddingMethod, hashingAlgorithm: hashingAlgorithm, cryptographicAlgorithm: cryptographicAlgorithm)
    };

    public static GetAttributeListRequestPayload BuildGetAttributeListRequestPayload(string uniqueIdentifier) => new()
    {
        UniqueIdentifier = uniqueIdentifier
    };

    public static ModifyAttributeRequestPayload BuildModifyAttributeRequestPayload(string uniqueIdentifier, KmipAttribute attribute) => new()
    {
        UniqueIdentifier = uniqueIdentifier,
        Attribute = attribute
    };

    public static ActivateRequestPayload BuildActivateRequestPayload(string uniqueIdentifier) => new()
    {
        UniqueIdentifier = uniqueIdentifier
    };

    /// <summary>
    /// randomIv is true exactly when ivCounterNonce is null; for example, a call with a null IV
    /// leaves IvCounterNonce null and sets randomIv true, while passing an IV sends it and sets
    /// randomIv false.
    /// </summary>
    public static EncryptRequestPayload BuildEncryptRequestPayload(string uniqueIdentifier, byte[]? data, byte[]? ivCounterNonce, KmipBlockCipherModes blockCipherMode, KmipPaddingMethods? paddingMethod) => new()
    {
        UniqueIdentifier = uniqueIdentifier,
        Data = data,
        IvCounterNonce = ivCounterNonce,
        CryptographicParameters = new CryptographicParameters(
            blockCipherMode: blockCipherMode,
            paddingMethod: paddingMethod,
            randomIv: ivCounterNonce == null)
    };

    /// <summary>
    /// Unlike encryption, the IV parameter is non-nullable and no randomIv flag is set.
    /// </summary>
    public static DecryptRequestPayload BuildDecryptRequestPayload(string uniqueIdentifier, byte[] data, byte[] ivCounterNonce, KmipBlockCipherModes blockCipherMode, KmipPaddingMethods? paddingMethod)
    {
        return new DecryptRequestPayload
        {
            UniqueIdentifier = uniqueIdentifier,
            Data = data,
            IvCounterNonce = ivCounterNonce,
            CryptographicParameters = new CryptographicParameters(blockCipherMode: blockCipherMode, paddingMethod: paddingMethod)
        };
    }

    /// <summary>
    /// Only a Name attribute is attached; the raw bytes go into a SecretDataKeyBlock inside
    /// SecretData, tagged with the given secret data type.
    /// </summary>
    public static RegisterSecretDataRequestPayload BuildRegisterSecretDataRequestPayload(byte[] data, KmipSecretDataTypes type, string name)
    {
        List<KmipAttribute> templateAttributes = new()
            {
                AttributeUtil.CreateNameAttribute(name, KmipNameTypes.UninterpretedTextString)
            };

        return new RegisterSecretDataRequestPayload
        {
            TemplateAttribute = new TemplateAttribute(templateAttributes),
            SecretData = new SecretData()
            {
                SecretDataType = type,
                KeyBlock = new SecretDataKeyBlock(data),
            }
        };
    }

    /// <summary>
    /// The algorithm is not a parameter: the key block always records AES, while the name and usage
    /// mask go into the template attributes.
    /// </summary>
    public static RegisterAesKeyRequestPayload BuildRegisterAesKeyRequestPayload(byte[] data, string name, KmipCryptographicUsageMasks keyUsageMask)
    {
        List<KmipAttribute> templateAttributes = new()
            {
                AttributeUtil.CreateNameAttribute(name, KmipNameTypes.UninterpretedTextString),
                AttributeUtil.CreateCryptographicUsageMaskAttribute(keyUsageMask)
            };

        return new RegisterAesKeyRequestPayload
        {
            TemplateAttribute = new TemplateAttribute(templateAttributes),
            SymmetricKey = new SymmetricKey()
            {
                KeyBlock = new SymmetricKeyBlock(data, KmipCryptographicAlgorithms.AES)
            }
        };
    }

    /// <summary>
    /// Requests only CryptographicAlgorithm and CryptographicLength, converting each name with
    /// EnumEncoding.GetCode before placing it in AttributeNames.
    /// </summary>
    public static GetAttributesRequestPayload BuildGetKeyAttributesRequestPayload(string uniqueIdentifier)
    {
        List<KmipAttributeNames> attributes = new()
        {
            KmipAttributeNames.CryptographicAlgorithm,
            KmipAttributeNames.CryptographicLength,
        };

        return new GetAttributesRequestPayload
        {
            UniqueIdentifier = uniqueIdentifier,
            AttributeNames = attributes.ConvertAll(attr => EnumEncoding.GetCode(attr))
        };
    }
}

public class RegisterSecretDataRequestPayload : RequestPayload
{
    /// <summary>
    /// Fixed rather than settable, so this payload always registers SecretData.
    /// </summary>
    [JsonIgnore]
    public KmipObjectTypes ObjectType => KmipObjectTypes.SecretData;

    [JsonIgnore]
    public TemplateAttribute? TemplateAttribute { get; set; }

    [JsonIgnore]
    public SecretData? SecretData { get; set; }

    /// <summary>
    /// Rebuilt on each read in the order object type, template attribute, secret data.
    /// </summary>
    public override List<KmipObject> Value => new()
        {
            new KmipEnumerationItem(KmipTags.ObjectType, ObjectType),
            TemplateAttribute!,
            SecretData!
        };
}

public class RegisterAesKeyRequestPayload : RequestPayload
{
    [JsonIgnore]
    public KmipObjectTypes ObjectType => KmipObjectTypes.SymmetricKey;

    [JsonIgnore]
    public TemplateAttribute? TemplateAttribute { get; set; }

    [JsonIgnore]
    public SymmetricKey? SymmetricKey { get; set; }

    /// <summary>
    /// Same layout as the secret data payload, with a SymmetricKey object in place of SecretData.
    /// </summary>
    public override List<KmipObject> Value => new()
        {
            new KmipEnumerationItem(KmipTags.ObjectType, ObjectType),
            TemplateAttribute!,
            SymmetricKey!
        };
}

public class RegisterResponsePayload
{
    public string UniqueIdentifier { get; set; }

    /// <summary>
    /// Payload is set only on successful batch items, so this relies on the Register item having
    /// succeeded; UniqueIdentifier is read as a required text string from that payload.
    /// </summary>
    public RegisterResponsePayload(List<ResponseBatchItem> responseItems)
    {
        var responseItem = KmipUtil.SelectItemByOperation(responseItems, KmipOperations.Register);
        UniqueIdentifier = KmipUtil.SelectItemByTagRequired<KmipTextStringItem>(responseItem.Payload!.Value, KmipTags.UniqueIdentifier).Value;
    }
}
