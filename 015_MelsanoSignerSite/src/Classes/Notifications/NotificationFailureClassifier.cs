/*
 * Decides whether a failed notification send was caused by rejected credentials. Classify walks
 * the exception with all its inner and aggregated exceptions, returning Authentication once any
 * one passes isAuthenticationFailure, otherwise Other. Each exception is checked by known type
 * first, then by a reflected flag property, then by its message.
 */
using Amazon.Runtime;
using Melsano.Signer.Api.Notifications.Providers;
using MailKit.Net.Smtp;
using MailKit.Security;
using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Classes.Notifications;

public static partial class NotificationFailureClassifier
{
    private const string AuthenticationErrorPropertyName = "IsAuthenticationError";
    private static readonly HashSet<int> smtpAuthenticationStatusCodes = new() { 530, 534, 535 };

    private static readonly HashSet<string> awsAuthenticationErrorCodes = new(StringComparer.OrdinalIgnoreCase)
    {
        "InvalidClientTokenId",
        "SignatureDoesNotMatch",
        "UnrecognizedClientException"
    };

    /// <summary>
    /// Matches whole-word 401 or 403, Unauthorized, Forbidden or authentication in any case, or
    /// codes like 5.7.8; "535 5.7.8 Authentication failed" matches, "4010 retries" does not.
    /// </summary>
    [GeneratedRegex(@"\b(401|403)\b|Unauthorized|Forbidden|authentication|\b5\.7\.\d+\b",
        RegexOptions.IgnoreCase)]
    private static partial Regex authenticationMessageRegex();

    /// <summary>
    /// A null exception yields nothing to test and returns Other; Any stops at the first match.
    /// </summary>
    public static NotificationFailureKind Classify(Exception exception) =>
        flatten(exception).Any(isAuthenticationFailure)
            ? NotificationFailureKind.Authentication
            : NotificationFailureKind.Other;

    /// <summary>
    /// Arms are tried in order. An AmazonServiceException whose code and status both miss, or an
    /// HttpRequestException with another status, reaches the last arm's reflection and message
    /// checks. SMTP exceptions get only the message check.
    /// </summary>
    private static bool isAuthenticationFailure(Exception ex) =>
        ex switch
        {
            System.Net.Mail.SmtpException smtp => smtpAuthenticationStatusCodes.Contains((int)smtp.StatusCode) ||
                                                  matchesMessage(ex),
            SmtpCommandException command => smtpAuthenticationStatusCodes.Contains((int)command.StatusCode) ||
                                            matchesMessage(ex),
            AuthenticationException => true,
            HttpRequestException { StatusCode: System.Net.HttpStatusCode.Unauthorized or
                System.Net.HttpStatusCode.Forbidden } => true,
            AmazonServiceException aws when awsAuthenticationErrorCodes.Contains(aws.ErrorCode ?? string.Empty) ||
                                            aws.StatusCode is System.Net.HttpStatusCode.Unauthorized or
                                            System.Net.HttpStatusCode.Forbidden => true,
            _ => exposesAuthenticationError(ex) || matchesMessage(ex)
        };

    /// <summary>
    /// Any exception type can opt in through a public IsAuthenticationError property; a missing
    /// property or a non-true value counts as no.
    /// </summary>
    private static bool exposesAuthenticationError(Exception ex) =>
        ex.GetType().GetProperty(AuthenticationErrorPropertyName)?.GetValue(ex) is bool isAuthenticationError &&
        isAuthenticationError;

    private static bool matchesMessage(Exception ex) =>
        !string.IsNullOrEmpty(ex.Message) && authenticationMessageRegex().IsMatch(ex.Message);

    private static IEnumerable<Exception> flatten(Exception exception)
    {
        // Uses a stack, not recursion; aggregate children are pushed in order, so they are visited
        // last to first.
        var pending = new Stack<Exception>();

        if (exception is not null)
        {
            pending.Push(exception);
        }

        while (pending.Count > 0)
        {
            var current = pending.Pop();
            yield return current;

            if (current is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    pending.Push(inner);
                }
            }
            else if (current.InnerException is not null)
            {
                pending.Push(current.InnerException);
            }
        }
    }
}
