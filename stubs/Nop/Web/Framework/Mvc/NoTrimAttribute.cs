// Stand-in for nopCommerce's NoTrimAttribute: marks a model property whose posted value must keep its spaces (e.g. a password).
namespace Nop.Web.Framework.Mvc;

/// <summary>
/// Marks a model property whose value is not trimmed
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NoTrimAttribute : Attribute
{
}
