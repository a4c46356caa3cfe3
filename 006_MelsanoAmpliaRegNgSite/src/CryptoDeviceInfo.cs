/*
 * Immutable value of provider, manufacturer, model and serial number, compared by value.
 */
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site;

public readonly record struct CryptoDeviceInfo(CryptoDeviceProviders Provider, string Manufacturer, string Model, string SerialNumber);
