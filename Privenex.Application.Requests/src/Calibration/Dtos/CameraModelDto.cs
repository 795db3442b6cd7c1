/*
 * Describes one stored camera model: a fixed id plus priority, source, resolution and last write
 * time, which callers may set after construction.
 */
using System;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace Privenex.Application.Requests.Calibration.Dtos {
    public class CameraModelDto {
        public CameraModelDto([NotNull] string id) {
            Id = id;
        }

        [NotNull]
        public string Id { get; }

        public CameraModelPriorityDto Priority { get; set; }

        public CameraModelSourceDto Source { get; set; }

        public Size2I Resolution { get; set; }

        public DateTime LastWriteTime { get; set; }
    }
}
