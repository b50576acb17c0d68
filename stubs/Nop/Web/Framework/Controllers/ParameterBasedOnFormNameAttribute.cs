// Stand-in for nopCommerce's Nop.Web.Framework.Controllers.ParameterBasedOnFormNameAttribute: sets a bool action parameter
// to whether the posted form carries the named value (e.g. "save-continue").
using Microsoft.AspNetCore.Mvc.Filters;

namespace Nop.Web.Framework.Controllers;

/// <summary>
/// Sets a bool action parameter from the presence of a form value
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
{
    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="formKeyName">Name of the form value</param>
    /// <param name="actionParameterName">Name of the bool action parameter</param>
    public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
    {
        FormKeyName = formKeyName;
        ActionParameterName = actionParameterName;
    }

    /// <summary>Gets the name of the form value</summary>
    public string FormKeyName { get; }

    /// <summary>Gets the name of the action parameter</summary>
    public string ActionParameterName { get; }

    /// <summary>
    /// Sets the action parameter before the action runs
    /// </summary>
    /// <param name="context">Action executing context</param>
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var request = context.HttpContext.Request;
        context.ActionArguments[ActionParameterName] = request.HasFormContentType && request.Form.ContainsKey(FormKeyName);
    }
}
