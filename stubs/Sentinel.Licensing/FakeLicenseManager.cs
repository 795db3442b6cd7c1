// Stand-in for Sentinel.Licensing, which no registry here serves: the development licence manager; here it refuses like the real one.
namespace Sentinel.Licensing
{
    /// <summary>
    /// Carries the given brand; the products set on it are not granted.
    /// </summary>
    public class FakeLicenseManager : SentinelLicenseManager
    {
        public FakeLicenseManager(CompanyBrand companyBrand)
            : base(companyBrand)
        {
        }
    }
}
