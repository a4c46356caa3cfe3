namespace Melsano.PkiExpress
{
	/// <summary>
	/// An object that contains a binary (byte array) result.
	/// </summary>
	internal interface IBinaryResult
	{
		/// <summary>
		/// Returns the result's binary content.
		/// </summary>
		/// <returns>The binary content.</returns>
		byte[] GetBinary();
	}
}
