namespace Melsano.Pki.Cades;

public static class CadesSignerInfoExtensions
{
	/// <summary>
	/// Safely gets the date reference in the signer. If a valid date cannot be found, returns false.
	/// </summary>
	public static bool TryGetDateReference(this CadesSignerInfo signer, out DateTimeOffset dateReference, out bool isCertified)
	{
		// The outputs are set before the call so they hold defaults whenever false is returned.
		dateReference = default;
		isCertified = false;
		try
		{
			dateReference = signer.GetDateReference(out isCertified);
			return true;
		}
		catch
		{
			return false;
		}
	}
}
