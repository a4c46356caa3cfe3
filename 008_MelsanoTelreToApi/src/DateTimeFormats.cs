using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Only Long has a set number; the rest count up from it.
    /// </summary>
    public enum DateTimeFormats
    {
        Long = 1,
        Short,
        LongDateShortTime,
        ShortDateLongTime,
        ShortDateFullTime,

        // Names the site's Util uses (ToNetFormat/ParseNetFormat) for the formats above, after the
        // .NET patterns they map to: F, g, f, G; and ISO 8601.
        FullDateTimeLong = Long,
        FullDateTimeShort = Short,
        FullJustDateTimeLong = LongDateShortTime,
        FullJustDateTimeShort = ShortDateLongTime,
        Iso8601 = 6
    }
}
