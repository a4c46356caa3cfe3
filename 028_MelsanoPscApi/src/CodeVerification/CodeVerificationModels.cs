using System;

namespace Melsano.Psc.Api.CodeVerification
{
    public class CodeVerificationSentModel
    {
        public bool CodeSent { get; set; }
        public bool AlreadyVerified { get; set; }
    }

    /// <summary>
    /// Result of checking an e-mail or SMS code; the session is set for the flow that goes on.
    /// </summary>
    public class CodeVerificationModel
    {
        public bool IsVerified { get; set; }
        public int? AttemptsLeft { get; set; }
        public string AccountRecoverySession { get; set; }
        public string SmsAuthenticationSession { get; set; }
    }

    public class EmailCodeVerificationData
    {
        public string Subject { get; set; }
        public string Code { get; set; }
    }

    public class SmsCodeVerificationRequestData
    {
        public string SignatureForSmsAutofill { get; set; }
    }

    public class SmsCodeVerificationData
    {
        public string SmsAuthenticationSession { get; set; }
        public string Code { get; set; }
    }
}
