// Stand-in for Sentinel.Licensing, which no registry here serves: the products a licence can hold.
using System;

namespace Sentinel.Licensing
{
    public enum LicensedProduct
    {
        LicenseResearch,
        PrivenexAutoCad,
        PrivenexMicroStation,
    }

    public static class LicensedProductExtensions
    {
        /// <summary>
        /// A product is obsolete when its member is marked [Obsolete].
        /// </summary>
        public static bool IsObsolete(this LicensedProduct product) =>
            typeof(LicensedProduct).GetField(product.ToString())?.IsDefined(typeof(ObsoleteAttribute), false) == true;
    }
}
