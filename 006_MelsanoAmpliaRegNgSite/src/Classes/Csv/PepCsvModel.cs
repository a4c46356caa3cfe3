/*
 * Binds a two-column CSV, with headers CPF and Nome_PEP, to Cpf and Name.
 */
using CsvHelper.Configuration.Attributes;

namespace Melsano.AmpliaRegNg.Site.Classes.Csv;

public class PepCsvModel
{
    [Name("CPF")]
    public string Cpf { get; set; } = null!; 
    [Name("Nome_PEP")]
    public string Name { get; set; } = null!;
}
