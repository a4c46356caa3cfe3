/*
 * Sends any model asynchronously, using the given API sender configuration.
 */
using Melsano.Psc.Api.Configuration;

namespace Melsano.Psc.Site.Services;

public interface IApiSender {

    Task SendAsync(ApiSenderConfiguration apiSenderConfig, object model);
}
