using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;

namespace Melsano.TelreTo.Site.Controllers {
    /// <summary>
    /// Attribute used to flag an action or controller not to support form files (to avoid DoS attacks).
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Method)]
    internal class DisableFormValueModelBindingAttribute : Attribute, IResourceFilter {
        /// <summary>
        /// Runs before model binding, so removing these factories keeps form fields and uploaded
        /// files from being read into action parameters.
        /// </summary>
        public void OnResourceExecuting(ResourceExecutingContext context) {
            var factories = context.ValueProviderFactories;
            factories.RemoveType<FormValueProviderFactory>();
            factories.RemoveType<FormFileValueProviderFactory>();
            factories.RemoveType<JQueryFormValueProviderFactory>();
        }

        /// <summary>
        /// Nothing to undo after the action runs, since the removal only affects this request's
        /// context.
        /// </summary>
        public void OnResourceExecuted(ResourceExecutedContext context) {
        }
    }
}
