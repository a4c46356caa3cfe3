/*
 * Stands in for a real provider by logging what would be sent, without calling any service.
 * SendTemplateMessageAsync looks up a template by name and language in the options, renders the
 * header, body and button URL through applyParameters and string.Format, and logs the results.
 * When error simulation is on, it throws at random according to ErrorRate. Otherwise it returns a
 * single message whose id embeds the recipient.
 */
using Melsano.Commons.Whatsapp.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Commons.Whatsapp.Providers
{
    class SimulatorWhatsappServiceProvider : IWhatsappServiceProvider
    {
        public const string ProviderType = "Simulator";

        private readonly IOptions<WhatsappSimulatorOptions> options;
        private readonly ILogger<SimulatorWhatsappServiceProvider> logger;

        public SimulatorWhatsappServiceProvider(IOptions<WhatsappSimulatorOptions> options, ILogger<SimulatorWhatsappServiceProvider> logger)
        {
            this.options = options;
            this.logger = logger;
        }

        public bool? IsConfigured()
        {
            // The configured state is just the Enabled flag, which defaults to true.
            return options.Value.Enabled;
        }

        public Task<WhatsappSendResponse> SendTemplateMessageAsync(string to, string templateName, List<string> headerParameters = null, List<string> bodyParameters = null, string buttonUrlParameter = null, string languageCode = null)
        {
            if (languageCode is null)
            {
                languageCode = WhatsappUtil.GetCurrentLanguageCode();
            }

            // Parameter lists are logged as quoted, comma-separated text, so a list of a and b
            // logs as "['a', 'b']", and a null list logs as null.
            logger.LogInformation("[WHATSAPP SIMULATION] Message delivery triggered to {Number} -- template: {TemplateName}, language: {LanguageCode}, headerParameters: {HeaderParameters}, bodyParameters: {BodyParameters}, buttonUrlParameter: {ButtonUrlParameter}", to, templateName, languageCode, headerParameters == null ? null : "[" + string.Join(", ", headerParameters.Select(p => "'" + p + "'")) + "]", bodyParameters == null ? null : "[" + string.Join(", ", bodyParameters.Select(p => "'" + p + "'")) + "]", buttonUrlParameter);
            // The key format matches the options dictionary: authenticationcode with "en" gives
            // "authenticationcode:en". The lookup is case-sensitive, and a miss only logs a
            // warning.
            var key = templateName + ":" + languageCode;
            if (options.Value.Templates.TryGetValue(key, out var template))
            {
                var h = applyParameters(template.HeaderFormat, headerParameters);
                var b = applyParameters(template.BodyFormat, bodyParameters);
                // Formatted only when both the parameter and the template's format are non-empty;
                // with the format "{0}" the URL is the parameter itself.
                var u = !string.IsNullOrEmpty(buttonUrlParameter) && !string.IsNullOrEmpty(template.ButtonUrlFormat) ?
                  string.Format(template.ButtonUrlFormat, buttonUrlParameter) : null;
                logger.LogInformation("[WHATSAPP SIMULATION] Template processing results -- header: '{Header}', body: '{Body}', buttonUrl: {ButtonUrl}", h, b, u);
            }
            else
            {
                logger.LogWarning("[WHATSAPP SIMULATION] Template '{TemplateName}' not found for language '{LanguageCode}'", templateName, languageCode);
            }

            // A new Random is made for each call, and NextDouble lies in [0, 1). An ErrorRate of
            // 0.05 fails about one call in twenty, 0 never fails and 1 always does.
            if (options.Value.SimulateErrors && ((new Random()).NextDouble() < options.Value.ErrorRate))
            {
                logger.LogWarning("[WHATSAPP SIMULATION] Simulating error sending message to {Number}", to);
                // Thrown before any Task is created, so it surfaces from the call itself rather
                // than from a faulted task.
                throw new Exception("Simulated error");
            }
            logger.LogInformation("[WHATSAPP SIMULATION] Simulation of message delivery to {Number} completed", to);
            WhatsappSendResponse response = new WhatsappSendResponse()
            {
                Messages = new List<WhatsappSendResponseMessage>() {
                      new WhatsappSendResponseMessage() { Id = "simulated to " + to }
                  }
            };
            return Task.FromResult(response);
        }

        /// <summary>
        /// Returns "" for a missing format, and returns the format untouched when there are no
        /// parameters or when formatting throws. For example, "Code {0}" with ["123"] gives "Code
        /// 123", while "{1}" with one parameter throws, is logged and comes back as "{1}". Extra
        /// parameters are ignored.
        /// </summary>
        private string applyParameters(string format, List<string> parameters)
        {
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }
            if (parameters == null || parameters.Count == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, parameters.ToArray());
            }
            catch (FormatException ex)
            {
                logger.LogWarning(ex, "[WHATSAPP SIMULATION] Error formatting template text. Format: '{Format}', Parameters count: {Count}", format, parameters.Count);
                return format;
            }
        }
    }
}
