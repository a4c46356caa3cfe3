/*
 * Identifies an upload by its Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api;

public class UploadFileRequest
{
    [Required]
    public Guid UploadId {get;set;}
}
