using Melsano.Psc.Api.Configuration;
using Melsano.Pki;

namespace Melsano.Psc.Site.Services.Flavours;

/// <summary>
/// Possui todos os campos com as entradas padrão do app.
///
/// Serviço utilizado quando nenhum flavor foi definido ("normal").
/// </summary>
public class StandardFlavourService : IFlavourService
{
    /// <summary>
    /// Built on each read from the virtual field properties, so a subclass only overrides the
    /// fields it changes.
    /// </summary>
    public virtual FieldsConfiguration ConfigurableFields => new()
    {
        OrderNumber = OrderNumber,
        IssueSecret1 = IssueSecret1,
        IssueSecret2 = IssueSecret2,
    };

    /// <summary>
    /// Campo 1: exatamente 6 dígitos, numérico: máscara 000000
    /// </summary>
    protected virtual IssueSecretFieldModel IssueSecret1 => new()
    {
        Name = new Translation
        {
            Pt = "Chave de emissão 1",
            En = "Issue key 1",
            Es = "Clave de emisión 1"
        },
        Format = new FieldFormat() {Pattern = @"^\d{6}$", Mask = "000000", MaxCharacters = 6},
        PreferNumericKeyboard = true,
        ShouldBeHidden = false,
        IsRequired = true
    };
    
    /// <summary>
    /// Campo 2: mesmo do campo 1
    /// </summary>
    protected virtual IssueSecretFieldModel IssueSecret2 => new()
    {
        Name = new Translation
        {
            Pt = "Chave de emissão 2",
            En = "Issue key 2",
            Es = "Clave de emisión 2"
        },
        Format = new FieldFormat() {Pattern = @"^\d{6}$", Mask = "000000", MaxCharacters = 6},
        PreferNumericKeyboard = true,
        ShouldBeHidden = false,
        IsRequired = true
    };
    
    /// <summary>
    /// Número do pedido: exatamente 9 dígitos, numérico: máscara 000-000-000
    /// </summary>
    protected virtual OrderNumberFieldModel OrderNumber => new()
    {
        Name = new Translation
        {
            Pt = "Número do pedido",
            En = "Order number",
            Es = "Número de solicitud",
        },
        ShortName = new Translation
        {
            Pt = "Protocolo",
            En = "Order",
            Es = "Solicitud"
        },
        Format = new FieldFormat {Pattern = @"^\d{9}$", Mask = "000-000-000"}
    };
}
