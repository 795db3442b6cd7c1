using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.Calibration;
using MediatR;

namespace Privenex.Application.Requests.Api.Notifications
{
    /// <summary>
    /// The current output channel values, sent to API clients on every flush.
    /// </summary>
    [DataContract(Name = "privenexRealTimeValues")]
    public class PrivenexRealTimeValues : INotification
    {
        private PrivenexRealTimeValues() : this(null) { }

        public PrivenexRealTimeValues(IEnumerable<double?> values)
        {
            Values = values?.ToList() ?? new List<double?>();
        }

        [DataMember(Name = "values")]
        public List<double?> Values { get; }
    }

    /// <summary>
    /// The output channel values together with the extended values by name.
    /// </summary>
    [DataContract(Name = "privenexRealTimeValuesExt")]
    public class PrivenexRealTimeValuesExt : INotification
    {
        private PrivenexRealTimeValuesExt() : this(null, null) { }

        public PrivenexRealTimeValuesExt(IEnumerable<double?> values, IReadOnlyDictionary<string, double?[]> extendedValues)
        {
            Values = values?.ToList() ?? new List<double?>();
            ExtendedValues = extendedValues?.ToDictionary(o => o.Key, o => o.Value) ?? new Dictionary<string, double?[]>();
        }

        [DataMember(Name = "values")]
        public List<double?> Values { get; }

        [DataMember(Name = "extendedValues")]
        public Dictionary<string, double?[]> ExtendedValues { get; }
    }

    /// <summary>
    /// Probe positions in camera pixels with the channel values, for clients that show the
    /// streamed image. A null entry stands for a probe without a position.
    /// </summary>
    [DataContract(Name = "privenexRtProbePositionsWithValues")]
    public class PrivenexRtProbePositionsWithValues : INotification
    {
        [DataMember(Name = "points")]
        public List<CameraPointPx?> Points { get; } = new List<CameraPointPx?>();

        [DataMember(Name = "lines")]
        public List<CameraLinePx?> Lines { get; } = new List<CameraLinePx?>();

        [DataMember(Name = "values")]
        public List<double?> Values { get; } = new List<double?>();

        /// <summary>
        /// Scales every point and line by <paramref name="factor"/>, e.g. to the size of a scaled image.
        /// </summary>
        public void ScalePosition(double factor)
        {
            for (int i = 0; i < Points.Count; i++)
                Points[i] = Points[i] * factor;
            for (int i = 0; i < Lines.Count; i++)
                Lines[i] = Lines[i] * factor;
        }
    }

    [DataContract(Name = "privenexTestStarted")]
    public class PrivenexTestStarted : INotification
    {
    }

    [DataContract(Name = "privenexTestStopped")]
    public class PrivenexTestStopped : INotification
    {
    }

    [DataContract(Name = "privenexDataComputed")]
    public class PrivenexDataComputed : INotification
    {
    }

    [DataContract(Name = "privenexMethodLoaded")]
    public class PrivenexMethodLoaded : INotification
    {
    }

    [DataContract(Name = "privenexMethodClosed")]
    public class PrivenexMethodClosed : INotification
    {
    }

    [DataContract(Name = "privenexRemoteSaveVideoFinished")]
    public class PrivenexRemoteSaveVideoFinished : INotification
    {
    }
}
