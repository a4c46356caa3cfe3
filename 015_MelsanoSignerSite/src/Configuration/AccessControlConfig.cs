namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Configuração de controle de acesso para registro de organizações
/// </summary>
public class AccessControlConfig
{
    /// <summary>
    /// Acesso público - qualquer um pode se registrar
    /// </summary>
    public bool IsOpen { get; set; }

    /// <summary>
    /// Contas pessoais (sendo pessoa física) estão bloqueadas
    /// </summary>
    public bool BlockPersonalAccounts { get; set; }
}
