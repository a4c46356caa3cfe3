/*
 * The unadjusted local clock, returned for both clock interfaces when sync is disabled.
 */
using Melsano.Abstractions;
using System;

namespace Melsano.Commons.NtpSync;

internal class SystemTimeProvider : global::Melsano.Commons.NtpSync.ITimeProvider, global::Melsano.Abstractions.ITimeProvider
{
	public DateTimeOffset Now => DateTimeOffset.Now;
}
