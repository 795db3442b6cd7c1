/*
 * Abstract base for probes that holds identity (Id and optional Alias), the selected computed
 * output types, point computation options and the 3D flag. It defines the geometry, licensing and
 * update operations that derived probes implement. Output types are set only through
 * SetComputedValueTypes, which rejects duplicates and unsupported types and derives how many
 * previous computation steps the outputs need. The constructor and deserialization both run
 * PostInitialize to fill defaults, and after loading the stored outputs are filtered against
 * SupportedValueTypes. Freezing blocks TryUpdateProbe, and PreventSerialization makes saving
 * throw.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Methods.ValueConverters;
using GalriNor.Tracking.Options;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Utils.Common.Extensions;

namespace Privenex.Domain.Probes.Reference
{
    /// <summary>
    /// The KnownType list lets the data contract serializer read and write the listed derived
    /// probes through Probe-typed members. The contract name CorrelableProbe is what stored data
    /// uses, not the class name.
    /// </summary>
    [DataContract(Name = "CorrelableProbe", Namespace = "")]
    [KnownType(typeof(PointProbe))]
    [KnownType(typeof(AnchorPointProbe))]
    [KnownType(typeof(LineProbe))]
    [KnownType(typeof(BendLineProbe))]
    [KnownType(typeof(ExtremeLineProbe))]
    [KnownType(typeof(RodLineProbe))]
    [KnownType(typeof(TransLineProbe))]
    [KnownType(typeof(TorsionLineProbe))]
    [KnownType(typeof(NetProbe))]
    [KnownType(typeof(RosetteProbe))]
    [KnownType(typeof(DicAreaProbe))]
    [KnownType(typeof(CrackProbe))]
    [KnownType(typeof(ValsaBexoolProbe))]
    public abstract class Probe : ISerializableEntity, IFreezable, IComparable<Probe>
    {
        /// <summary>
        /// Serialized as "Name" and required on load; the constructor rejects null or whitespace.
        /// It also drives ordering, ToString and the file prefix.
        /// </summary>
        [DataMember(Name = "Name", IsRequired = true, Order = 1)]
        public string Id { get; private set; }

        [DataMember(Name = nameof(Alias), IsRequired = false, Order = 5)]
        public string Alias { get; set; }

        /// <summary>
        /// Falls back to Id when Alias is null, empty or whitespace.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(Alias) ? Id : Alias;

        /// <summary>
        /// Null only until PostInitialize runs; afterwards it is replaced only through
        /// SetComputedValueTypes, so the uniqueness and support checks always apply.
        /// </summary>
        [DataMember(Name = "ComputedOutputValueTypes", IsRequired = false, Order = 0)]
        private ComputedValueType[] _computedValueTypes;

        [DataMember(Name = "PointComputationOptions", IsRequired = false, Order = 2)]
        public PointComputationOptions ComputationOptions { get; set; }

        /// <summary>
        /// Not required on load, so data without it yields false.
        /// </summary>
        [DataMember(Name = "Is3D", IsRequired = false, Order = 3)]
        internal bool Is3D { get; private set; }

        public IReadOnlyCollection<ComputedValueType> ComputedValueTypes => _computedValueTypes;

        public abstract ProbeType Type { get; }

        public abstract bool IsBackwardsComputationSupported { get; }

        public abstract int ReferencePointCount { get; }

        internal abstract bool DerivativesComputed { get; }

        /// <summary>
        /// Evaluated from the base constructor through PostInitialize, which runs before a derived
        /// constructor body, so overrides must not depend on state that body sets.
        /// </summary>
        public abstract IReadOnlyCollection<ComputedValueType> SupportedValueTypes { get; }

        /// <summary>
        /// Dispatches to each probe type's own rule. Anchor point, net and rosette probes are never
        /// averaged, while None and any unlisted type throw.
        /// </summary>
        public static bool CanValueTypeBeAveraged(ProbeType probeType, ComputedValueType valueType)
            => probeType switch
            {
                ProbeType.None => throw new ArgumentOutOfRangeException(nameof(probeType), probeType, "ProbeType must be specified."),
                ProbeType.PointProbe => PointProbe.CanPointValueTypeBeAveraged(valueType),
                ProbeType.AnchorPointProbe => false,
                ProbeType.LineProbe => LineProbe.CanLineValueTypeBeAveraged(valueType),
                ProbeType.ExtremeLineProbe => ExtremeLineProbe.CanExtremeLineValueTypeBeAveraged(valueType),
                ProbeType.TransLineProbe => TransLineProbe.CanTransLineValueTypeBeAveraged(valueType),
                ProbeType.BendLineProbe => BendLineProbe.CanBendLineValueTypeBeAveraged(valueType),
                ProbeType.TorsionLineProbe => TorsionLineProbe.CanTorsionLineValueTypeBeAveraged(valueType),
                ProbeType.DicAreaProbe => DicAreaProbe.CanDicAreaValueTypeBeAveraged(valueType),
                ProbeType.CrackProbe => CrackProbe.CanCrackProbeValueTypeBeAveraged(valueType),
                ProbeType.RodLineProbe => RodLineProbe.CanRodLineValueTypeBeAveraged(valueType),
                ProbeType.ValsaBexoolProbe => ValsaBexoolProbe.CanValsaBexoolValueTypeBeAveraged(valueType),
                ProbeType.NetProbe => false,
                ProbeType.RosetteProbe => false,
                _ => throw new ArgumentOutOfRangeException(nameof(probeType), probeType, null)
            };

        /// <summary>
        /// Not a data member, so it is never saved; OnSerializing checks it.
        /// </summary>
        public bool PreventSerialization { get; set; }

        public string LengthUnitName { get; internal set; }

        /// <summary>
        /// Defaults are filled at the end, after Id, Is3D and the unit are set.
        /// </summary>
        protected Probe(string id, bool is3D, string lengthUnitName)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("The value cannot be null or whitespace.", nameof(id));
            }
            this.Id = id;
            this.Is3D = is3D;
            this.LengthUnitName = lengthUnitName;
            PostInitialize();
        }

        /// <summary>
        /// Fills only members that are still null, so deserialized values are kept.
        /// </summary>
        private void PostInitialize()
        {
            if (ComputationOptions == null)
            {
                ComputationOptions = PointComputationOptions.CreateWithDefaults();
            }

            if (_computedValueTypes == null)
            {
                SetComputedValueTypes(SupportedValueTypes);
            }
        }

        /// <summary>
        /// Throwing here aborts the whole save rather than writing a probe marked as modified.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if (PreventSerialization)
            {
                throw new InvalidOperationException("Probe '" + Id + "' of type '" + GetType().Name +
                                                    "' has been modified. Changes must not be saved.");
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Runs first so that data without stored outputs gets the full supported set before
            // filtering.
            PostInitialize();
            // Filter out legacy values. For example BendLineProbe now includes DeltaLength type,
            // but an older version of project file might have saved a BendLineProbe with ComputedValueTypes
            // where DeltaLength value is missing. After filtering it will be added by SetComputedValueTypes in PostInitialize.
            var filteredComputedValueTypes = _computedValueTypes
                .Where(item => SupportedValueTypes.Contains(item) && !item.IsObsolete());
            // Going through SetComputedValueTypes also recomputes
            // RequiredComputationHistoryLength, which is not serialized.
            SetComputedValueTypes(filteredComputedValueTypes);
        }

        #region Freezable

        public bool IsFrozen { get; private set; }

        /// <summary>
        /// Derived from the output types on every SetComputedValueTypes call and never stored.
        /// </summary>
        public int RequiredComputationHistoryLength { get; private set; }

        /// <summary>
        /// Freezing is one-way, and a second call throws.
        /// </summary>
        public void Freeze()
        {
            if (IsFrozen)
            {
                throw new InvalidOperationException("Object is already frozen.");
            }
            IsFrozen = true;
        }

        private void CheckIsFrozen()
        {
            if (IsFrozen)
            {
                throw new InvalidOperationException("Cannot perform modifying operation as the object is frozen.");
            }
        }
        #endregion

        #region FileName

        /// <summary>
        /// Each of these characters is replaced with PlaceholderCharacter when building a file
        /// prefix.
        /// </summary>
        private static readonly char[] InvalidFilenameCharacters =
        {
            '#', '%', '&', '{', '}', '\\', '<', '>', '*', '?', '/', ' ', '$', '!', '\'', '"', ':', '@', '+', '+',
            '`', '|', '=',
        };

        /// <summary>
        /// For example, Type BendLineProbe, Id "B 1" and Alias "a/b" start as "BendLineProbe-B
        /// 1-a/b". Replacing the space and the '/' gives "BendLineProbe-B_1-a_b", and '-' is kept.
        /// </summary>
        public string GetRecommendedFilePrefix()
        {
            var prefix = string.IsNullOrWhiteSpace(Alias) ? $"{Type}-{Id}" : $"{Type}-{Id}-{Alias}";
            foreach (char c in InvalidFilenameCharacters)
            {
                prefix = prefix.Replace(c, PlaceholderCharacter);
            }
            return prefix;
        }
        #endregion

        /// <summary>
        /// Refuses to modify a frozen probe before any derived update logic runs.
        /// </summary>
        public bool TryUpdateProbe(ProbeParameters parameters)
        {
            CheckIsFrozen();
            return TryUpdateProbeInternal(parameters);
        }

        protected abstract bool TryUpdateProbeInternal(ProbeParameters parameters);

        /// <summary>
        /// Materializes the sequence once, so both checks and the stored array see the same items.
        /// An empty set is accepted and gives a history length of 0. When either check fails, the
        /// previous outputs stay unchanged.
        /// </summary>
        public void SetComputedValueTypes(IEnumerable<ComputedValueType> computedValueTypes)
        {
            if (computedValueTypes == null)
            {
                throw new ArgumentNullException(nameof(computedValueTypes));
            }
            var arr = computedValueTypes.ToArray();
            CheckAllOutputTypesAreUnique(arr);
            CheckAllOutputTypesAreSupported(arr);
            _computedValueTypes = arr;
            RequiredComputationHistoryLength = GetRequiredComputationHistoryLength(arr);
        }

        /// <summary>
        /// Acceleration takes precedence over velocity. For example, [Velocity, AccelerationX]
        /// gives 2, [VelocityY] gives 1, and neither gives 0.
        /// </summary>
        private static int GetRequiredComputationHistoryLength(ComputedValueType[] computedValueTypes)
        {
            if (computedValueTypes.Any(o => o == ComputedValueType.Acceleration
                || o == ComputedValueType.AccelerationX || o == ComputedValueType.AccelerationLengthX
                || o == ComputedValueType.AccelerationY || o == ComputedValueType.AccelerationLengthY
                || o == ComputedValueType.AccelerationZ || o == ComputedValueType.AccelerationLengthZ
                || o == ComputedValueType.AccelerationLength))
            {
                return 2;
            }
            if (computedValueTypes.Any(o => o == ComputedValueType.Velocity
                || o == ComputedValueType.VelocityX || o == ComputedValueType.VelocityLengthX
                || o == ComputedValueType.VelocityY || o == ComputedValueType.VelocityLengthY
                || o == ComputedValueType.VelocityZ || o == ComputedValueType.VelocityLengthZ
                || o == ComputedValueType.VelocityLength))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The exception message lists each duplicated value.
        /// </summary>
        private static void CheckAllOutputTypesAreUnique(IEnumerable<ComputedValueType> computedValueTypes)
        {
            var duplicates = computedValueTypes.FindDuplicates(item => item).ToList();
            if (duplicates.Count > 0)
            {
                throw new ArgumentException("One or more output types are duplicated: " + string.Join(",", duplicates));
            }
        }

        /// <summary>
        /// Set difference against SupportedValueTypes; the message names the probe Id and the
        /// offending types.
        /// </summary>
        private void CheckAllOutputTypesAreSupported(IEnumerable<ComputedValueType> computedValueTypes)
        {
            var unsupported = computedValueTypes.Except(SupportedValueTypes).ToList();
            if (unsupported.Count > 0)
            {
                throw new ArgumentException("One or more value output types are not supported by " + Id + " probe: " + string.Join(",", unsupported));
            }
        }

        /// <summary>
        /// May return null; AddOptionsGroupsToManager passes it to IsWorldLineHorizontal.
        /// </summary>
        protected abstract Line2D? GetMajorDirectionLine();

        #region Common operations
        public abstract bool MapsOutsideOfImage(IPointPositionChecker checker);

        public abstract void ResetToRectangle(Rectangle2D worldRectangle, IValueConverter valueConverter);

        public abstract bool CheckLicenseOnLoaded(ILicenseManager licenseManager);

        /// <summary>
        /// The horizontal flag may be null. Options are registered with this probe's
        /// ReferencePointCount and the global axial search distance.
        /// </summary>
        internal virtual void AddOptionsGroupsToManager(OptionsGroupManager optionsGroupManager, GlobalComputationOptions globalComputationOptions, IHasMajorImageDirection imageDirection)
        {
            bool? isLineHorizontal = imageDirection.IsWorldLineHorizontal(GetMajorDirectionLine());

            if (ComputationOptions == null)
            {
                throw new InvalidOperationException("ComputationOptions must be set.");
            }

            ComputationOptions.AddOptionsGroupToManager(
                    ReferencePointCount,
                    globalComputationOptions.AxialMaxSearchDistancePx,
                    optionsGroupManager,
                    isLineHorizontal);
        }

        public abstract void SnapToSurface(IDisplayCoordinatesMapper3D mapper);

        public abstract void TransformAllPoints(RigidTransform3D transform);

        #endregion

        #region Comparison

        /// <summary>
        /// Orders by Id using ordinal comparison, so "B10" sorts before "B2"; null sorts first.
        /// </summary>
        public int CompareTo(Probe other)
        {
            if (other == null)
            {
                return 1;
            }
            return string.Compare(Id, other.Id, StringComparison.Ordinal);
        }

        #endregion

        /// <summary>
        /// For example, "'B1' BendLineProbe: 5".
        /// </summary>
        public override string ToString()
        {
            return $"'{Id}' {Type}: {ReferencePointCount}";
        }

        private const char PlaceholderCharacter = '_';
    }
}
