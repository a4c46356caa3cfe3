/*
 * Extends the manager contract with a getter for the newer clock interface.
 */
namespace Melsano.Commons.NtpSync;

public interface INtpManager2 : INtpManager
{
	Abstractions.ITimeProvider GetMelsanoTimeProvider();
}
