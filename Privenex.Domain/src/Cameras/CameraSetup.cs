/*
 * Holds a camera configuration that is serialized as a data contract: frame rate, optional gain,
 * one shutter per AoI, synchronization and display flags, and optional alignment grids. The
 * constructor and Change both replace every setting and enforce that ShutterMs has as many entries
 * as AoIs. On deserialization, OnDeserializedImpl converts an old single-shutter value into the
 * per-camera array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Cameras
{
    /// <summary>
    /// Camera(s) setup. Includes camera parameters, image size, AoI, AoI order, camera specific parameters etc.
    /// </summary>
    [DataContract(Name = nameof(CameraSetup), Namespace = "")]
    public class CameraSetup : ImageSetup
    {
#nullable enable
        /// <summary>
        /// Holds the old single shutter value read from the "ShutterMs" element. It is written out
        /// only when non-zero and is zeroed once migrated.
        /// </summary>
        [DataMember(Name = "ShutterMs", IsRequired = false, EmitDefaultValue = false)]
        [Obsolete("Backwards compatibility.")]
        private double _shutterMsLegacy;

        /// <summary>
        /// The per-camera shutter array is stored under a new element name so that old files, which
        /// lack it, can be detected after deserialization.
        /// </summary>
        [DataMember(Name = "ShutterMs_v2")]
        private double[] _shutterMs;
#nullable restore

#nullable enable
        [DataMember(Name = "AlignmentGrids", IsRequired = false)]
        private Rectangle2I[]? _alignmentGrids;
#nullable restore

        /// <summary>
        /// Fps is required in serialized data, so a file without it fails to deserialize.
        /// </summary>
        [DataMember(Name = "Fps", IsRequired = true)]
        [SuppressMessage("ReSharper", "PossiblyImpureMethodCallOnReadonlyVariable")]
        public double Fps { get; private set; }

        /// <summary>
        /// A null gain is left out of the output, which is what ClearGain relies on.
        /// </summary>
        [DataMember(Name = "Gain", IsRequired = false, EmitDefaultValue = false)]
        public double? Gain { get; private set; }

        public IReadOnlyList<double> ShutterMs
        {
            get => _shutterMs;
        }

        [DataMember(Name = "IsSynchronizationActive", IsRequired = false)]
        public bool IsSynchronizationActive { get; private set; }

        [DataMember(Name = "IsAutoShutterEnabled", IsRequired = false)]
        public bool IsAutoShutterEnabled { get; private set; }

        [DataMember(Name = "IsAntiAliasingEnabled", IsRequired = false)]
        public bool IsAntiAliasingEnabled { get; private set; }

        [DataMember(Name = "IsAlignmentGridVisible", IsRequired = false)]
        public bool IsAlignmentGridVisible { get; private set; }

        public IReadOnlyList<Rectangle2I>? AlignmentGrids
        {
            get => _alignmentGrids;
        }

        /// <summary>
        /// The AoIs are set by the base constructor first, because the shutter count check at the
        /// end compares against them.
        /// </summary>
        public CameraSetup(
            double fps,
            double? gain,
            IEnumerable<double> shutterMs,
            bool isSynchronizationActive,
            bool isAutoShutterEnabled,
            bool isAntiAliasingEnabled,
            bool isAlignmentGridVisible,
            IEnumerable<Rectangle2I>? alignmentGrids,
            IEnumerable<Rectangle2I> aoIs)
            : base(aoIs)
        {
            if (fps < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(fps));
            }

            if (shutterMs == null)
            {
                throw new ArgumentNullException(nameof(shutterMs));
            }

            Fps = fps;
            Gain = gain;
            // Copying with ToArray keeps later changes to the caller's sequence from reaching this
            // object.
            _shutterMs = shutterMs.ToArray();
            IsSynchronizationActive = isSynchronizationActive;
            IsAutoShutterEnabled = isAutoShutterEnabled;
            IsAntiAliasingEnabled = isAntiAliasingEnabled;
            IsAlignmentGridVisible = isAlignmentGridVisible;
            _alignmentGrids = alignmentGrids?.ToArray();

            // Each AoI needs a matching shutter. For example, 2 AoIs with shutters [1.5] gives
            // counts 1 and 2 and throws.
            if (ShutterMs.Count != AoIs.Count)
            {
                throw new ArgumentException(nameof(ShutterMs) + '.' + nameof(ShutterMs.Count) + " != " + nameof(AoIs) + '.' + nameof(AoIs.Count));
            }
        }

        /// <summary>
        /// Change camera configuration. (FPS, shutter(s), etc.)
        /// </summary>
        public void Change(
            double fps,
            double? gain,
            IEnumerable<double> shutterMs,
            bool isSynchronizationActive,
            bool isAutoShutterEnabled,
            bool isAntiAliasingEnabled,
            bool isAlignmentGridVisible,
            IEnumerable<Rectangle2I>? alignmentGrids)
        {
            if (shutterMs == null)
            {
                throw new ArgumentNullException(nameof(shutterMs));
            }

            Fps = fps;
            Gain = gain;
            _shutterMs = shutterMs.ToArray();
            IsSynchronizationActive = isSynchronizationActive;
            IsAutoShutterEnabled = isAutoShutterEnabled;
            IsAntiAliasingEnabled = isAntiAliasingEnabled;
            IsAlignmentGridVisible = isAlignmentGridVisible;
            _alignmentGrids = alignmentGrids?.ToArray();

            // The check runs after all fields have been assigned, so on failure the object keeps
            // the new values even though the call throws.
            if (ShutterMs.Count != AoIs.Count)
            {
                throw new ArgumentException(nameof(ShutterMs) + '.' + nameof(ShutterMs.Count) + " != " + nameof(AoIs) + '.' + nameof(AoIs.Count));
            }
        }

        /// <summary>
        /// Clears the <see cref="Gain"/> property, for cameras that do not support gain.
        /// The value is omitted via <see cref="DataMemberAttribute.EmitDefaultValue"/> set to false,
        /// therefore <see cref="Gain"/> is not serialized to the config file.
        /// Useful for disabling the controls in the view model on deserialization.
        /// </summary>
        public void ClearGain()
        {
            Gain = null;
        }

        /// <summary>
        /// Data contract deserialization skips constructors, so fields come straight from the file
        /// and need this hook.
        /// </summary>
        protected override void OnDeserializedImpl()
        {
            base.OnDeserializedImpl();

            // Backwards compatibility.
            if (ShutterMs == null)
            {
                // A file that has only the legacy value gets one copy of it per camera: legacy 5
                // with a CameraCount of 3 becomes [5, 5, 5].
                _shutterMs = new double[CameraCount];
                for (int i = 0; i < CameraCount; i++)
                {
                    _shutterMs[i] = _shutterMsLegacy;
                }
                _shutterMsLegacy = 0;
            }
        }
    }
}
