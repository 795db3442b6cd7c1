/*
 * Extends the line update parameters with a list of width lines whose entries may be null;
 * validity still comes only from the moved reference line through the inherited IsValid.
 */
namespace Privenex.Domain.Probes.Reference
{
    using System;
    using System.Collections.Generic;
    using GalriNor.Types.Calibration;
    using GalriNor.Types.Geometry.Lines;

    /// <summary>
    /// Probe parameters for TransLineProbe probe.
    /// </summary>
    public class TransLineProbeParameters : LineProbeParameters
    {
        #region Public Properties

        public IReadOnlyList<Line3D?> WidthLines { get; }

        #endregion Public Properties

        #region Public Constructors

        public TransLineProbeParameters(decimal l0, Line3D movedReferenceLine, IReadOnlyList<Line3D?> widthLines, bool updateOnlyPositionKeepL0, IDisplayCoordinatesMapper mapper)
            : base(l0, movedReferenceLine, updateOnlyPositionKeepL0, mapper)
        {
            // A null list throws, while null entries inside it are kept.
            this.WidthLines = widthLines ?? throw new ArgumentNullException(nameof(widthLines));
        }

        #endregion Public Constructors
    }
}
