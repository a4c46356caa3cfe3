/*
 * Common contract that lets callers ask whether an options object holds any setting.
 */
namespace Melsano.Commons.SecurityHeaders;

public interface IHeaderOptions
{
    bool HasValue { get; }
}
