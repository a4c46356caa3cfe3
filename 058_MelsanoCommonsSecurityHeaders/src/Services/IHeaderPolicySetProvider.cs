/*
 * Returns the HeaderPolicySet that corresponds to a given name.
 */
namespace Melsano.Commons.SecurityHeaders.Services;

public interface IHeaderPolicySetProvider
{
    HeaderPolicySet GetHeaderPolicySet(string name);
}
