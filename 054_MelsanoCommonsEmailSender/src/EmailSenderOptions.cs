using System.Collections.Generic;

namespace Melsano.Commons.EmailSender {
    /// <summary>
    /// Settings of one e-mail service that are common to every provider; the provider's own options are bound
    /// from the same section.
    /// </summary>
    public class EmailSenderOptions {
        public string Type { get; set; }
        public string SenderName { get; set; }
        public string ReplyToAddress { get; set; }
    }

    public class EmailSenderServicesOptions {
        /// <summary>
        /// True when the root section configures a service of its own (the default one).
        /// </summary>
        public bool HasDefaultNamedService { get; set; }
        public List<string> NamedServices { get; set; } = new List<string>();
        /// <summary>
        /// Lets protocol logs show credentials and contents; off by default.
        /// </summary>
        public bool EnableSensitiveDataLogging { get; set; }
    }

    /// <summary>
    /// Host, port and credentials of an SMTP server.
    /// </summary>
    public class CommonSmtpOptions {
        public string ServerHost { get; set; }
        public int ServerPort { get; set; } = 587;
        /// <summary>
        /// Null: STARTTLS when the server offers it.
        /// </summary>
        public bool? EnableSsl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string SenderAddress { get; set; }
    }
}
