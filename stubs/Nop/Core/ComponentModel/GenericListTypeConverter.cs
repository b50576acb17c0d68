// Stand-in for nopCommerce's Nop.Core.ComponentModel.GenericListTypeConverter<T>: converts a list to and from a comma-separated
// string, so list settings (e.g. WidgetSettings.ActiveWidgetSystemNames) are stored as one value.
using System.ComponentModel;
using System.Globalization;

namespace Nop.Core.ComponentModel;

/// <summary>
/// Generic List type converter
/// </summary>
public partial class GenericListTypeConverter<T> : TypeConverter
{
    /// <summary>
    /// Registers the converter for List&lt;T&gt; with the TypeDescriptor
    /// </summary>
    public static void Register()
    {
        TypeDescriptor.AddAttributes(typeof(List<T>), new TypeConverterAttribute(typeof(GenericListTypeConverter<T>)));
    }

    /// <inheritdoc />
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    /// <inheritdoc />
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string text)
            return base.ConvertFrom(context, culture, value);

        var itemConverter = TypeDescriptor.GetConverter(typeof(T));
        return text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(item => (T)itemConverter.ConvertFromInvariantString(item))
            .ToList();
    }

    /// <inheritdoc />
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType != typeof(string))
            return base.ConvertTo(context, culture, value, destinationType);

        if (value is not IEnumerable<T> items)
            return string.Empty;

        var itemConverter = TypeDescriptor.GetConverter(typeof(T));
        return string.Join(",", items.Select(item => itemConverter.ConvertToInvariantString(item)));
    }
}
