/*
 * Gives XAML the display name from the DisplayAttribute on a named property of a given type. The
 * property is found by reflection each time a value is requested.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows.Markup;

namespace Privenex.WpfUtils.MarkupExtensions
{
    public class DisplayNameExtension : MarkupExtension
    {
        public Type Type { get; }
        
        public string PropertyName { get; }

        public DisplayNameExtension(Type type, string propertyName)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var property = Type.GetProperty(PropertyName);
            // The lookup is a case-sensitive match on public instance or static properties. If no
            // property matches, it throws with the property name passed as the argument name.
            if (property is null) throw new ArgumentException($"Property has not been found on the {Type.Name} type.", PropertyName);

            return property.GetCustomAttribute<DisplayAttribute>().GetName();
        }
    }
}
