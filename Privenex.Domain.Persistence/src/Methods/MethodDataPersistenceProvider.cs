/*
 * Converts method objects to and from the shapes that a DataContractSerializer writes, through an
 * ISerializationSurrogateProvider. MethodSurrogateProvider tells the serializer to use TSurrogate
 * wherever a T appears. It then hands each object to abstract conversions, which subclasses build
 * from the 2D or 3D config helpers and the value-config list helpers. After an
 * OfflineMethod2dSurrogate is read, its OnDeserialized hook fills in missing input values and
 * merges description, unit and tare between the input and computed lists. MethodSurrogate also
 * offers static upgrade helpers that fix the frame info entries and drop obsolete value configs. A
 * record info file from a record folder can be loaded separately, with null returned when it is
 * missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using Privenex.Domain.Devices;
using Privenex.Domain.Graphs;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Vectors;
using Privenex.Domain.Vibrography;
using GalriNor.Calibration.Pose;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using Utils.Common.Extensions;
using Privenex.Domain.Measurement;

namespace Privenex.Domain.Persistence.Methods
{
    /// <summary>
    /// Stored form of an input value config. GetInputValueConfigToSerialize never sets TareValue or
    /// TareAtStart, so they are left out when saving. On load they only matter to
    /// UpdateInputAndComputedValueConfigsToCurrentVersion, which moves them onto the matching
    /// computed config.
    /// </summary>
    [DataContract(Name = "InputValueConfig", Namespace = "")]
    public class InputValueConfigSurrogate
    {
        [DataMember(Name = "ProbeValueId", IsRequired = true)]
        public ProbeValueId Id { get; set; }

        [DataMember(Name = "Description", EmitDefaultValue = false)]
        public string? Description { get; set; }

        [DataMember(Name = "Unit", EmitDefaultValue = false)]
        public string? Unit { get; set; }

        /// <summary>
        /// Nullable, so a file without this element keeps null, and the merge step can tell "no
        /// tare" apart from a tare of zero.
        /// </summary>
        [DataMember(Name = "TareValue", EmitDefaultValue = false)]
        public double? TareValue { get; set; }

        [DataMember(Name = "TareAtStart", EmitDefaultValue = false)]
        public bool TareAtStart { get; set; }
    }

    /// <summary>
    /// Stored form of a computed value config. CustomDescription and CustomUnit are not set on save
    /// and are not read into ComputedValueConfig. On load they are only used to fill the matching
    /// input value config.
    /// </summary>
    [DataContract(Name = "ComputedValueConfig", Namespace = "")]
    public class ComputedValueConfigSurrogate
    {
        [DataMember(Name = "ProbeValueId", IsRequired = true)]
        public ProbeValueId Id { get; set; }

        /// <summary>
        /// Marked IsRequired, so the serializer throws a SerializationException when the element is
        /// absent, unlike the optional members below.
        /// </summary>
        [DataMember(Name = "AveragingSec", IsRequired = true)]
        public decimal AveragingSec { get; set; }

        [DataMember(Name = "TareValue", EmitDefaultValue = false)]
        public double TareValue { get; set; }

        [DataMember(Name = "TareAtStart", EmitDefaultValue = false)]
        public bool TareAtStart { get; set; }

        [DataMember(Name = "ThresholdValue", EmitDefaultValue = false)]
        public decimal ThresholdValue { get; set; }

        [DataMember(Name = "ThresholdCondition", EmitDefaultValue = false)]
        public ThresholdConditionType ThresholdCondition { get; set; }

        [DataMember(Name = "CustomDescription", EmitDefaultValue = false)]
        public string? CustomDescription { get; set; }

        [DataMember(Name = "CustomUnit", EmitDefaultValue = false)]
        public string? CustomUnit { get; set; }
    }

    /// <summary>
    /// Carries the distance as it is, unlike the 2D contract, which stores twice the distance under
    /// another name.
    /// </summary>
    [DataContract(Name = "MethodConfig3D", Namespace = "")]
    public class MethodConfig3dSurrogate : MethodConfigSurrogate
    {
        [DataMember(Name = "CalibrationName", IsRequired = true)]
        public string CalibrationName { get; set; } = null!;

        [DataMember(Name = "DistanceToMeasuringPlane", IsRequired = false)]
        public decimal DistanceToMeasuringPlane { get; set; }

        /// <summary>
        /// The element name differs from the property name, and the element name is what the stored
        /// files depend on. The property is not nullable, so a file without the element yields the
        /// enum default.
        /// </summary>
        [DataMember(Name = "WorkingDistanceType", IsRequired = false)]
        public PlaneOffsetType PlaneOffsetType { get; set; }

        [DataMember(Name = "MethodNotes", IsRequired = true)]
        public string MethodNotes { get; set; } = null!;

        [DataMember(Name = "IsDataSavingActive", IsRequired = false)]
        public bool IsResultsSavingActive { get; set; }

        [DataMember(Name = "VectorOptions", IsRequired = false)]
        public VectorDisplayOptions VectorOptions { get; set; } = null!;

        [DataMember(Name = "VibrographyOptions", IsRequired = false)]
        public VibrographyOptions VibrographyOptions { get; set; } = null!;

        [DataMember(Name = "AdjustableGraphConfig", IsRequired = false)]
        public AdjustableGraphConfig AdjustableGraphConfig { get; set; } = null!;

        [DataMember(Name = "CorrespondenceFindingMode", IsRequired = false)]
        public CorrespondenceFindingMode CorrespondenceFindingMode { get; set; }
    }

    /// <summary>
    /// The KnownType attributes let the serializer resolve either derived config when a member is
    /// declared as this abstract base.
    /// </summary>
    [DataContract(Name = "MethodConfig", Namespace = "")]
    [KnownType(typeof(MethodConfig2dSurrogate))]
    [KnownType(typeof(MethodConfig3dSurrogate))]
    public abstract class MethodConfigSurrogate
    {
    }

    /// <summary>
    /// The 2D config keeps the contract name "MethodDescription", so the element name does not
    /// match the class name.
    /// </summary>
    [DataContract(Name = "MethodDescription", Namespace = "")]
    public class MethodConfig2dSurrogate : MethodConfigSurrogate
    {
        [DataMember(Name = "CalibrationName", IsRequired = true)]
        public string CalibrationName { get; set; } = null!;

        [DataMember(Name = "IncrementalCoordinateSystem", IsRequired = false)]
        public RigidPose3D IncrementalCoordinateSystem { get; set; } = default!;

        /// <summary>
        /// Holds twice the in-memory DistanceToMeasuringPlane. For example, a distance of 1.5 is
        /// written as 3.0 and read back as 3.0 / 2 = 1.5.
        /// </summary>
        [DataMember(Name = "SpecimenThickness", IsRequired = true)]
        public decimal SpecimenThickness { get; set; }

        /// <summary>
        /// GetMethodConfigToSerialize never sets this, so it is written as false. On load it is
        /// consulted only when the WorkingDistanceType element is absent.
        /// </summary>
        [DataMember(Name = "UseDistanceNotThickness")]
        public bool UseDistanceNotThickness { get; set; }

        /// <summary>
        /// Nullable so that a file without the element reads as null, which triggers the fallback
        /// to UseDistanceNotThickness in GetDeserializedMethodConfig.
        /// </summary>
        [DataMember(Name = "WorkingDistanceType")]
        public PlaneOffsetType? PlaneOffsetType { get; set; }

        [DataMember(Name = "MethodNotes", IsRequired = true)]
        public string MethodNotes { get; set; } = null!;

        [DataMember(Name = "IsDataSavingActive", IsRequired = false)]
        public bool IsResultsSavingActive { get; set; }

        [DataMember(Name = "VectorOptions", IsRequired = false)]
        public VectorDisplayOptions VectorOptions { get; set; } = null!;

        [DataMember(Name = "VibrographyOptions", IsRequired = false)]
        public VibrographyOptions VibrographyOptions { get; set; } = null!;

        [DataMember(Name = "AdjustableGraphConfig", IsRequired = false)]
        public AdjustableGraphConfig AdjustableGraphConfig { get; set; } = null!;

        /// <summary>
        /// The serializer does not run constructors or property initializers, so without this hook
        /// a missing element would leave the pose at its default. Set before the members are read,
        /// identity is what remains when the element is absent, and a present element overwrites
        /// it.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            IncrementalCoordinateSystem = RigidPose3D.Identity;
        }
    }

    /// <summary>
    /// The KnownType list names the four concrete method surrogates the serializer may meet where
    /// the base type is declared. The static helpers upgrade lists read from older files.
    /// </summary>
    [DataContract(Name = "MethodSurrogate", Namespace = "")]
    [KnownType(typeof(RealtimeMethod2dSurrogate))]
    [KnownType(typeof(RealtimeMethod3dSurrogate))]
    [KnownType(typeof(OfflineMethod2dSurrogate))]
    [KnownType(typeof(OfflineMethod3dSurrogate))]
    public abstract class MethodSurrogate
    {
        /// <summary>
        /// Used when a file has no input value list. Each computed entry whose Id is an input
        /// becomes an input config carrying its CustomDescription and CustomUnit. Tare stays on the
        /// computed entry. Null input gives null, and an empty list gives an empty list.
        /// </summary>
        protected static List<InputValueConfigSurrogate>? CreateInputValuesFromComputedValues(IReadOnlyList<ComputedValueConfigSurrogate>? computedValues)
        {
            if (computedValues is null)
                return null;

            return computedValues.Where(item => item.Id.IsInput)
                .Select(item => new InputValueConfigSurrogate
                {
                    Id = item.Id,
                    Description = item.CustomDescription,
                    Unit = item.CustomUnit
                })
                .ToList();
        }

        /// <summary>
        /// Makes sure the list holds the three frame info entries in the order given by
        /// GetExpectedFrameInfoValueConfigs. A null list becomes a new list of just those three
        /// defaults.
        /// </summary>
        protected static List<ComputedValueConfigSurrogate>? InitializeFrameInfoConfigs(
            List<ComputedValueConfigSurrogate>? computedValues)
        {
            if (computedValues is null)
                return GetExpectedFrameInfoValueConfigs().ToList();

            // Only the frame info entries are compared, so their position among other entries does
            // not matter. [X, FrameId, AbsoluteTimeStampSeconds, RelativeTimeStampSeconds] matches
            // and comes back as the same list instance.
            var frameInfoConfigs = computedValues
                .Where(item => item.Id.IsFrameInfo)
                .ToArray();

            var expectedConfigs = GetExpectedFrameInfoValueConfigs()
                .ToArray();

            // SequenceEqual compares the Ids, so a match needs the same Ids in the same order.
            // When they differ, the frame info items found are replaced by fresh
            // default configs, and any tare or threshold set on them is dropped.
            if (frameInfoConfigs.Select(item => item.Id).SequenceEqual(expectedConfigs.Select(item => item.Id)))
                return computedValues;

            // Return an updated list with valid frame info config items
            return expectedConfigs
                .Concat(computedValues.Except(frameInfoConfigs))
                .ToList();
        }

        /// <summary>
        /// Merges each input config with the computed config of the same Id and skips inputs that
        /// have none. SingleOrDefault throws InvalidOperationException if two computed configs
        /// share an Id. The method does nothing unless both lists are present.
        /// </summary>
        protected static void UpdateInputAndComputedValueConfigsToCurrentVersion(
            IReadOnlyList<InputValueConfigSurrogate>? inputValues,
            IReadOnlyList<ComputedValueConfigSurrogate>? computedValues)
        {
            if (inputValues is null || computedValues is null) return;

            foreach (var inputValueConfig in inputValues)
            {
                var computedValueConfig = computedValues.SingleOrDefault(item => item.Id == inputValueConfig.Id);

                if (computedValueConfig is null)
                    continue;

                // Fills only what the input config lacks, so a description or unit already stored
                // on the input wins over the computed one.
                inputValueConfig.Description ??= computedValueConfig.CustomDescription;
                inputValueConfig.Unit ??= computedValueConfig.CustomUnit;

                // A tare stored on the input overrides the computed tare. A null tare leaves the
                // computed value as it was.
                if (inputValueConfig.TareValue is not null)
                    computedValueConfig.TareValue = inputValueConfig.TareValue.Value;

                // The OR means a computed config that already tares at start keeps doing so, and
                // an input flag can only switch it on.
                computedValueConfig.TareAtStart |= inputValueConfig.TareAtStart;
            }
        }

        protected static void RemoveObsoleteComputedValueConfigs(List<ComputedValueConfigSurrogate>? computedValues)
        {
            if (computedValues is null) return;

            // ToList takes a snapshot first, because removing from a List while enumerating it
            // throws InvalidOperationException. The removal happens in place, so the caller's list
            // changes.
            foreach (var item in computedValues.Where(item => item.Id.ValueType.IsObsolete()).ToList())
                computedValues.Remove(item);
        }

        protected static void RemoveObsoleteOutputValueConfigs(List<OutputValueConfig>? outputValues)
        {
            if (outputValues is null) return;

            // Same snapshot-then-remove pattern as for computed values, keyed on the output's
            // ProbeValueId.
            foreach (var item in outputValues.Where(item => item.ProbeValueId.ValueType.IsObsolete()).ToList())
                outputValues.Remove(item);
        }

        /// <summary>
        /// The order of the yields defines the expected frame info order. Each enumeration creates
        /// new instances, so callers never share them.
        /// </summary>
        private static IEnumerable<ComputedValueConfigSurrogate> GetExpectedFrameInfoValueConfigs()
        {
            yield return new ComputedValueConfigSurrogate { Id = ProbeValueId.FrameId };
            yield return new ComputedValueConfigSurrogate { Id = ProbeValueId.AbsoluteTimeStampSeconds };
            yield return new ComputedValueConfigSurrogate { Id = ProbeValueId.RelativeTimeStampSeconds };
        }
    }

    /// <summary>
    /// The contract name "OfflineMethod" carries no 2D suffix.
    /// </summary>
    [DataContract(Name = "OfflineMethod", Namespace = "")]
    public class OfflineMethod2dSurrogate : MethodSurrogate
    {
        [DataMember(Name = "MethodConfig", IsRequired = true)]
        public MethodConfig2dSurrogate MethodConfig { get; set; } = null!;

        [DataMember(Name = "ImageSetup", IsRequired = true)]
        public ImageSetup ImageSetup { get; set; } = null!;

        [DataMember(Name = "GlobalComputationOptions")]
        public GlobalComputationOptions? ComputationOptions { get; set; }

        [DataMember(Name = "Probes")]
        public List<Probe>? Probes { get; set; }

        [DataMember(Name = "ComputedValues")]
        public List<ComputedValueConfigSurrogate>? ComputedValues { get; set; }

        [DataMember(Name = "InputValues")]
        public List<InputValueConfigSurrogate>? InputValues { get; set; }

        [DataMember(Name = "RecordInfo")]
        public RecordInfo? RecordInfo { get; set; }

        /// <summary>
        /// Runs once all members are read. Input values are derived first when the file had none,
        /// so the merge below always has a list to work on whenever ComputedValues exists.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (InputValues is null)
                InputValues = CreateInputValuesFromComputedValues(ComputedValues);

            UpdateInputAndComputedValueConfigsToCurrentVersion(InputValues, ComputedValues);
        }
    }

    public abstract class Method2dSurrogateProvider<T, TSurrogate> : MethodSurrogateProvider<T, TSurrogate>
        where T : Method where TSurrogate : MethodSurrogate
    {
        /// <summary>
        /// DistanceToMeasuringPlane is doubled into SpecimenThickness, and the incremental
        /// coordinate system is stored as the world-to-camera transform turned into a rigid pose.
        /// </summary>
        protected MethodConfig2dSurrogate GetMethodConfigToSerialize(MethodConfig2D methodConfig2D)
        {
            return new MethodConfig2dSurrogate
            {
                CalibrationName = methodConfig2D.CalibrationName,
                SpecimenThickness = methodConfig2D.DistanceToMeasuringPlane * 2,
                PlaneOffsetType = methodConfig2D.PlaneOffsetType,
                MethodNotes = methodConfig2D.MethodNotes,
                IsResultsSavingActive = methodConfig2D.IsResultsSavingActive,
                VectorOptions = methodConfig2D.VectorOptions,
                VibrographyOptions = methodConfig2D.VibrographyOptions,
                AdjustableGraphConfig = methodConfig2D.AdjustableGraphConfig,
                IncrementalCoordinateSystem = methodConfig2D.IncrementalCoordinateSystem.WorldToCamera.ToRigidPose()
            };
        }

        /// <summary>
        /// Reverses the saving step: the thickness is halved back into the distance, and the pose
        /// is rebuilt from the world-to-camera transform. If WorkingDistanceType is absent, the
        /// offset type comes from the flag. For example, SpecimenThickness 4 with the flag false
        /// gives distance 2 and FlatSpecimenThickness.
        /// </summary>
        protected MethodConfig2D GetDeserializedMethodConfig(MethodConfig2dSurrogate surrogate)
        {
            var methodConfig = new MethodConfig2D(String.Empty, surrogate.CalibrationName,
                surrogate.SpecimenThickness / 2,
                surrogate.PlaneOffsetType ??
                               (surrogate.UseDistanceNotThickness ? PlaneOffsetType.DistanceToMeasuringPlane : PlaneOffsetType.FlatSpecimenThickness),
                surrogate.MethodNotes) {IsResultsSavingActive = surrogate.IsResultsSavingActive,
                IncrementalCoordinateSystem = ObjectPose.FromWorldToCamera(surrogate.IncrementalCoordinateSystem.ToRigidTransform3D())
            };

            // An optional element that was absent leaves its surrogate property null. These checks
            // keep the config's own value in that case instead of assigning null.
            if (surrogate.VectorOptions is not null) 
                methodConfig.VectorOptions = surrogate.VectorOptions;

            if (surrogate.VibrographyOptions is not null) 
                methodConfig.VibrographyOptions = surrogate.VibrographyOptions;

            if (surrogate.AdjustableGraphConfig is not null) 
                methodConfig.AdjustableGraphConfig = surrogate.AdjustableGraphConfig;

            return methodConfig;
        }
    }

    /// <summary>
    /// The 3D counterpart keeps the distance unscaled and has no incremental coordinate system, but
    /// it does carry CorrespondenceFindingMode.
    /// </summary>
    public abstract class Method3dSurrogateProvider<T, TSurrogate> : MethodSurrogateProvider<T, TSurrogate>
        where T : Method where TSurrogate : MethodSurrogate
    {
        protected MethodConfig3dSurrogate GetMethodConfigToSerialize(MethodConfig3D methodConfig3D)
        {
            return new MethodConfig3dSurrogate
            {
                CalibrationName = methodConfig3D.CalibrationName,
                DistanceToMeasuringPlane = methodConfig3D.DistanceToMeasuringPlane,
                PlaneOffsetType = methodConfig3D.PlaneOffsetType,
                MethodNotes = methodConfig3D.MethodNotes,
                IsResultsSavingActive = methodConfig3D.IsResultsSavingActive,
                VectorOptions = methodConfig3D.VectorOptions,
                VibrographyOptions = methodConfig3D.VibrographyOptions,
                AdjustableGraphConfig = methodConfig3D.AdjustableGraphConfig,
                CorrespondenceFindingMode = methodConfig3D.CorrespondenceFindingMode
            };
        }

        /// <summary>
        /// The surrogate's PlaneOffsetType is not nullable, so there is no fallback here. An absent
        /// element passes the enum default into the constructor.
        /// </summary>
        protected MethodConfig3D GetDeserializedMethodConfig(MethodConfig3dSurrogate surrogate)
        {
            MethodConfig3D methodConfig;

            methodConfig = new MethodConfig3D(String.Empty, surrogate.CalibrationName, surrogate.DistanceToMeasuringPlane,
                surrogate.PlaneOffsetType, surrogate.CorrespondenceFindingMode ,surrogate.MethodNotes)
            {
                IsResultsSavingActive = surrogate.IsResultsSavingActive
            };

            if (surrogate.VectorOptions is not null)
                methodConfig.VectorOptions = surrogate.VectorOptions;

            if (surrogate.VibrographyOptions is not null)
                methodConfig.VibrographyOptions = surrogate.VibrographyOptions;

            if (surrogate.AdjustableGraphConfig is not null)
                methodConfig.AdjustableGraphConfig = surrogate.AdjustableGraphConfig;

            return methodConfig;
        }
    }

    /// <summary>
    /// The serializer calls GetSurrogateType to learn which contract to use, GetObjectToSerialize
    /// while writing, and GetDeserializedObject after reading. Subclasses supply only the two typed
    /// conversions.
    /// </summary>
    public abstract class MethodSurrogateProvider<T, TSurrogate> : ISerializationSurrogateProvider
        where T : Method where TSurrogate : MethodSurrogate
    {
        private const string LegacyRecordInfoFileName = "Record.info";

        protected abstract TSurrogate GetObjectToSerialize(T method);

        protected abstract T GetDeserializedObject(TSurrogate surrogate);

        /// <summary>
        /// IsAssignableFrom also maps subclasses of T to TSurrogate. Every other type passes
        /// through unchanged, so one provider can sit in a graph holding many types.
        /// </summary>
        public Type GetSurrogateType(Type type)
        {
            if (typeof(T).IsAssignableFrom(type))
                return typeof(TSurrogate);

            return type;
        }

        /// <summary>
        /// Objects that are not a T are returned as they came, mirroring GetDeserializedObject.
        /// </summary>
        public object? GetObjectToSerialize(object obj, Type targetType)
        {
            if (obj is T method)
                return GetObjectToSerialize(method);

            return obj;
        }

        /// <summary>
        /// Only objects of the surrogate type are converted back. Anything else is returned as it
        /// came.
        /// </summary>
        public object? GetDeserializedObject(object obj, Type targetType)
        {
            if (obj is TSurrogate surrogate)
                return GetDeserializedObject(surrogate);

            return obj;
        }

        /// <summary>
        /// Select keeps the source order, so the saved list has the same order as the in-memory
        /// configs.
        /// </summary>
        protected List<ComputedValueConfigSurrogate> GetComputedValueConfigsToSerialize(
            IEnumerable<ComputedValueConfig> computedValueConfigs)
        {
            return computedValueConfigs.Select(GetComputedValueConfigToSerialize).ToList();
        }

        protected List<ComputedValueConfig> GetDeserializedComputedValueConfigs(
            IEnumerable<ComputedValueConfigSurrogate> surrogates)
        {
            return surrogates.Select(GetDeserializedComputedValueConfig).ToList();
        }

        /// <summary>
        /// CustomDescription and CustomUnit are left null, so EmitDefaultValue = false keeps them
        /// out of the output.
        /// </summary>
        private static ComputedValueConfigSurrogate GetComputedValueConfigToSerialize(
            ComputedValueConfig computedValueConfig)
        {
            return new ComputedValueConfigSurrogate
            {
                Id = computedValueConfig.Id,
                AveragingSec = computedValueConfig.AveragingSec,
                TareValue = computedValueConfig.TareValue,
                TareAtStart = computedValueConfig.TareAtStart,
                ThresholdValue = computedValueConfig.ThresholdValue,
                ThresholdCondition = computedValueConfig.ThresholdCondition
            };
        }

        private static ComputedValueConfig GetDeserializedComputedValueConfig(ComputedValueConfigSurrogate surrogate)
        {
            return new ComputedValueConfig(surrogate.Id)
            {
                AveragingSec = surrogate.AveragingSec,
                TareValue = surrogate.TareValue,
                TareAtStart = surrogate.TareAtStart,
                ThresholdValue = surrogate.ThresholdValue,
                ThresholdCondition = surrogate.ThresholdCondition
            };
        }

        protected List<InputValueConfigSurrogate> GetInputValueConfigsToSerialize(
            IEnumerable<InputValueConfig> inputValueConfigs)
        {
            return inputValueConfigs.Select(GetInputValueConfigToSerialize).ToList();
        }

        protected List<InputValueConfig> GetDeserializedInputValueConfigs(
            IEnumerable<InputValueConfigSurrogate> surrogates)
        {
            return surrogates.Select(GetDeserializedInputValueConfig).ToList();
        }

        /// <summary>
        /// The tare fields stay at their defaults, so they are omitted from the output.
        /// </summary>
        private static InputValueConfigSurrogate GetInputValueConfigToSerialize(
            InputValueConfig inputValueConfig)
        {
            return new InputValueConfigSurrogate
            {
                Id = inputValueConfig.Id,
                Description = inputValueConfig.Description,
                Unit = inputValueConfig.Unit
            };
        }

        private static InputValueConfig GetDeserializedInputValueConfig(InputValueConfigSurrogate surrogate)
        {
            return new InputValueConfig(surrogate.Id)
            {
                Description = surrogate.Description,
                Unit = surrogate.Unit
            };
        }

        /// <summary>
        /// Looks for the legacy record info file directly inside the given folder and returns null
        /// when there is no such file.
        /// </summary>
        protected static RecordInfo? LoadLegacyRecordInfo(string recordFolderPath)
        {
            var recordInfoFilePath = Path.Combine(recordFolderPath, LegacyRecordInfoFileName);

            if (File.Exists(recordInfoFilePath) is false)
                return null;

            // Any exception thrown while reading or parsing, including the file vanishing after
            // the existence check, yields null rather than escaping.
            try
            {
                var recordInfoContent = File.ReadAllText(recordInfoFilePath);
                return StringTextSerializer.FromXmlString<RecordInfo>(recordInfoContent, null, null);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
