/*
 * Point computation settings, a template size and a motion type, plus a helper that lists the
 * motion types a probe may use. The helper pairs each type with the text to show for it.
 */
using GalriNor.Types.Geometry;
using Utils.Common.Extensions;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class PointComputationOptionsDto
    {
        public Size2I TemplateSizePx { get; set; }
        public MotionType MotionType { get; set; }

        /// <summary>
        /// For 3D only three fixed types are offered with their descriptions. Otherwise every
        /// MotionType value is listed, and point and anchor point probes get alternative resource
        /// labels for five of them. The probe type matters only in the non-3D branch.
        /// </summary>
        public IList<KeyValuePair<MotionType, string>> GetAvailableMotionTypes(bool is3D, ProbeTypeDto probeType)
        {
            Dictionary<MotionType, string> availableMotionTypes;

            if (is3D)
            {
                availableMotionTypes = new Dictionary<MotionType, string>
                {
                    { MotionType.Omnidirectional, MotionType.Omnidirectional.GetDescription() },
                    { MotionType.ScaledOmnidirectional, MotionType.ScaledOmnidirectional.GetDescription() },
                    { MotionType.Any, MotionType.Any.GetDescription() },
                };
            }
            else
            {
                // ToDictionary keys by enum value, so two MotionType names sharing one value would
                // make it throw.
                availableMotionTypes = System.Enum
                .GetValues(typeof(MotionType))
                .Cast<MotionType>()
                .ToDictionary(
                    o => o,
                    o => o.GetDescription());

                // The indexer overwrites labels of keys that are already present, so the set of
                // offered types stays the same. Other probe types keep the plain descriptions.
                if (probeType == ProbeTypeDto.Point
                    || probeType == ProbeTypeDto.AnchorPoint)
                {
                    availableMotionTypes[MotionType.Axial] = Strings.MotionType_Vertical;
                    availableMotionTypes[MotionType.Transversal] = Strings.Horizontal;
                    availableMotionTypes[MotionType.ScaledAxial] = Strings.MotionType_ScaledVertical;
                    availableMotionTypes[MotionType.ScaledTransversal] = Strings.MotionType_ScaledHorizontal;
                    availableMotionTypes[MotionType.ScaledOmnidirectional] = Strings.MotionType_ScaledOmnidirectional;
                }
            }

            return availableMotionTypes.ToList();
        }
    }
}
