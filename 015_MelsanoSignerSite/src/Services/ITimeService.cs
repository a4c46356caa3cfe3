namespace Melsano.Signer.Site.Services;

/// <summary>
/// GetDateNow carries a local offset, while GetUtcNow is a UTC DateTime. Comparing one with the
/// other shifts results by the offset.
/// </summary>
public interface ITimeService
{
    /// <summary>
    /// Retorna a data e hora atual como <see cref="DateTimeOffset"/>, comparavelmente ao <see cref="DateTimeOffset.Now"/>.
    /// Em sistemas desktop, pode ser substituída pela versão em UTC pelo método <see cref="GetDate(DateTimeOffset?)"/>.
    /// </summary>
    DateTimeOffset GetDateNow();

    /// <summary>
    /// Retorna a data em UTC reajustada para a timezone local.
    /// </summary>
    DateTimeOffset? GetDate(DateTimeOffset? date);

    /// <summary>
    /// Retorna a data e hora atual como <see cref="DateTime"/> em UTC.
    /// </summary>
    DateTime GetUtcNow();

    /// <summary>
    /// Retorna a data e hora da rede em UTC.
    /// </summary>
    Task<long> GetNetworkTimeAsync();
}
