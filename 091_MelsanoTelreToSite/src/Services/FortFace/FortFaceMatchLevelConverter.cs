namespace Melsano.TelreTo.Site.Services.FortFace;

/// <summary>
/// Converts between FortFace match levels and the false acceptance rates they correspond to.
/// </summary>
public static class FortFaceMatchLevelConverter
{
	/// <summary>
	/// Converts a FortFace <c>matchLevel</c> (1-16) to the corresponding <c>FalseAcceptanceRate</c>.
	/// <para>
	/// A value out of range indicates a module/API mismatch, so an exception is thrown rather than
	/// returning a value that would silently lower the threshold.
	/// </para>
	/// </summary>
	public static int ToFalseAcceptanceRate(int matchLevel)
	{
		// Checked before indexing, so level 0, negatives and values above 16 throw instead of
		// reading the unused slot 0 or going past the array.
		if (matchLevel < 1 || matchLevel > 16)
		{
			throw new InvalidOperationException($"FortFace match level out of the 1-16 range: {matchLevel}");
		}

		// The level is used directly as the index: level 5 reads entry 5, giving 10000.
		return MatchLevelsToFalseAcceptanceRates[matchLevel];
	}

	/// <summary>
	/// The false acceptance rates corresponding to FortFace match levels. Indexed by the FortFace level
	/// (1-16), so the array has 17 entries, with level 0 (which isn't a valid FortFace level) unused.
	/// </summary>
	public static readonly int[] MatchLevelsToFalseAcceptanceRates =
	{
		0,         // 0 (not a valid FortFace level)
		20,        // 1
		2,         // 2
		500,       // 3
		1000,      // 4
		10000,     // 5
		100000,    // 6
		500000,    // 7
		1000000,   // 8
		2000000,   // 9
		5000000,   // 10
		12500000,  // 11
		25000000,  // 12
		31300000,  // 13
		41700000,  // 14
		62500000,  // 15
		125000000, // 16
	};
}
