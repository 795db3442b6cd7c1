// Stand-in for Utils.Common, which no registry here serves: the display text of an enum value.
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Utils.Common.Extensions
{
    public static class EnumDescriptionExtensions
    {
        /// <summary>
        /// The value's [Display(Name)], else its [Description], else empty: a value with neither shows no label.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DisplayAttribute>()?.GetName()
                   ?? field?.GetCustomAttribute<DescriptionAttribute>()?.Description
                   ?? string.Empty;
        }
    }
}
