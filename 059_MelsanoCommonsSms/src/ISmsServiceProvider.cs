using System.Threading.Tasks;

namespace Melsano.Commons.Sms
{
    /// <summary>
    /// Contract each gateway implements; the number is expected with a leading "+" and country
    /// code.
    /// </summary>
    public interface ISmsServiceProvider
    {
        Task SendMessageAsync(string number, string message);

        /// <summary>
        /// Indicates whether the instance has been properly configured or not
        /// If the return value is null, it is undetermined whether the provider is configured
        /// </summary>
        bool? IsConfigured();
    }
}
