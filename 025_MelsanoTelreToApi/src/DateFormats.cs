/*
 * Date display styles, with Standard as the zero default and four long/short combinations.
 */
namespace Melsano.TelreTo.Api
{
	public enum DateFormats
	{
		Standard = 0,
		Long = 1,
		Short = 2,
		LongDateShortTime = 3,
		ShortDateLongTime = 4
	}
}
