/*
 * Sends a text message to a phone number, asynchronously.
 */
using System.Threading.Tasks;

namespace Melsano.Commons.Sms
{
    public interface ISmsSender
    {
        Task SendAsync(string number, string message);
    }
}
