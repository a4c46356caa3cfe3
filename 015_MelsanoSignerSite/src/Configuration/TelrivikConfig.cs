namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Settings for the telriVik signature module. Homologation selects the test environment instead of
/// production.
/// </summary>
public class TelrivikConfig
{
    /// <summary>
    /// Ativa o módulo, POs Clientes poderão selecionar o tipo de assinatura telriVik e os termos de aceite serão apresentados na tela da CloudHub
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Ambiente de homologiação ou produção
    /// </summary>
    public bool Homologation { get; set; }

    /// <summary>
    /// URI para redirecionamento
    /// </summary>
    public string CallbackUrl { get; set; }
}
