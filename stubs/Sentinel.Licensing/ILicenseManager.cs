// Stand-in for Sentinel.Licensing, which no registry here serves: the licence manager the program asks; every stand-in answer refuses.
using System.Collections.Generic;
using Sentinel.Licensing.Messages;

namespace Sentinel.Licensing
{
    public interface ILicenseManager
    {
        string HaspId { get; }

        LicenseInfo LicenseInfo { get; }

        bool IsHaspKeyConnected();

        bool IsFeatureAvailable(Feature feature);

        bool IsAnyFeatureAvailable();

        bool IsAnyLegacyProductAvailable();

        bool IsLicenseExpired();

        bool IsDemoLicense();

        bool IsAcademicLicense();

        bool IsEducationalLicense();

        bool IsNotForResaleLicense();

        CompanyBrand GetCompanyBrand();

        IReadOnlyList<LicensedProduct> GetAllProducts();

        IReadOnlyList<LicensedProduct> GetSupportedProducts();

        IReadOnlyList<LicensedProduct> GetLegacyProducts();

        void SetSupportedProducts(IEnumerable<LicensedProduct> products);
    }
}
