/*
 * Contract for data that reports its type name and serializes itself.
 */
namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Core.Json
{
    internal interface ISerializableData
    {
        string GetDataTypeString();

        string Serialize();
    }
}
