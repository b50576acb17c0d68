// Stand-in for nopCommerce's FluentValidation hook: validates each action argument with its registered
// IValidator<T> and puts the errors into the model state, as the admin controllers expect.
using FluentValidation;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Nop.Web;

/// <summary>
/// Runs the registered validators of the action arguments
/// </summary>
public class ModelValidationFilter : IAsyncActionFilter
{
    /// <summary>
    /// Validates the arguments, then runs the action
    /// </summary>
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        foreach (var argument in context.ActionArguments.Values.Where(argument => argument != null))
        {
            var validatorType = typeof(IValidator<>).MakeGenericType(argument.GetType());
            if (context.HttpContext.RequestServices.GetService(validatorType) is not IValidator validator)
                continue;

            var result = await validator.ValidateAsync(new ValidationContext<object>(argument));
            foreach (var error in result.Errors)
                context.ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
        }

        await next();
    }
}
