using System;
using System.Globalization;

namespace Melsano.AmpliaRegNg.Site.Jobs;

/// <summary>
/// Runs a block under a culture: the current culture and UI culture are set until the returned scope
/// is disposed, then restored (written from NotifyJob's use).
/// </summary>
internal static class CultureInfoExtensions
{
    public static IDisposable CreateContext(this CultureInfo culture) => new CultureScope(culture);

    private sealed class CultureScope : IDisposable
    {
        private readonly CultureInfo previousCulture = CultureInfo.CurrentCulture;
        private readonly CultureInfo previousUICulture = CultureInfo.CurrentUICulture;

        public CultureScope(CultureInfo culture)
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = previousCulture;
            CultureInfo.CurrentUICulture = previousUICulture;
        }
    }
}
