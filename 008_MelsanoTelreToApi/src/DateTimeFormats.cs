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
        ShortDateFullTime
    }
}
