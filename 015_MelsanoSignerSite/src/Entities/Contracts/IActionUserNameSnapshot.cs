namespace Melsano.Signer.Site.Entities.Contracts;

/// <summary>
/// Contrato para entidades que armazenam o nome da pessoa que realizou alguma ação no momento da execução,
/// garantindo que o nome permaneça inalterado mesmo que o nome do usuário seja atualizado posteriormente.
/// </summary>
public interface IActionUserNameSnapshot
{
    /// <summary>
    /// Nome social do usuário que executou a ação.
    /// </summary>
    string ActionUserSocialName { get; set; }
}
