/*
 * Abstract base for encryption parameter types; only subclasses can construct it.
 */
namespace Melsano.Pki
{
    public abstract class EncryptionParameters
    {
        protected EncryptionParameters()
        { }
    }
}
