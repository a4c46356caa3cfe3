/*
 * Contract for creating a named provider from an options object of type TOptions.
 */
namespace Melsano.Commons.SmsSender;

public interface ISmsSenderProviderFactory<TOptions>
{
    ISmsSenderProvider CreateProvider(string name, TOptions options);
}
