// Stand-in for nopCommerce's validator extensions (Nop.Web.Framework.Validators): IsEmailAddress, and WithMessageAwait, a
// rule's message from a localized resource that is still being read.
using FluentValidation;

namespace Nop.Web.Framework.Validators;

/// <summary>
/// Represents the validator extensions
/// </summary>
public static class ValidatorExtensions
{
    /// <summary>
    /// Sets the rule's error message to the result of the task (awaited when the message is first needed)
    /// </summary>
    /// <param name="ruleBuilder">Rule builder</param>
    /// <param name="message">Task returning the message</param>
    /// <returns>The rule builder</returns>
    public static IRuleBuilderOptions<T, TProperty> WithMessageAwait<T, TProperty>(this IRuleBuilderOptions<T, TProperty> ruleBuilder, Task<string> message)
    {
        return ruleBuilder.WithMessage(_ => message.GetAwaiter().GetResult());
    }

    /// <summary>
    /// Requires the value to be a valid email address
    /// </summary>
    /// <param name="ruleBuilder">Rule builder</param>
    /// <returns>The rule builder options</returns>
    public static IRuleBuilderOptions<T, string> IsEmailAddress<T>(this IRuleBuilder<T, string> ruleBuilder)
    {
        return ruleBuilder.EmailAddress();
    }
}
