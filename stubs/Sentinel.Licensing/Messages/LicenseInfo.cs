// Stand-in for Sentinel.Licensing, which no registry here serves: the module counts a licence holds; with no key it holds none.
namespace Sentinel.Licensing.Messages
{
    public enum CalculatorModulesType
    {
        Freeform,
    }

    public class LicenseInfo
    {
        public bool Is2PlusModuleEnabled() => false;

        /// <summary>
        /// Null means unlimited; no key grants none of a module.
        /// </summary>
        public int? GetModuleAvailableCount(CalculatorModulesType moduleType) => 0;
    }
}
