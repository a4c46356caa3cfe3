/*
 * Maps a match level from 0 to 15 to the value at that index of a fixed 16-entry table.
 */
namespace Melsano.TelreTo.Site.Services.FaceTec;

public static class FaceTecMatchLevelConverter
{
    public static readonly int[] MatchLevelsToFalseAcceptanceRates = { 0, 100, 250, 500, 1000, 10000, 100000, 500000, 1000000, 2000000, 12800000, 25000000, 50000000, 70000000, 95000000, 125000000 };

    public static int ToFalseAcceptanceRate(int matchLevel)
    {
        // Levels outside 0 to 15 throw. For example, level 3 returns 500.
        if (matchLevel < 0 || matchLevel > 15)
        {
            throw new System.InvalidOperationException();
        }

        return MatchLevelsToFalseAcceptanceRates[matchLevel];
    }
}
