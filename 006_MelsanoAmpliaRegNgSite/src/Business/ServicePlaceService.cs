/*
 * Creates and updates service places and geocodes postal addresses. Create and update both pass
 * through a shared filler that copies request fields, optionally resolves an IBGE code, and stamps
 * the update time. Each then records an event, saves through the EF context and refreshes the
 * subscription cache, in that order. Address lookup is separate: it builds a query string for
 * Azure Maps and returns the first position found.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.ServicePlaces;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.SafClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using PhoneNumbers;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Transactions;
using System.Web;

namespace Melsano.AmpliaRegNg.Site.Business;

public class ServicePlaceService(
    AppDbContext dbContext,
    ModelConverter mc,
    AzureMapsClient azureMapsClient,
    ILogger<ServicePlaceService> logger,
    SubscriptionService subscriptionService,
    EntitiesRepository entitiesRepository,
    IOptions<MapsConfig> mapsConfig,
    ITimeProvider timeProvider,
    IOptions<OrderConfig> orderConfig,
    GeolocationService geolocationService) {

    /// <summary>
    /// Shared by create and update. A null Regulation clears all six regulation fields, including
    /// on update.
    /// </summary>
    private async Task fillBaseServicePlaceAsync(ServicePlace servicePlace, ServicePlaceBaseRequest request) {

        servicePlace.FillSubscription(request);
        servicePlace.Latitude = request.Latitude;
        servicePlace.Longitude = request.Longitude;
        servicePlace.AmbientType = request.AmbientType;
        servicePlace.StartTimeMinutes = request.StartTimeMinutes;
        servicePlace.EndTimeMinutes = request.EndTimeMinutes;
        servicePlace.ServiceNote = request.ServiceNote;
        servicePlace.AllowApiVisualization = request.AllowApiVisualization;
        servicePlace.ConfirmationAlwaysRequired = request.ConfirmationAlwaysRequired;
        servicePlace.RegulationOfficeNumber = request.Regulation?.OfficeNumber;
        servicePlace.RegulationDate = request.Regulation?.Date;
        servicePlace.RegulationSenderEntity = request.Regulation?.SenderEntity;
        servicePlace.RegulationProcessNumber = request.Regulation?.ProcessNumber;
        servicePlace.IsRegulationDeferred = request.Regulation?.IsDeferred;
        servicePlace.RegulationNote = request.Regulation?.Note;

        // When the setting is off, IbgeCode keeps its previous value.
        if (orderConfig.Value.EnableValidationReverseGeolocation) {
            // If either coordinate is missing, the code is resolved from the entity itself, which
            // has already been filled above. Otherwise it comes from reverse geolocation of the
            // request coordinates.
            servicePlace.IbgeCode = request.Latitude == null || request.Longitude == null
                ? await geolocationService.GetIbgeCodeAsync(servicePlace)
                : await geolocationService.GetIbgeCodeByReverseGeolocationAsync(request.Latitude!.Value, request.Longitude!.Value);
        }

        servicePlace.UpdateDate = timeProvider.Now;
    }

    public async Task<ServicePlaceSummary> CreateAsync(ServicePlaceCreateRequest request, User user) {

        // New places start Active, with a fresh Responsible, before the shared fields are applied.
        var servicePlace = new ServicePlace {
            Id = Guid.NewGuid(),
            Responsible = new Responsible { Id = Guid.NewGuid() },
            RegistrationAuthorityId = request.RegistrationAuthorityId,
            Type = request.Type,
            Status = SubscriptionStatus.Active,
            CreationDate = timeProvider.Now
        };

        await fillBaseServicePlaceAsync(servicePlace, request);

        entitiesRepository.AddEvent(user, EventTypes.ServicePlace_Created, servicePlace);
        dbContext.ServicePlaces.Add(servicePlace);
        await dbContext.SaveChangesAsync();
        // The cache refresh runs only after SaveChangesAsync completes, so a failed save leaves
        // the cache untouched.
        await subscriptionService.RefreshCachedAsync(servicePlace.Id);

        return mc.ToSummary(servicePlace);
    }

    /// <summary>
    /// Nothing adds servicePlace to the context here, so the save persists changes only if the
    /// entity is already tracked by dbContext.
    /// </summary>
    public async Task<ServicePlaceSummary> UpdateAsync(ServicePlace servicePlace, ServicePlaceBaseRequest request, User user) {

        // This check runs before any field is changed, so a rejection leaves the entity
        // unmodified.
        subscriptionService.ValidateCanUpdate(servicePlace);

        await fillBaseServicePlaceAsync(servicePlace, request);
        entitiesRepository.AddEvent(user, EventTypes.ServicePlace_Updated, servicePlace);
        await dbContext.SaveChangesAsync();
        await subscriptionService.RefreshCachedAsync(servicePlace.Id);

        return mc.ToSummary(servicePlace);
    }

    public async Task<GeoCoordinate?> GetLocationAddressAsync(AddressLocationRequest request) {

        // This check sits outside the try block, so the ApiException reaches the caller instead of
        // becoming null.
        if (!mapsConfig.Value.IsAzureConfigured()) {
            throw new ApiException(ErrorCodes.Address_MapNotConfigured, "Address lookup is currently disabled");
        }

        // For example, number "10", street "Main St", city "Springfield", state "SP" and zip
        // "01000-000" give "10 Main St,Springfield,SP,01000-000", which is then URL-encoded.
        var strQuery = new StringBuilder();
        strQuery.Append($"{request.Number} {request.Street},");
        strQuery.Append($"{request.City},");
        strQuery.Append($"{request.State},");
        strQuery.Append($"{request.ZipCode}");
        var query = strQuery.ToString();

        try {
            AddressLocation result = await azureMapsClient.GetSearchLocationAddressAsync(HttpUtility.UrlEncode(query));
            // Returns null when there are no results. Otherwise only the first result is used.
            return result.Results.FirstOrDefault()?.Position;
        } catch (Exception ex) {
            logger.LogWarning(ex, "Could not get location address for query: " + query);
            return null;
        }
    }
}
