/*
 * Before an action runs, checks whether model binding or validation failed and, if so, skips the
 * action and returns a 400 JSON body of errors per model state key, with camel-cased names.
 */
#region Imports

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net;
using System.Net.Http;
using System.Security.Claims;

#endregion

namespace Melsano.Spa.Engine.Classes
{
    /// <summary>
    /// Validates the model state of the calling method.
    /// </summary>
    internal class ValidateModelStateAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// SerializableError is a dictionary, so ProcessDictionaryKeys is what camel-cases its
        /// keys: "Email" is written as "email".
        /// </summary>
        private static readonly DefaultContractResolver SharedContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = true } };

        private static readonly JsonSerializerSettings SerializerSettings = Microsoft.AspNetCore.Mvc.NewtonsoftJson.JsonSerializerSettingsProvider.CreateSerializerSettings();

        /// <summary>
        /// Runs once, so every filter instance shares one settings object.
        /// </summary>
        static ValidateModelStateAttribute()
        {
            SerializerSettings.ContractResolver = SharedContractResolver;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            if (!context.ModelState.IsValid)
            {
                // Setting Result stops the action from executing.
                context.Result = new JsonResult(new SerializableError(context.ModelState), SerializerSettings) { StatusCode = (int)HttpStatusCode.BadRequest };
            }
        }
    }
}
