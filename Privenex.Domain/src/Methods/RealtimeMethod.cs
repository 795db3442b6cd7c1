/*
 * Method subclass for realtime operation. It adds a measurement configuration, output value
 * configurations and a working directory. The working directory, once set, serves as the
 * recorded-data folder; until then it is null, and no recorded input values path is produced.
 * Results always go to the temporary measurement results folder. The license check tests the batch
 * computing mode before running the base checks.
 */
using System.Diagnostics.Contracts;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Measurement;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes.Reference;
using Utils.Logger;


namespace Privenex.Domain.Methods;

/// <summary>
/// Method configuration for realtime operation.
/// </summary>
public class RealtimeMethod : Method
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(RealtimeMethod));

    /// <summary>
    /// The cast cannot fail for instances built here, because both constructors only accept a
    /// CameraSetup.
    /// </summary>
    [Pure]
    public CameraSetup CameraSetup => (CameraSetup) ImageSetup;

    public RealtimeMeasurementConfig MeasurementConfig { get; }
    public IReadOnlyCollection<OutputValueConfig> OutputValues { get; private set; } = new List<OutputValueConfig>();

    private string? _workingDirectory;

    /// <summary>
    /// Starts with no probes and a default measurement configuration.
    /// </summary>
    public RealtimeMethod(IMethodConfig methodConfig, CameraSetup imageSetup)
      : base(methodConfig, imageSetup, [])
    {
      MeasurementConfig = new RealtimeMeasurementConfig();
    }

    public RealtimeMethod(
      IMethodConfig methodConfig,
      CameraSetup imageSetup,
      RealtimeMeasurementConfig measurementConfig,
      IReadOnlyCollection<Probe> probes)
      : base(methodConfig, imageSetup, probes)
    {
      MeasurementConfig = measurementConfig;
    }

    public void SetOutputValues(IReadOnlyCollection<OutputValueConfig> outputValueConfigs)
    {
      // The same filter as for computed values applies: only probe-bound outputs must reference
      // existing probes. No duplicate check is made.
      var outputValuesWithProbeIds = outputValueConfigs.Where(val => !val.ProbeValueId.IsFrameInfo
        && !val.ProbeValueId.IsInput && !val.ProbeValueId.IsCustomValue);
      CheckProbeIdsExist(outputValuesWithProbeIds.Select(val => val.ProbeValueId.ProbeId));
      OutputValues = outputValueConfigs;
    }

    public void ChangeWorkingDirectory(string workingDirectory)
    {
      // The path is stored as given, without validation, and becomes the folder returned by
      // GetRecordedDataFolder.
      _workingDirectory = workingDirectory;
    }

    public override bool CheckLicenseOnLoaded(Sentinel.Licensing.ILicenseManager licenseManager)
    {
      // A method with batch computing enabled fails without the RecordedMeasurement feature,
      // before any probe or stereo check runs.
      if (MeasurementConfig.IsBatchComputingModeEnabled && !licenseManager.IsFeatureAvailable(Sentinel.Licensing.Feature.RecordedMeasurement))
      {
        Log.Warn($"Method [{Id}] uses batch computing mode which is not included in the current license.");
        return false;
      }

      return base.CheckLicenseOnLoaded(licenseManager);
    }

    public override string GetResultsFolder(IAppFilePaths appFilePaths)
    {
      if (appFilePaths == null)
        throw new ArgumentNullException(nameof(appFilePaths));

      // Ignores the method itself; every realtime method shares the same temporary folder.
      return appFilePaths.TempMeasurementResultsFolder;
    }

    protected override string? GetRecordedDataFolder()
    {
      return _workingDirectory;
    }

    public override IValueConverter CreateValueConverter()
    {
      // The converter receives this method instance.
      return new RealtimeMethodValueConverter(this);
    }
  }
