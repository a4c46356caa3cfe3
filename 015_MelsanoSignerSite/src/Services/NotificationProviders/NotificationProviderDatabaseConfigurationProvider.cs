/*
 * Holds notification provider settings supplied at runtime as a configuration source whose keys
 * match case-insensitively.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace Melsano.Signer.Site.Services.NotificationProviders;

public class NotificationProviderDatabaseConfigurationProvider : ConfigurationProvider {
    public void SetData(IDictionary<string, string> data) {
        Data = new Dictionary<string, string>(data, StringComparer.OrdinalIgnoreCase);
        // OnReload notifies listeners, so bound options pick up the new values.
        OnReload();
    }
    public bool HasData => Data.Count > 0;
}
