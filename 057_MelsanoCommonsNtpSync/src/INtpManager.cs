using System;
using System.Threading.Tasks;

namespace Melsano.Commons.NtpSync;

public interface INtpManager
{
	Task InitializeAsync();

	/// <summary>
	/// Returns the same object as GetMelsanoTimeProvider, only under the older interface.
	/// </summary>
	[Obsolete("Use GetMelsanoTimeProvider() instead")]
	ITimeProvider GetTimeProvider();
}
