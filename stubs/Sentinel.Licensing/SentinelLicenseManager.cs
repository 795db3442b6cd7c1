// Stand-in for Sentinel.Licensing, which no registry here serves: a licence key that is never connected, so nothing is licensed.
using System;
using System.Collections.Generic;
using System.Linq;
using Sentinel.Licensing.Messages;

namespace Sentinel.Licensing
{
    /// <summary>
    /// Answers as a machine with no licence key: no key, no feature, no product. Setting products
    /// changes nothing.
    /// </summary>
    public class SentinelLicenseManager : ILicenseManager
    {
        private readonly CompanyBrand _companyBrand;

        public SentinelLicenseManager()
            : this(CompanyBrand.BlankOem)
        {
        }

        protected SentinelLicenseManager(CompanyBrand companyBrand)
        {
            _companyBrand = companyBrand;
        }

        public string HaspId => string.Empty;

        public LicenseInfo LicenseInfo { get; } = new LicenseInfo();

        public bool IsHaspKeyConnected() => false;

        public bool IsFeatureAvailable(Feature feature) => false;

        public bool IsAnyFeatureAvailable() => false;

        public bool IsAnyLegacyProductAvailable() => false;

        public bool IsLicenseExpired() => false;

        public bool IsDemoLicense() => false;

        public bool IsAcademicLicense() => false;

        public bool IsEducationalLicense() => false;

        public bool IsNotForResaleLicense() => false;

        /// <summary>
        /// With no licence loaded the neutral OEM brand is shown.
        /// </summary>
        public CompanyBrand GetCompanyBrand() => _companyBrand;

        public IReadOnlyList<LicensedProduct> GetAllProducts() =>
            Enum.GetValues(typeof(LicensedProduct)).Cast<LicensedProduct>().ToList();

        public IReadOnlyList<LicensedProduct> GetSupportedProducts() => Array.Empty<LicensedProduct>();

        public IReadOnlyList<LicensedProduct> GetLegacyProducts() => Array.Empty<LicensedProduct>();

        public void SetSupportedProducts(IEnumerable<LicensedProduct> products)
        {
            // Without a key there is nothing to write the products to.
        }
    }
}
