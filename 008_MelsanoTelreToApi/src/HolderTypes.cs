namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Zero is EntityName, so an unset holder type reads as EntityName.
	/// </summary>
	public enum HolderTypes
	{
		EntityName = 0,
		BaseCertificateID = 1,
		// Names another version of the site uses for the same holder kinds.
		Certificate = BaseCertificateID,
		GeneralName = EntityName,
	}
}
