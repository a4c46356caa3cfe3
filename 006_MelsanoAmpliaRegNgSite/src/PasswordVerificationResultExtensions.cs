/*
 * Maps an Identity password verification result to a boolean, and SuccessRehashNeeded counts as
 * success.
 */
using System;
using Microsoft.AspNetCore.Identity;

namespace Melsano.AmpliaRegNg.Site;

public static class PasswordVerificationResultExtensions
{
    public static bool IsSuccess(this PasswordVerificationResult result)
        => result switch
        {
            PasswordVerificationResult.Success => true,
            PasswordVerificationResult.SuccessRehashNeeded => true,
            PasswordVerificationResult.Failed => false,
            _ => throw new NotImplementedException()
        };
}
