/*
 * Returns the HeaderPolicySetOptions associated with a given set name.
 */
using Melsano.Commons.SecurityHeaders.Configuration;

namespace Melsano.Commons.SecurityHeaders.Services;

public interface IHeaderPolicySetOptionsProvider
{
    HeaderPolicySetOptions Get(string name);
}
