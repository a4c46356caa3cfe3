/*
 * Builds the Cryptographic Parameters structure from optional settings. An argument left null is
 * left out, and each one supplied becomes a tagged child item. Enums become enumeration items,
 * bools and ints become boolean and integer items, and pSource becomes a byte string. With no
 * arguments the structure stays empty, and the children always appear in the order of the checks
 * below.
 */
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.MessageObjects;

namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes;

public class CryptographicParametersAttributeValue : AttributeStructureValue
{

	/// <summary>
	/// Every parameter is nullable so callers name only what they need: passing blockCipherMode and
	/// paddingMethod alone yields a structure with exactly those two children, in that order.
	/// </summary>
	public CryptographicParametersAttributeValue(
#nullable enable
		KmipBlockCipherModes? blockCipherMode = null,
		KmipPaddingMethods? paddingMethod = null,
		KmipHashingAlgorithms? hashingAlgorithm = null,
		KmipKeyRoleTypes? keyRoleType = null,
		KmipDigitalSignatureAlgorithms? digitalSignatureAlgorithm = null,
		KmipCryptographicAlgorithms? cryptographicAlgorithm = null,
		bool? randomIv = null,
		int? ivLength = null,
		int? tagLength = null,
		int? fixedFieldLength = null,
		int? invocationFieldLength = null,
		int? counterLength = null,
		int? initialCounterLength = null,
		int? saltLength = null,
		KmipMaskGenerators? maskGenerator = null,
		KmipMaskGeneratorHashingAlgorithms? maskGeneratorHashingAlgorithm = null,
		byte[]? pSource = null) :
#nullable disable
		base()
	{
		// The order of these checks sets the order of the children in Value, so moving one changes
		// the layout of the structure.
		if (blockCipherMode != null)
		{
			// Boxing a non-null nullable enum gives the underlying enum value, so the item
			// receives the plain enum and not a Nullable wrapper.
			Value.Add(new KmipEnumerationItem(KmipTags.BlockCipherMode, blockCipherMode));
		}


		if (paddingMethod != null)
		{
			Value.Add(new KmipEnumerationItem(KmipTags.PaddingMethod, paddingMethod));
		}


		if (hashingAlgorithm != null)
		{
			Value.Add(new KmipEnumerationItem(KmipTags.HashingAlgorithm, hashingAlgorithm));
		}


		if (keyRoleType != null)
		{
			Value.Add(new KmipEnumerationItem(KmipTags.KeyRoleType, keyRoleType));
		}


		if (digitalSignatureAlgorithm != null)
		{
			Value.Add(new KmipEnumerationItem(KmipTags.DigitalSignatureAlgorithm, digitalSignatureAlgorithm));
		}


		if (cryptographicAlgorithm != null)
		{
			Value.Add(new KmipEnumerationItem(KmipTags.CryptographicAlgorithm, cryptographicAlgorithm));
		}


		if (randomIv != null)
		{
			// Each cast to the plain type comes after its null check, so it cannot throw
			// InvalidOperationException.
			Value.Add(new KmipBooleanItem(KmipTags.RandomIV, (bool) randomIv));
		}


		if (ivLength != null)
		{
			Value.Add(new KmipIntegerItem(KmipTags.IVLength, (int) ivLength));
		}


		if (tagLength != null)
		{
			Value.Add(new KmipIntegerItem(KmipTags.TagLength, (int) tagLength));
		}


		if (fixedFieldLength != null)
		{
			Value.Add(new KmipIntegerItem(KmipTags.FixedFieldLength, (int) fixedFieldLength));
		}


		if (invocationFieldLength != null)
		{
			Value.Add(new KmipIntegerItem(KmipTags.InvocationFieldLength, (int) invocationFieldLength));
		}


		if (counterLength != null)
		{
			Value.Add(new KmipIntegerItem(KmipTags.CounterLength, (int) counterLength));
		}


		if (initialCounterLength != null)
		{
			Value.Add(new KmipIntegerItem(KmipTags.InitialCounterValue, (int) initialCounterLength));
		}


		if (saltLength != null)
		{
			Value.Add(new KmipIntegerItem(KmipTags.SaltLength, (int) saltLength));
		}


		if (maskGenerator != null)
		{
			Value.Add(new KmipEnumerationItem(KmipTags.MaskGenerator, maskGenerator));
		}


		if (maskGeneratorHashingAlgorithm != null)
		{
			Value.Add(new KmipEnumerationItem(KmipTags.MaskGeneratorHashingAlgorithm, maskGeneratorHashingAlgorithm));
		}


		// Only null is excluded here: an empty array is still added, as a zero-length byte string.
		if (pSource != null)
		{
			Value.Add(new KmipByteStringItem(KmipTags.PSource, pSource));
		}
	}

}
