/*
 * Public lookup input in which a uid of at most 36 characters, the access key and the captcha are
 * required, while SubscriptionId is optional.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api.Documents;

public class DocumentPublicLookupRequest
{
    [Required]
    [MaxLength(36)]
    public string DocumentUid {get;set;} = null!;
    [Required]
    public string AccessKey {get;set;} = null!;
    [Required]
    public string Captcha {get;set;} = null!;
    public Guid? SubscriptionId {get;set;}
}
