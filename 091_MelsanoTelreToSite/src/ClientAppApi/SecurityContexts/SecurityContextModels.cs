/*
 * Models for security contexts. Input data holds a name, arbitrators, trusted roots to add or
 * delete, an optional timestamp tier and a revocation flag. The output model and summary describe
 * a saved context, and an operation result wraps success, an optional failure and the model.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.SecurityContexts;

public class SecurityContextData
{
    /// <summary>
    /// Validation rejects a missing name or one longer than 100 characters.
    /// </summary>
    [Required]
    [MaxLength(100)]
    public string Name { get; set; }

    /// <summary>
    /// Required, so a request without an arbitrators object fails validation; each flag inside
    /// defaults to false.
    /// </summary>
    [Required]
    public StandardArbitratorsModel AdditionalStandardArbitrators { get; set; }

    /// <summary>
    /// Roots to add arrive as uploads, while roots to delete are given as strings.
    /// </summary>
    public List<UploadModel> TrustedRootsToAdd { get; set; }

    public List<string> TrustedRootsToDelete { get; set; }

    public Guid? TimestampTierId { get; set; }

    /// <summary>
    /// Explicitly starts false, so a request that omits the flag keeps revocation-unknown handling
    /// off.
    /// </summary>
    public bool IgnoreRevocationStatusUnknown { get; set; } = false;
}

public class SecurityContextModel : SecurityContextSummary
{
    public string Description { get; set; }

    public StandardArbitratorsModel AdditionalStandardArbitrators { get; set; }

    public List<CertificateSummary> TrustedRoots { get; set; }

    public Guid? TimestampTierId { get; set; }

    public bool IgnoreRevocationStatusUnknown { get; set; } = false;
}

/// <summary>
/// Success and Failure are set separately, and Model is a plain property that may be left unset.
/// </summary>
public class SecurityContextOperationResult
{
    public bool Success { get; set; }
    public SecurityContextOperationFailures? Failure { get; set; }
    public SecurityContextModel Model { get; set; }
}

public class SecurityContextSummary
{
    public Guid Id { get; set; }
    public Guid? SubscriptionId { get; set; }
    public string Name { get; set; }
    public SecurityContextTypes Type { get; set; }
    public DateTimeOffset DateCreated { get; set; }
}

public class StandardArbitratorsModel
{
    public bool PkiBrazil { get; set; }
    public bool PkiBrazilExtended { get; set; }
    public bool GovBR { get; set; }
    public bool PkiItaly { get; set; }
    public bool WindowsServer { get; set; }
    public bool MelsanoTest { get; set; }
    public bool FendaVan { get; set; }
}
