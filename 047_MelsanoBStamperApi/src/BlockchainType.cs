/*
 * Lists the blockchain backends. With no explicit values, Ethereum is 0 and Fabric is 1.
 */
namespace Melsano.BStamper.Api
{
    public enum BlockchainType
    {
        Ethereum,
        Fabric
    }

}
