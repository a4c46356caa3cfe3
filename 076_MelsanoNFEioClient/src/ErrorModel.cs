/*
 * Holds an error kind and an optional message, and formats them for exception messages.
 */
using System.Text;

namespace Melsano.NFEio.Client
{
    public class ErrorModel
    {
        public ErrorCodes ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            // Example: InvalidApikey with no message gives "InvalidApikey ", and with message "x"
            // gives "InvalidApikey Message: x ", trailing space included.
            var str = new StringBuilder($"{ErrorCode} ");
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                str.Append("Message: " + ErrorMessage + " ");
            }
            return str.ToString();
        }
    }
}
