// Stand-in for Utils.Common, which no registry here serves: the static form of the enum conversion that Privenex.Application's reference-probe updater calls.
using System;

namespace Utils.Common.Extensions
{
    public static class EnumUtilities
    {
        public static TEnum ConvertTo<TEnum>(Enum value) where TEnum : struct, Enum => value.ConvertTo<TEnum>();
    }
}
