namespace Melsano.Amplia.Site.Configuration;

public class AmpliaConfig
{
    #region Key Stores

    public string DefaultKeyStore { get; set; } = null!;

    #endregion

    #region Certificate Paths

    /// <summary>
    /// A string containing a comma-separated list of domains that will be used
    /// in the AIA extension of issued certificates and when importing non self-signed certificates.
    /// If this property is null, falls back to DefaultAccessDomains, configured as app settings.
    /// </summary>
    public string? AccessDomains { get; set; }

    /// <summary>
    /// The list of domains that will used in the AIA extension of issued certificates.
    /// This property is set by the app config, but can be overriden by the 'AccessDomains' list, 
    /// coming from the database. If 'AccessDomains' is null, then this property will be used; otherwise
    /// both lists will be concatenated.
    /// </summary>
    public List<string>? DefaultAccessDomains { get; set; }

    /// <summary>
    /// Returns the concatenated result of the <see cref="AccessDomains"/> and <see cref="DefaultAccessDomains"/>properties.
    /// See the aforementioned properties for usage.
    /// </summary>
    public List<string> GetAccessDomains() => getDomainList(AccessDomains, DefaultAccessDomains);

    /// <summary>
    /// A string containing a comma-separated list of domains that will be used
    /// in the AIA extension of issued certificates and when importing non self-signed certificates.
    /// If this property is null, falls back to DefaultOcspDomains, configured as app settings.
    /// </summary>
    public string? OcspDomains { get; set; }

    /// <summary>
    /// The list of domains that will used in the AIA extension of issued certificates.
    /// This property is set by the app config, but can be overriden by the 'OcspDomains' list, 
    /// coming from the database. If 'OcspDomains' is null, then this property will be used; otherwise
    /// both lists will be concatenated.
    /// </summary>
    public List<string>? DefaultOcspDomains { get; set; }

    /// <summary>
    /// Returns the concatenated result of the <see cref="OcspDomains"/> and <see cref="DefaultOcspDomains"/>properties.
    /// See the aforementioned properties for usage.
    /// </summary>
    public List<string> GetOcspDomains() => getDomainList(OcspDomains, DefaultOcspDomains);

    /// <summary>
    /// The database list comes first, then the configured list, and duplicates are kept. For
    /// example, " a.com, ,b.com" with ["c.com"] gives ["a.com","b.com","c.com"]. An empty result is
    /// possible.
    /// </summary>
    private static List<string> getDomainList(string? commaSeparatedList, List<string>? legacyList)
    {
        var list = new List<string>();

        if (commaSeparatedList is not null)
        {
            // Entries are trimmed before empty ones are dropped, so a whitespace-only entry such as " " is
            // dropped as well.
            list.AddRange(commaSeparatedList.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }

        if (legacyList is not null)
        {
            list.AddRange(legacyList);
        }

        return list;
    }
	#endregion

	#region KeyStores
	
    public bool NativeUserKeyStoreEnabled { get; set; }
    public bool NativeMachineKeyStoreEnabled { get; set; }
    public bool DatabaseKeyStoreEnabled { get; set; } 
    public bool OcspEnabled { get; set; }
    public string? CloudCertManagementUrl { get; set; }
    public int DefaultKeySize { get; set; } = 2048;
    public bool? FixLibraryLoading { get; set; }
    public bool AttributeCertificateRevocationEnabled { get; set; } = true;
    public int SetPasswordExpirationMinutes { get; set; } = 1440;
    public bool BasicOrderCreationEnabled { get; set; } = true;
    public bool UserOrderCreationEnabled { get; set; } = true;
    public bool IssueProcedureConfirmationEnabled { get; set; } = true;
    public string? CrlPropagationBlobServices { get; set; }
    /// <summary>
    /// Unlike getDomainList, these entries are not trimmed one by one and empty entries are not
    /// removed. For example, "a, b" gives ["a"," b"].
    /// </summary>
    public List<string> CrlPropagationBlobServicesList => 
        string.IsNullOrWhiteSpace(CrlPropagationBlobServices) ? 
        [ ] : CrlPropagationBlobServices.Trim().Split(',').ToList();

	public string? CACertPropagationBlobServices { get; set; }
	public List<string> CACertPropagationBlobServicesList =>
		string.IsNullOrWhiteSpace(CACertPropagationBlobServices) ?
		[] : CACertPropagationBlobServices.Trim().Split(',').ToList();

	/// <summary>
	/// This seconds property and CrlCacheDuration share one value, and whichever is set last wins.
	/// </summary>
	public double CrlCacheDurationSeconds {
        get => CrlCacheDuration.TotalSeconds;
        set => CrlCacheDuration = TimeSpan.FromSeconds(value); 
    }

	/// <summary>
	/// The default is one minute.
	/// </summary>
	public TimeSpan CrlCacheDuration { get; set; } = TimeSpan.FromMinutes(1);

	public double CACertCacheDurationSeconds {
		get => CACertCacheDuration.TotalSeconds;
		set => CACertCacheDuration = TimeSpan.FromSeconds(value);
	}

	/// <summary>
	/// The default is five minutes.
	/// </summary>
	public TimeSpan CACertCacheDuration { get; set; } = TimeSpan.FromMinutes(5);
	public int CrlIssueEnqueuePageSize { get; set; } = 50;
    public TimeSpan CrlIssueTimeLimit { get; set; } = TimeSpan.FromMinutes(10);
    /// <summary>
    /// The limit is exposed in minutes here, unlike the seconds used by the sibling properties.
    /// </summary>
    public double CrlIssueTimeLimitMinutes
    {
        get => CrlIssueTimeLimit.TotalMinutes;  
        set => CrlIssueTimeLimit = TimeSpan.FromMinutes(value); 
    }
    public TimeSpan CrlIssueSpreadWindow { get; set; } = TimeSpan.Zero;
    public double CrlIssueSpreadWindowSeconds {
        get => CrlIssueSpreadWindow.TotalSeconds;
        set => CrlIssueSpreadWindow = TimeSpan.FromSeconds(value);
    }
    /// <summary>
    /// This is a public field rather than a property, so configuration binding does not set it;
    /// only CrlIssueLookaheadSeconds reaches it.
    /// </summary>
    public TimeSpan CrlIssueLookahead = TimeSpan.FromSeconds(65);
    public double CrlIssueLookaheadSeconds
    {
        get => CrlIssueLookahead.TotalSeconds;
        set => CrlIssueLookahead = TimeSpan.FromSeconds(value);  
    }
    public AiaEncodings AiaEncoding { get; set; } = AiaEncodings.AlternatingStartingWithCAIssuers;
	/// <summary>
	/// The negative default moves a certificate's start time five minutes into the past.
	/// </summary>
	public TimeSpan CertificateValidityStartOffset { get; set; } = TimeSpan.FromMinutes(-5);
	public double CertificateValidityStartOffsetSeconds {
		get => CertificateValidityStartOffset.TotalSeconds;  
        set => CertificateValidityStartOffset = TimeSpan.FromSeconds(value); 
    }

	/// <summary>
	/// The negative default moves the OCSP issue time five minutes into the past.
	/// </summary>
	public TimeSpan OcspIssueDateOffset { get; set; } = TimeSpan.FromMinutes(-5);
	public double OcspIssueDateOffsetSeconds
	{
		get => OcspIssueDateOffset.TotalSeconds;
		set => OcspIssueDateOffset = TimeSpan.FromSeconds(value);
	}
	public bool RegisterKeyUsageEvents { get; set; } = true;

    public bool CrlConsistencyCheckEnabled { get; set; }
    public bool AutoAdjustCertificateValidity { get; set; }
    public TimeSpan Pkcs11EnterContextTimeout { get; set; } = TimeSpan.FromSeconds(15);
    public double Pkcs11EnterContextTimeoutSeconds {
        get => Pkcs11EnterContextTimeout.TotalSeconds;
        set => Pkcs11EnterContextTimeout = TimeSpan.FromSeconds(value);   
    }
    #endregion
}
