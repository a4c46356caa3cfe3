using System.Globalization;

namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Runs a block under a culture (e.g. the default one of <see cref="GeneralConfig"/> in jobs and mails):
/// the current culture and UI culture are set until the returned scope is disposed, then restored.
/// </summary>
public static class CultureInfoExtensions
{
    public static IDisposable CreateContext(this CultureInfo culture, CultureInfo? uiCulture = null) => new CultureScope(culture, uiCulture ?? culture);

    private sealed class CultureScope : IDisposable
    {
        private readonly CultureInfo previousCulture = CultureInfo.CurrentCulture;
        private readonly CultureInfo previousUICulture = CultureInfo.CurrentUICulture;

        public CultureScope(CultureInfo culture, CultureInfo uiCulture)
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = previousCulture;
            CultureInfo.CurrentUICulture = previousUICulture;
        }
    }
}
