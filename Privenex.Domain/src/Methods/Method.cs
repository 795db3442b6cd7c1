/*
 * Holds a measurement method's configuration, its image setup and a sorted list of probes. It
 * enforces rules on that list: probe ids must be unique, and there may be at most one anchor-point
 * probe, checked at construction and on each addition. Computed and input value configurations are
 * attached afterwards, and any computed value tied to a probe must name a probe that exists. The
 * concrete config type (2D or 3D) decides which joined mapper is built, and that mapper drives
 * checking and resetting of probes that map outside the image. Subclasses supply the results
 * folder, the recorded-data folder and the value converter.
 */
using System.Diagnostics.Contracts;
using System.IO;

using WpfCanvas.ProbeServices;

using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes.Reference;

using Sentinel.Licensing;

using GalriNor.Common;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Tracking;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Tracking.Options;
using GalriNor.Types.Geometry;

using MoreLinq;
using Utils.Common.Extensions;
using Utils.Logger;

namespace Privenex.Domain.Methods;

/// <summary>
/// Main configuration object for methods used in realtime and offline calibration applications.
/// <para>No serialization support by itself.</para>
/// </summary>
public abstract class Method: ISerializableEntity, IGenericEntity<string>
{
  private static readonly ILogger Log = LogManager.GetLogger(typeof(Method));

  /// <summary>
  /// Delegates to the config, so the method has no id of its own.
  /// </summary>
  [Pure]
  public string Id => MethodConfig.Id;

  /// <summary>
  /// Returns the folder path which used to store serialized measurement results.
  /// </summary>
  public abstract string GetResultsFolder(IAppFilePaths appFilePaths);

  /// <summary>
  /// The getter is true if any probe has the flag, and false when there are no probes. The setter
  /// pushes the value to every current probe, so probes added later keep their own setting.
  /// </summary>
  public bool PreventSerialization
  {
    get => Probes.Any(probe => probe.PreventSerialization);
    set
    {
      foreach (var probe in Probes)
        probe.PreventSerialization = value;
    }
  }

  public bool Is3D => MethodConfig is MethodConfig3D;
  public IMethodConfig MethodConfig { get; }
  public ImageSetup ImageSetup { get; }
  /// <summary>
  /// Exposes the same list instance that AddProbe and DeleteProbe change, so callers see those
  /// changes and the sort order.
  /// </summary>
  public IReadOnlyCollection<Probe> Probes => ProbeList;
  /// <summary>
  /// Both collections start empty and are only ever replaced as a whole by their setters.
  /// </summary>
  public IReadOnlyCollection<ComputedValueConfig> ComputedValues { get; private set; } = new List<ComputedValueConfig>();
  public IReadOnlyCollection<InputValueConfig> InputValues { get; private set; } = new List<InputValueConfig>();

  private List<Probe> ProbeList { get; }

  protected Method(IMethodConfig methodConfig, ImageSetup imageSetup, IReadOnlyCollection<Probe> probes)
  {
    // The probes argument is checked first, then the config, then the image setup, so a call with
    // several nulls reports probes.
    if(probes == null)
      throw new ArgumentNullException(nameof(probes));

    MethodConfig = methodConfig ?? throw new ArgumentNullException(nameof(methodConfig));
    ImageSetup = imageSetup ?? throw new ArgumentNullException(nameof(imageSetup));

    CheckAllProbesHaveUniqueIds(probes);
    CheckNoMoreThanOneAnchorPointProbeIsPresent(probes);

    // ToList makes a private copy, so sorting and later additions never touch the caller's
    // collection. The sort uses the probes' own IComparable order.
    ProbeList = probes.ToList();
    ProbeList.Sort(); // Use 'IComparable'
  }

  public void AddProbe(Probe probe)
  {
    if(probe == null)
      throw new ArgumentNullException(nameof(probe));

    // Ids are compared with string ==, which is ordinal and case-sensitive.
    if(ProbeList.Any(item => item.Id == probe.Id))
      throw new ArgumentException("Logic error - duplicate probe names are not allowed.", nameof(probe));

    // The anchor rule is checked on the existing probes plus the candidate before anything is
    // added, so a rejected probe leaves the list unchanged.
    CheckNoMoreThanOneAnchorPointProbeIsPresent(Probes.Concat(new[] { probe }));

    ProbeList.Add(probe);
    // Re-sorting after each add keeps the list in the same order the constructor produces.
    ProbeList.Sort(); // Use 'IComparable'
  }

  public void DeleteProbe(string probeId)
  {
    if(String.IsNullOrEmpty(probeId))
      throw new ArgumentException("The value cannot be null or empty.", nameof(probeId));

    // FindIndex returns -1 for an unknown id, and RemoveAt(-1) then throws
    // ArgumentOutOfRangeException.
    var probeIndex = ProbeList.FindIndex(p => p.Id == probeId);
    ProbeList.RemoveAt(probeIndex);
  }

  internal void SetValuesOnDeserialized(IProbeLayoutService[] probeLayoutServices)
  {
    // Each probe type is matched to its own layout service interface. The lookup runs inside the
    // lambda, so it only happens when probes of that type exist; Single then needs exactly one
    // such service. Extreme-line probes use First, so several services are allowed there and the
    // first one wins.
    Probes.OfType<BendLineProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<IBendLineLayoutService>().Single()));
    Probes.OfType<ExtremeLineProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<IExtremeLineLayoutService>().First()));
    Probes.OfType<TransLineProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<ITransLineLayoutService>().Single()));
    Probes.OfType<TorsionLineProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<ITorsionLineLayoutService>().Single()));
    Probes.OfType<CrackProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<ICrackProbeLayoutService>().Single()));
    Probes.OfType<DicAreaProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<IDicAreaLayoutService>().Single()));
    Probes.OfType<RodLineProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<IRodLineLayoutService>().Single()));
    Probes.OfType<RosetteProbe>().ForEach(o => o.SetValuesOnDeserialized(probeLayoutServices.OfType<IRosetteProbeLayoutService>().Single()));
  }

  /// <summary>
  /// Sets the probe values to be computed during program run-time.
  /// </summary>
  /// <param name="computedValueConfigs">The list of values to be computed.</param>
  public void SetComputedValues(IReadOnlyCollection<ComputedValueConfig> computedValueConfigs)
  {
    // Ids are compared with DistinctBy. For example, three configs with ids X, Y, X give 2
    // distinct against a count of 3, which throws.
    if(computedValueConfigs.DistinctBy(o => o.Id).Count() != computedValueConfigs.Count)
      throw new ArgumentException("Duplicity of computed values is forbidden!");

    // Frame-info, input and custom values are not tied to a probe and skip the existence check.
    // Any other value's ProbeId must belong to a current probe.
    var computedValuesWithProbeIds = computedValueConfigs.Where(val => !val.Id.IsFrameInfo && !val.Id.IsInput && !val.Id.IsCustomValue);
    CheckProbeIdsExist(computedValuesWithProbeIds.Select(val => val.Id.ProbeId));
    // The configs are stored only after both checks pass, so a failed call keeps the previous
    // collection.
    ComputedValues = computedValueConfigs;
  }

  public void SetInputValues(IReadOnlyCollection<InputValueConfig> inputValueConfigs)
  {
    // Unlike SetComputedValues, this does no duplicate or probe-existence check.
    InputValues = inputValueConfigs;
  }

  public ProbeValueId[] GetComputedValueTypes()
  {
    var computedInputValues = GetComputedInputValueTypes();
    var computedCustomValues = GetComputedCustomValueTypes();
    // Each probe pairs its id with every value type it computes. Probes are visited in their
    // sorted order.
    var withFrameInfo = Probes.SelectMany(probe => probe.ComputedValueTypes.Select(type => new ProbeValueId(probe.Id, type)));
    // The result lists input ids first, then custom ids, then the per-probe ids.
    return computedInputValues.Concat(computedCustomValues).Concat(withFrameInfo).ToArray();
  }

  public ProbeValueId[] GetComputedCustomValueTypes()
  {
    return ComputedValues
      .Where(v => v.Id.IsCustomValue)
      .Select(v => v.Id)
      .ToArray();
  }

  public ProbeValueId[] GetComputedInputValueTypes()
  {
    return ComputedValues
      .Where(v => v.Id.IsInput)
      .Select(v => v.Id)
      .ToArray();
  }

  private static void CheckAllProbesHaveUniqueIds(IEnumerable<Probe> probes)
  {
    if(probes == null)
      throw new ArgumentNullException(nameof(probes));

    // Every repeated id is collected, so one message reports all of them.
    var repeatedNames = probes.FindDuplicates(probe => probe.Id).ToList();
    if(repeatedNames.Count > 0)
      throw new ArgumentException($"One or more probes have same names: {repeatedNames.ToDelimitedString(",")}");
  }

  private static void CheckNoMoreThanOneAnchorPointProbeIsPresent(IEnumerable<Probe> probes)
  {
    // For example, two anchor-point probes give a count of 2, and the message reads "found 2".
    int anchorPointProbeCount = probes.Count(p => p is AnchorPointProbe);
    if(anchorPointProbeCount > 1)
      throw new ArgumentException(
          $"Only a single AnchorPointProbe can be computed at any one time, found {anchorPointProbeCount}.");
  }

  protected void CheckProbeIdsExist(IEnumerable<string> queriedProbeIds)
  {
    // This is a set difference. With probes {A, B} and queried ids {A, C, C}, what remains is {C},
    // which throws. An empty query always passes.
    var probeIds = Probes.Select(probe => probe.Id).ToHashSet();
    var remainingIds = queriedProbeIds.ToHashSet();
    remainingIds.ExceptWith(probeIds);
    if (remainingIds.Count > 0)
      throw new ArgumentException($"One or more output values belong to non-existent probes: {remainingIds.ToDelimitedString(",")}");
  }

  public virtual bool CheckLicenseOnLoaded(ILicenseManager licenseManager)
  {
    // A failing probe check returns false at once, so the stereo feature check below runs only
    // when every probe passes.
    if (Probes.Any(o => !o.CheckLicenseOnLoaded(licenseManager)))
    {
      Log.Warn($"Method [{Id}] contains at least one probe which is not included in the current license.");
      return false;
    }

    // Only 3D configs in Regular correspondence mode need the StereoCorrespondence feature. 2D
    // configs and other modes skip this check.
    if (MethodConfig is MethodConfig3D method3D && method3D.CorrespondenceFindingMode == CorrespondenceFindingMode.Regular)
    {
      if (!licenseManager.IsFeatureAvailable(Feature.StereoCorrespondence))
      {
        Log.Info($"Method [{Id}] uses regular correspondence finding mode which is not included in the current license.");
        return false;
      }
    }

    return true;
  }

  public JoinedMonoMapper CreateJoinedMapper2D()
  {
    // Throws when the config type does not match. CreatePositionChecker uses Is3D to avoid this.
    if(MethodConfig is not MethodConfig2D methodConfig)
      throw new InvalidOperationException("MethodConfig2D is required.");
    return methodConfig.CreateJoinedMapper(ImageSetup);
  }

  public JoinedStereoMapper CreateJoinedMapper3D()
  {
    if(MethodConfig is not MethodConfig3D methodConfig)
      throw new InvalidOperationException("MethodConfig3D is required.");
    return methodConfig.CreateJoinedMapper(ImageSetup);
  }

  /// <summary>
  /// All probes add their groups, in sorted order, to the one manager created from the config's
  /// ComputationOptions.
  /// </summary>
  internal OptionsGroupManager CreateComputationOptionsManager(IHasMajorImageDirection imageDirection)
  {
    if(MethodConfig.ComputationOptions == null)
      throw new InvalidOperationException("ComputationOptions must be set.");
    var manager = MethodConfig.ComputationOptions.GetOptionsManager();
    foreach(var probe in Probes)
    {
      probe.AddOptionsGroupsToManager(manager, MethodConfig.ComputationOptions, imageDirection);
    }
    return manager;
  }

  public IPointPositionChecker CreatePositionChecker()
  {
    return Is3D 
      ? PointPositionChecker.Create(CreateJoinedMapper3D())
      : PointPositionChecker.Create(CreateJoinedMapper2D());
  }

  public bool AnyProbeMapsOutsideOfImage()
  {
    // A new mapper and checker are built on every call. Use the overload to reuse a checker across
    // several queries.
    var checker = CreatePositionChecker();
    return AnyProbeMapsOutsideOfImage(checker);
  }

  public bool AnyProbeMapsOutsideOfImage(IPointPositionChecker checker)
  {
    return Probes.Any(p => p.MapsOutsideOfImage(checker));
  }

  public void ResetProbesPositionIfMappingIsOutOfImage()
  {
    var reset = false;
    // The converter is created before any mapper, so a converter failure stops the method before
    // probes are examined.
    var valueConverter = CreateValueConverter();
    Rectangle2D validWorldRect;
    IPointPositionChecker checker;
    if (Is3D)
    {
      var mapper = CreateJoinedMapper3D();
      // Only the first mapper's valid world rectangle is used, and it is the reset target for
      // every probe. If it is undefined, the method throws before any probe is changed.
      var rect = mapper.Mappers[0].ValidWorldRect;
      if (rect == null)
        throw new InvalidOperationException("Valid world rectangle is not defined.");
      validWorldRect = rect.Value;
      checker = PointPositionChecker.Create(mapper);
    }
    else
    {
      var mapper = CreateJoinedMapper2D();
      var rect = mapper.Mappers[0].ValidWorldRect;
      if (rect == null)
        throw new InvalidOperationException("Valid world rectangle is not defined.");
      validWorldRect = rect.Value;
      checker = PointPositionChecker.Create(mapper);
    }
    foreach (var probe in Probes)
    {
      // Only probes that map outside the image are reset. Others keep their position.
      if (probe.MapsOutsideOfImage(checker))
      {
        probe.ResetToRectangle(validWorldRect, valueConverter);
        reset = true;
      }
    }
    // One log line is written, however many probes were reset.
    if (reset)
      Log.Info("At least one probe position has been reset.");
  }

  /// <summary>
  /// Moves point probes on surface.
  /// </summary>
  public void SnapToSurface(IDisplayCoordinatesMapper3D mapper3D)
  {
    if (mapper3D == null)
      throw new ArgumentNullException(nameof(mapper3D));
    
    // Each probe decides for itself how, or whether, it snaps to the surface.
    foreach (var probe in Probes)
      probe.SnapToSurface(mapper3D);    
  }

  /// <summary>
  /// Returns the file path of the file which used to store recorded input values data, if such is available.
  /// </summary>
  public virtual string? GetRecordedInputValuesFilePath(IAppFilePaths appFilePaths)
  {
    // With no recorded-data folder the result is null. Otherwise the configured file name is
    // joined to that folder.
    var folder = GetRecordedDataFolder();
    if (folder == null)
      return null;
    return Path.Combine(folder, appFilePaths.InputValuesDataFileName);
  }

  protected abstract string? GetRecordedDataFolder();

  public abstract IValueConverter CreateValueConverter();
}
