/*
 * Repository for global calibration settings that installs the CalibrationGridInfo surrogate
 * provider, so grid info inside the settings is written and read through its surrogate.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;

namespace Privenex.Domain.Persistence.Repositories
{
    public class GlobalCalibrationSettingsFileRepository : GlobalSettingsFileRepository<GlobalCalibrationSettings>
    {
        public GlobalCalibrationSettingsFileRepository(IAppFilePaths appFilePaths)
            : base(appFilePaths)
        {
            SurrogateProvider = new CalibrationGridInfoSurrogateProvider();
        }
    }
}
