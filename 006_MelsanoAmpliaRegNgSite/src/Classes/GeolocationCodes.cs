namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// A municipality of the IBGE list (municipios-ibge.json): its code, name and, through the micro- and
/// meso-region, its federative unit.
/// </summary>
public class Municipio
{
	public int Id { get; set; }
	public string Nome { get; set; }
	public Microrregiao Microrregiao { get; set; }
}

public class Microrregiao
{
	public Mesorregiao Mesorregiao { get; set; }
}

public class Mesorregiao
{
	public UnidadeFederativa UF { get; set; }
}

public class UnidadeFederativa
{
	public string Sigla { get; set; }
	public string Nome { get; set; }
}

/// <summary>
/// A country of countries-iso-3166.json with the code the IBGE prefixes with "90".
/// </summary>
public class CountryIso3166
{
	public string Name { get; set; }
	public string Code { get; set; }
}
