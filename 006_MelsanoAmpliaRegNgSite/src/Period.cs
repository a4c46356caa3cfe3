/*
 * Span of years, months and days compared field by field, so 1y and 12m are different periods.
 * Serialize joins the three numbers with dashes, for example 1-2-0. ToString gives a compact form
 * such as 1y2m, or 0 when every field is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site;

public struct Period(int years, int months = 0, int days = 0)
{
    public Period(PeriodModel model) : this(model.Years, model.Months, model.Days) { }

    public int Years { get; } = years;
    public int Months { get; } = months;
    public int Days { get; } = days;

    // Serialization

    private const char SerializationSeparator = '-';

    public string Serialize()
        => $"{Years}{SerializationSeparator}{Months}{SerializationSeparator}{Days}";

    public static Period Deserialize(string s)
    {
        var pars = s.Split(SerializationSeparator);
        // Expects exactly the Serialize layout: a missing part throws IndexOutOfRangeException and
        // a non-numeric one throws FormatException.
        return new Period(int.Parse(pars[0]), int.Parse(pars[1]), int.Parse(pars[2]));
    }

    // Equality

    public static bool operator ==(Period a, Period b)
    {
        return a.Years == b.Years && a.Months == b.Months && a.Days == b.Days;
    }

    public static bool operator !=(Period a, Period b) => !(a == b);

    /// <summary>
    /// Null or any non-Period object compares unequal.
    /// </summary>
    public override bool Equals(object other) => other is Period p ? this == p : false;

    public bool Equals(Period other) => this == other;

    /// <summary>
    /// Combines the same three fields that == compares, so equal periods hash equally.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(this.Years, this.Months, this.Days);

    public override string ToString()
    {
        var parts = new List<string>();
        if (this.Years != 0)
            parts.Add($"{this.Years}y");

        if (this.Months != 0)
            parts.Add($"{this.Months}m");

        if (this.Days != 0)
            parts.Add($"{this.Days}d");

        return parts.Any() ? string.Join("", parts) : "0";
    }
}
