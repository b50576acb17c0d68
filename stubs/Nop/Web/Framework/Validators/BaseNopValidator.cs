// Stand-in for nopCommerce's Nop.Web.Framework.Validators.BaseNopValidator<T>: the base class of model validators.
using FluentValidation;

namespace Nop.Web.Framework.Validators;

/// <summary>
/// Represents the base model validator
/// </summary>
/// <typeparam name="TModel">Model type</typeparam>
public abstract partial class BaseNopValidator<TModel> : AbstractValidator<TModel> where TModel : class
{
}
