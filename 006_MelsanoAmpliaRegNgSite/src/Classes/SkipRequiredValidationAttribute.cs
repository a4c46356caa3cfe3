/*
 * Method-level resource filter that sets the SkipRequiredValidation flag in HttpContext.Items
 * before model binding, for other code to read. It does nothing after the action runs.
 */
using System;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Melsano.AmpliaRegNg.Site.Classes;

[AttributeUsage(AttributeTargets.Method)]
public class SkipRequiredValidationAttribute : Attribute, IResourceFilter
{
    public void OnResourceExecuted(ResourceExecutedContext context) {}

    public void OnResourceExecuting(ResourceExecutingContext context)
    {
        context.HttpContext.Items["SkipRequiredValidation"] = true;
    }
}
