/*
 * The older clock contract, which exposes only the current time as an offset.
 */
using System;

namespace Melsano.Commons.NtpSync;

[Obsolete("Use Melsano.Abstractions.ITimeProvider from Melsano.Abstractions package")]
public interface ITimeProvider
{
	DateTimeOffset Now { get; }
}
