/*
 * Data contracts for an API that reports its version, status, computed values, method and record
 * lists, method and probe details, line probe positions and marker detection results. Every type
 * carries an explicit DataContract name and each member an explicit DataMember name, so the wire
 * names stay fixed even if a C# property is renamed. Several types pair a private parameterless
 * constructor with a public one, and list properties are get-only and non-null after construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Application.Requests.Api.Dtos
{
    /// <summary>
    /// Order makes majorVersion serialize before minorVersion.
    /// </summary>
    [DataContract(Name = "privenexApiVersion")]
    public class PrivenexApiVersion
    {
        /// <summary>
        /// The parameterless constructor is private, so code outside the class must pass both parts
        /// through the public one.
        /// </summary>
        private PrivenexApiVersion() { }

        public PrivenexApiVersion(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        [DataMember(Name = "majorVersion", Order = 0)]
        public int MajorVersion { get; }

        [DataMember(Name = "minorVersion", Order = 1)]
        public int MinorVersion { get; }

        /// <summary>
        /// Renders as major.minor; for example, 2 and 5 give "2.5".
        /// </summary>
        public override string ToString() => $"{MajorVersion}.{MinorVersion}";
    }

    /// <summary>
    /// No Order is set on these two members, so the serializer's default ordering applies.
    /// </summary>
    [DataContract(Name = "privenexStatus")]
    public class PrivenexStatus
    {
        private PrivenexStatus() { }

        public PrivenexStatus(bool isMethodOpen, bool isMeasurementRunning)
        {
            IsMethodOpen = isMethodOpen;
            IsMeasurementRunning = isMeasurementRunning;
        }

        [DataMember(Name = "isMethodOpen")]
        public bool IsMethodOpen { get; }

        [DataMember(Name = "isMeasurementRunning")]
        public bool IsMeasurementRunning { get; }
    }

    [DataContract(Name = "privenexComputedValues")]
    public class PrivenexComputedValues
    {
        /// <summary>
        /// Chains with null, so Values starts as an empty list rather than null.
        /// </summary>
        private PrivenexComputedValues() : this(null) { }

        public PrivenexComputedValues(IEnumerable<double?> values)
        {
            // Copies the input into a new list and keeps null entries: {1.5, null} yields two
            // items, while a null sequence yields an empty list.
            Values = values?.ToList() ?? new List<double?>();
        }

        /// <summary>
        /// There is no setter, but the list is mutable, so holders can still add or clear values.
        /// </summary>
        [DataMember(Name = "values")]
        public List<double?> Values { get; }
    }

    [DataContract(Name = "privenexMethodList")]
    public class PrivenexMethodList
    {
        [DataMember(Name = "methodNames")]
        public List<string> MethodNames { get; } = new List<string>();
    }

    [DataContract(Name = "privenexRecordList")]
    public class PrivenexRecordList
    {
        [DataMember(Name = "recordNames")]
        public List<string> RecordNames { get; } = new List<string>();
    }

    [DataContract(Name = "privenexMethodInfo")]
    public class PrivenexMethodInfo
    {
        private PrivenexMethodInfo() { }

        /// <summary>
        /// Only MethodId is fixed here; the unit, distances and probes are set after construction.
        /// </summary>
        public PrivenexMethodInfo(string methodId)
        {
            MethodId = methodId;
        }

        [DataMember(Name = "methodId")]
        public string MethodId { get; }

        [DataMember(Name = "lengthUnit")]
        public string LengthUnit { get; set; }

        [DataMember(Name = "axisDistance")]
        public decimal AxisDistance { get; set; }

        [DataMember(Name = "specimenThickness")]
        public decimal SpecimenThickness { get; set; }

        [DataMember(Name = "probeInfos")]
        public List<PrivenexProbeInfo> ProbeInfos { get; } = new List<PrivenexProbeInfo>();
    }

    /// <summary>
    /// One probe of the open method; L0 is set for line-like probes only.
    /// </summary>
    [DataContract(Name = "privenexProbeInfo")]
    public class PrivenexProbeInfo
    {
        /// <summary>
        /// The only constructor requires the probe id.
        /// </summary>
        public PrivenexProbeInfo(string probeId)
        {
            ProbeId = probeId;
        }

        [DataMember(Name = "probeId")]
        public string ProbeId { get; }

        [DataMember(Name = "probeType")]
        public ProbeTypeDto ProbeType { get; set; }

        /// <summary>
        /// EmitDefaultValue false omits l0 from the output whenever it is null.
        /// </summary>
        [DataMember(Name = "l0", EmitDefaultValue = false)]
        public decimal? L0 { get; set; }
    }

    [DataContract(Name = "privenexLineProbePosition")]
    public class PrivenexLineProbePosition
    {
        private PrivenexLineProbePosition() { }

        /// <summary>
        /// Accepts a null position, which stays null in Position.
        /// </summary>
        public PrivenexLineProbePosition(Line3D? position)
        {
            Position = position;
        }

        [DataMember(Name = "position")]
        public Line3D? Position { get; }

        /// <summary>
        /// Formats as Position=value; a null position prints as "Position=" with nothing after it.
        /// </summary>
        public override string ToString() => $"{nameof(Position)}={Position}";
    }

    [DataContract(Name = "privenexDetectMarkersResult")]
    public class PrivenexDetectMarkersResult
    {
        /// <summary>
        /// Starts empty; with no setter, ids are added through the list itself.
        /// </summary>
        [DataMember(Name = "adjustedProbeIds")]
        public List<string> AdjustedProbeIds { get; } = new List<string>();
    }
}
