using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using System;

public static class EnumsExtensions
{
    /// <summary>
    /// Maps an issue type to the wording used for RFB. Any other value throws ArgumentException, so
    /// a new issue type needs a case here.
    /// </summary>
    public static string ToRfbString(this IssueTypes issueType)
    {
        return issueType switch
        {
            IssueTypes.FaceToFace => "presencial",
            IssueTypes.Videoconference => "videoconferencia",
            IssueTypes.OrganizationalId => "certificado digital",
            _ => throw new ArgumentException(
                $"Unexpected issue type {issueType} for RFB"),
        };
    }

    public static string GetCode<T>(this T type) where T : Enum
    {
        return EnumEncoding.GetCode(type);
    }

    public static T GetValue<T>(this string code) where T : Enum
    {
        return EnumEncoding.GetValue<T>(code);
    }
}
