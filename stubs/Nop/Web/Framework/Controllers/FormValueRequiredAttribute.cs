// Stand-in for nopCommerce's Nop.Web.Framework.Controllers.FormValueRequiredAttribute: selects a POST action only when the
// posted form carries one of the named values (the button that was pressed).
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Requires one of the named form values to select the action
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class FormValueRequiredAttribute : ActionMethodSelectorAttribute
{
    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="submitButtonNames">Names of the form values; one of them must be posted</param>
    public FormValueRequiredAttribute(params string[] submitButtonNames)
    {
        SubmitButtonNames = submitButtonNames ?? [];
    }

    /// <summary>Gets the names of the form values</summary>
    public string[] SubmitButtonNames { get; }

    /// <summary>
    /// Checks that the request is a form POST that carries one of the named values
    /// </summary>
    /// <param name="routeContext">Route context</param>
    /// <param name="action">Action descriptor</param>
    public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
    {
        var request = routeContext.HttpContext.Request;
        if (!HttpMethods.IsPost(request.Method) || !request.HasFormContentType)
            return false;

        var form = request.Form;

        return SubmitButtonNames.Any(name => form.ContainsKey(name));
    }
}
