/*
 * Turns a HeaderPolicySetOptions configuration into a HeaderPolicySet.
 */
using Melsano.Commons.SecurityHeaders.Configuration;

namespace Melsano.Commons.SecurityHeaders.Services;

public interface IHeaderPolicySetBuilder
{
    HeaderPolicySet Build(HeaderPolicySetOptions options);
}
