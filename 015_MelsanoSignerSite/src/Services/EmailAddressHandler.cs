/*
 * Masks the local part of email addresses for display when the MaskUserEmailAddress flag is on;
 * null or empty input, or any input with the flag off, comes back unchanged.
 */
using Melsano.Signer.Site.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Signer.Site.Services;

public class EmailAddressHandler
{
    private readonly IOptions<AppGeneralConfig> generalConfig;

    public EmailAddressHandler(IOptions<AppGeneralConfig> generalConfig)
    {
        this.generalConfig = generalConfig;
    }

    public string Format(string email)
    {
        if (string.IsNullOrEmpty(email)  ||  !generalConfig.Value.MaskUserEmailAddress)
        {
            return email;
        }

        // Only the text between the first and second @ is kept as the domain, so "a@b@c" becomes
        // "*@b". Input with no @ throws IndexOutOfRangeException at emailParts[1].
        var emailParts = email.Split("@");
        var username = emailParts[0];
        var hint = getTermHint(username);
        return hint + "@" + emailParts[1];
    }
    
    private string getTermHint(string username)
    {
        if (username == null)
        {
            throw new ArgumentNullException(nameof(username));
        }

        // The visible prefix shrinks with length while the total length stays the same:
        // "johnsmith" gives "joh******", "anna" gives "an**", "bob" gives "b**" and "al" gives
        // "**".
        if (username.Length >= 6)
        {
            return username.Substring(0, 3) + new string('*', (username.Length - 3));
        }
        else if (username.Length >= 4)
        {
            return username.Substring(0, 2) + new string('*', (username.Length - 2));
        }
        else if (username.Length >= 3)
        {
            return username.Substring(0, 1) + new string('*', (username.Length - 1));
        }
        else
        {
            return new string('*', username.Length);
        }
    }
}
