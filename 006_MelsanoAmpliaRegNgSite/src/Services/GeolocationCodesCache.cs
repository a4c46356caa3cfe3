/*
 * Resolves IBGE codes from two JSON assets, each loaded on first use and kept in a public field.
 * The city lookup matches the municipality name and its state case-insensitively. The country
 * lookup matches the country name and prefixes "90" to the country code. Either lookup throws
 * ApiException with UnableToGetIbgeCode when nothing matches.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine.Services;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Cache for geolocation codes' assets that uses <see cref="ICustomizableAssetLoader" /> to retrieve its values
/// </summary>
public class GeolocationCodesCache
{
  public Municipio[] Municipios;
  public CountryIso3166[] Countries;
  private readonly ICustomizableAssetLoader customizableAssetLoader;
  
  public GeolocationCodesCache(ICustomizableAssetLoader customizableAssetLoader)
  {
    this.customizableAssetLoader = customizableAssetLoader;
  }

  public async Task<string> GetIbgeCodeAsync(string city, string state, bool useStateAsCode = false)
  {
    // The ??= loads and deserializes the asset only while the field is null. The first item of the
    // loader's result is decoded as UTF-8 JSON. Assigning the public field directly replaces the
    // data used here.
    var data = Municipios ??= JsonConvert.DeserializeObject<Municipio[]>(Encoding.UTF8.GetString((await customizableAssetLoader.GetAssetAsync("municipios-ibge.json")).Item1));
    var municipio = data.FirstOrDefault(m =>
      string.Equals(m.Nome, city, StringComparison.OrdinalIgnoreCase) &&
      string.Equals(useStateAsCode ? m.Microrregiao.Mesorregiao.UF.Sigla : m.Microrregiao.Mesorregiao.UF.Nome, state, StringComparison.OrdinalIgnoreCase)
    );

    if (municipio is null)
    {
      throw new ApiException(ErrorCodes.UnableToGetIbgeCode, $"Unable to get IBGE code by location. City: {city}, State: {state}");
    }
    return municipio.Id.ToString();
  }

  public async Task<string> GetIbgeCodeAsync(string country)
  {
    var data = Countries ??= JsonConvert.DeserializeObject<CountryIso3166[]>(Encoding.UTF8.GetString((await customizableAssetLoader.GetAssetAsync("countries-iso-3166.json")).Item1));
    var custom = data.FirstOrDefault(c => string.Equals(c.Name, country, StringComparison.OrdinalIgnoreCase));

    if (custom is null)
    {
      throw new ApiException(ErrorCodes.UnableToGetIbgeCode, $"Unable to get IBGE code by location. Country: {country}");
    }
    // For example, a country whose code is "123" yields "90123".
    return "90" + custom.Code;
  }
}
