/*
 * Holds a period as three independent counts, with no normalization or range check. The
 * parameterless constructor leaves all three at 0.
 */
namespace Melsano.AmpliaRegNg.Api
{
    // https://en.wikipedia.org/wiki/ISO_8601#Durations
    public class PeriodModel
    {
        public int Years { get; set; }
        public int Months { get; set; }
        public int Days { get; set; }

        public PeriodModel()
        {
        }

        public PeriodModel(int years, int months, int days)
        {
            Years = years;
            Months = months;
            Days = days;
        }

        /// <summary>
        /// Each factory fills one field and zeroes the rest. For example, FromMonths(14) yields 0
        /// years, 14 months and 0 days, not 1 year and 2 months.
        /// </summary>
        public static PeriodModel FromYears (int years)
        {
            return new PeriodModel(years, 0, 0);
        }

        public static PeriodModel FromMonths(int months)
        {
            return new PeriodModel(0, months, 0);
        }

        public static PeriodModel FromDays(int days)
        {
            return new PeriodModel(0, 0, days);
        }
    }
}
