/*
 * Supplies the SMS provider and a sender, and reports whether SMS is enabled.
 */
namespace Melsano.Commons.Sms
{
    public interface ISmsServicesFactory
    {
        [System.Obsolete("ISmsSender should be requested via dependency injection")]
        ISmsSender GetSender();
        ISmsServiceProvider GetProvider();
        bool IsSmsEnabled();
    }
}
