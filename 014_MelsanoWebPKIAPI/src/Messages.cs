namespace Melsano.WebPKI.API
{
	/// <summary>
	/// Enum containing the supported languages.
	/// </summary>
	public enum SupportedLanguages
	{
		/// <summary>
		/// Values are implicit from zero; add languages only at the end to keep existing numbers.
		/// </summary>
		en_US,
		pt_BR,
		es_ES,
		it_IT
	};
	
	/// <summary>
	/// Enum containing all messages supported.
	/// </summary>
	public enum Messages
	{
		/// <summary>
		/// Also implicitly numbered; reordering changes the value of every later message.
		/// </summary>
		Alert,
		ImportingCertificate,
		WaitingForInput,
		InvalidSelection,
		NoWriteAccess,
		NoEncapsulatedContent,
		SignedPdfToMark,
		SetPfxPassword,
		PinLocked,
		FinalTry,
		CountLow,
		LettersAndNumbers,
		UpperAndLowerCase,
		SpecialCharacters,
		PasswordMinSize,
		Password,
		Confirm,
		LicenseExpired,
		ProxyServer,
		ProxyAuth,
		ProxyHttpWarning,
		KeysetNotDefined,
		PinExpired,
		UserCancelled
	};
}
