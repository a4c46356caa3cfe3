/*
 * Creates a new SNS provider, with its own lazily built client, on each call.
 */
namespace Melsano.Commons.SmsSender.AmazonSns
{
    internal class AmazonSnsProviderFactory : ISmsSenderProviderFactory<AmazonSnsOptions>
    {
        public ISmsSenderProvider CreateProvider(string name, AmazonSnsOptions options)
        {
            return new AmazonSnsProvider(options);
        }
    }
}
