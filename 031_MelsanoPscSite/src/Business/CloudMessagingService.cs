/*
 * Sends push notifications to devices through Firebase Cloud Messaging. The default Firebase app
 * is created lazily from a service-account JSON read from blob storage. A static semaphore is
 * shared by all instances, so only one caller at a time checks for and creates that app. SendAsync
 * checks that messaging is enabled and the device has a token, then ensures initialization and
 * sends a notification. The title and body are localized to the device's preferred language.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using Melsano.Commons.BlobStorage;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Notification = FirebaseAdmin.Messaging.Notification;

namespace Melsano.Psc.Site.Business;

public class CloudMessagingService
{
    /// <summary>
    /// Static, so creation of the process-wide default Firebase app is serialized across all
    /// service instances and requests.
    /// </summary>
    private static readonly SemaphoreSlim semaphore = new(1, 1);
    private readonly ExceptionBuilder exception;
    private readonly ILogger<CloudMessagingService> logger;
    private readonly IOptions<FirebaseConfig> firebaseConfig;
    private readonly IBlobStorage blobStorage;

    public CloudMessagingService(ExceptionBuilder exception,
        ILogger<CloudMessagingService> logger,
        IOptions<FirebaseConfig> firebaseConfig,
        IBlobStorage blobStorage)
    {
        this.exception = exception;
        this.logger = logger;
        this.firebaseConfig = firebaseConfig;
        this.blobStorage = blobStorage;
    }

    private async Task initializeDefaultInstanceAsync()
    {
        await semaphore.WaitAsync();
        try
        {
            // Once a default app exists the default messaging instance is non-null, so later
            // callers return here without reading blob storage again.
            if (FirebaseMessaging.DefaultInstance is not null)
                return;

            var jsonData = await blobStorage.GetAsync(firebaseConfig.Value.ServiceAccountJsonStorageFolder, firebaseConfig.Value.ServiceAccountJsonBlobName);

            // The blob's bytes are decoded as UTF-8 text before being parsed as the credential
            // JSON.
            var credential = GoogleCredential.FromJson(Encoding.UTF8.GetString(jsonData));

            FirebaseApp.Create(new AppOptions()
            {
                Credential = credential,
            });
        }
        catch (Exception ex)
        {
            // Failures are logged and rethrown. The finally block still releases the semaphore, so
            // the next call retries initialization.
            logger.LogError(ex, "Failed to initialize default firebase instance.");
            throw;
        }
        finally
        {
            semaphore.Release();
        }
    }

    public async Task SendAsync(Device device, LocalizedString subject, LocalizedString content,
        Dictionary<string, string> data = null, CancellationToken cancellationToken = default)
    {
        // Both checks run before initialization, so a disabled configuration or a device without a
        // token never touches blob storage or Firebase.
        if (!firebaseConfig.Value.IsCloudMessagingEnabled())
            throw new InvalidOperationException("Firebase Cloud Messaging is not enabled");
        if (string.IsNullOrEmpty(device.CloudMessagingToken))
            throw new InvalidOperationException($"Device {device.Id} has no CloudMessagingToken");

        await initializeDefaultInstanceAsync();

        // Title and body are set both in the general notification and in the Android section,
        // which also sets the icon name; data may be null.
        var message = new Message
        {
            Token = device.CloudMessagingToken,
            Notification = new Notification
            {
                Title = subject.ToLocalizedString(device.PreferredLanguageCode),
                Body = content.ToLocalizedString(device.PreferredLanguageCode)
            },
            Data = data,
            Android = new AndroidConfig
            {
                Notification = new AndroidNotification
                {
                    Title = subject.ToLocalizedString(device.PreferredLanguageCode),
                    Body = content.ToLocalizedString(device.PreferredLanguageCode),
                    Icon = "status_icon"
                }
            }
        };

        await FirebaseMessaging.DefaultInstance.SendAsync(message, cancellationToken);
    }
}
