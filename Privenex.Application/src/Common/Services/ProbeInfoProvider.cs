/*
 * Lists the computed value types and DIC map value types offered by a probe type, filtered by
 * licensed features. GetSupportedComputedValueTypes gates each probe type on one or two license
 * features and returns the shared empty collection when they are missing. Otherwise it converts
 * the probe's domain value-type list into DTOs carrying the unit name and whether the value can be
 * averaged. Two license checks are made up front: rosette availability, which only point probes
 * use, and the slope-in-every-direction flag, which many probe lists take.
 * GetSupportedMapValueTypes handles DicArea only.
 */
namespace Privenex.Application.Common.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Sentinel.Licensing;
using Utils.Common.Extensions;

public class ProbeInfoProvider : IProbeInfoProvider
{
    /// <summary>
    /// One instance is returned for every unlicensed probe and for AnchorPoint, so callers share
    /// the same list object across calls.
    /// </summary>
    static readonly IReadOnlyCollection<ProbeValueInfoDto> Empty = new List<ProbeValueInfoDto>();

    readonly ILicenseManager _licenseManager;

    public ProbeInfoProvider(ILicenseManager licenseManager)
    {
        _licenseManager = licenseManager;
    }

    public IReadOnlyCollection<ProbeValueInfoDto> GetSupportedComputedValueTypes(
        ProbeTypeDto probeType,
        string lengthUnitName,
        bool include3dTypes)
    {
        // The unit name is null-checked because GetUnitName receives it for every value.
        if (lengthUnitName == null)
        {
            throw new ArgumentNullException(nameof(lengthUnitName));
        }

        var rosetteEnabled = _licenseManager.IsFeatureAvailable(Feature.TW_POINT_ROSETTE);
        // Inverted check: slope in every direction is offered only when realtime measurement is
        // not licensed.
        var showSlopeInEveryDirection = !_licenseManager.IsFeatureAvailable(Feature.REALTIMEMEASUREMENT);
        // Converted once, then used by CanValueTypeBeAveraged for each value type.
        var domainProbeType = probeType.ConvertTo<ProbeType>();

        // Captures the unit name and the domain probe type, and builds a new list on each call.
        List<ProbeValueInfoDto> ToDto(IEnumerable<ComputedValueType> values) =>
            values.Select(v => new ProbeValueInfoDto
            {
                Type = v.ConvertTo<ComputedValueTypeDto>(),
                UnitName = v.GetUnitName(lengthUnitName),
                CanBeAveraged = Probe.CanValueTypeBeAveraged(domainProbeType, v)
            }).ToList();

        // None and unknown values throw; AnchorPoint always yields an empty list.
        switch(probeType)
        {
            case ProbeTypeDto.None:
                throw new ArgumentOutOfRangeException(nameof(probeType), probeType, "ProbeType must be specified.");

            case ProbeTypeDto.Point:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_POINT))
                {
                    return Empty;
                }
                return ToDto(PointProbe.PointValueTypes(include3dTypes, true, rosetteEnabled));

            case ProbeTypeDto.AnchorPoint:
                return Empty;

            case ProbeTypeDto.Line:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_LINE))
                {
                    return Empty;
                }
                return ToDto(LineProbe.LineValueTypes(showSlopeInEveryDirection, include3dTypes, true));

            case ProbeTypeDto.ExtremeLine:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_EXTREME))
                {
                    return Empty;
                }
                return ToDto(ExtremeLineProbe.ExtremeLineValueTypes(showSlopeInEveryDirection));

            case ProbeTypeDto.RodLine:
                if (!_licenseManager.IsFeatureAvailable(Feature.RODLINEPROBE))
                {
                    return Empty;
                }
                return ToDto(RodLineProbe.RodLineValueTypes(showSlopeInEveryDirection));
                
            case ProbeTypeDto.TransLine:
                // TransLine is available with either the line or the translation feature. The
                // third flag passed is !trans_lin, which is true only when translation is licensed
                // without line; for example, line off and translation on passes true.
                bool trans_lin = _licenseManager.IsFeatureAvailable(Feature.TW_LINE);
                bool trans_trn = _licenseManager.IsFeatureAvailable(Feature.TW_TRANSLATION);
                if (!trans_lin && !trans_trn)
                {
                    return Empty;
                }
                return ToDto(TransLineProbe.TransLineValueTypes(showSlopeInEveryDirection, include3dTypes, !trans_lin, false));
            
            case ProbeTypeDto.BendLine:
                // Same either-feature rule. The first argument is true when only bending, and not
                // basic line, is licensed.
                bool bend_is_basic = _licenseManager.IsFeatureAvailable(Feature.TW_LINE);
                bool bend_is_bending = _licenseManager.IsFeatureAvailable(Feature.TW_BENDING);
                if (!bend_is_basic && !bend_is_bending)
                {
                    return Empty;
                }
                return ToDto(BendLineProbe.BendLineValueTypes(!bend_is_basic, showSlopeInEveryDirection));
            
            case ProbeTypeDto.TorsionLine:
                // Same either-feature rule. The second argument is true when torsion is licensed
                // without line.
                bool torsion_lin = _licenseManager.IsFeatureAvailable(Feature.TW_LINE);
                bool torsion_tn = _licenseManager.IsFeatureAvailable(Feature.TW_TORSION);
                if (!torsion_lin && !torsion_tn)
                {
                    return Empty;
                }
                return ToDto(TorsionLineProbe.TorsionLineValueTypes(include3dTypes, !torsion_lin, showSlopeInEveryDirection, false));
            
            case ProbeTypeDto.DicArea:
                // DicArea accepts either the DIC-area feature or crack path with DIC.
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_DIC_AREA) && 
                    !_licenseManager.IsFeatureAvailable(Feature.TW_CRACK_PATH_WITH_DIC))
                {
                    return Empty;
                }
                return ToDto(DicAreaProbe.DicAreaComputedValueTypes(showSlopeInEveryDirection, include3dTypes));
            
            case ProbeTypeDto.Net:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_ADV_NET))
                {
                    return Empty;
                }
                return ToDto(NetProbe.NetProbeValueTypes(showSlopeInEveryDirection));
            
            case ProbeTypeDto.Rosette:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_ADV_ROSETTE))
                {
                    return Empty;
                }
                // Rosette uses a fixed list, independent of include3dTypes and the slope flag;
                // ValsaBexool below does the same.
                return ToDto(RosetteProbe.RosetteProbeValueTypes);
            
            case ProbeTypeDto.CrackProbe:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_CRACK_PATH))
                {
                    return Empty;
                }
                return ToDto(CrackProbe.CrackProbeValueTypes(showSlopeInEveryDirection));
                
            case ProbeTypeDto.ValsaBexool:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_BRIDGE_PROBE))
                {
                    return Empty;
                }
                return ToDto(ValsaBexoolProbe.ValsaBexoolValueTypes);

            // Values outside the handled set throw, as None does above.
            default:
                throw new ArgumentOutOfRangeException(nameof(probeType), probeType, null);
        }
    }

    /// <summary>
    /// Only DicArea is supported. Every other value throws ArgumentOutOfRangeException, including
    /// probe types that GetSupportedComputedValueTypes accepts. An unlicensed DicArea returns a
    /// fresh empty list here, not the shared Empty.
    /// </summary>
    public IReadOnlyCollection<DicMapValueTypeDto> GetSupportedMapValueTypes(ProbeTypeDto probeType,
        bool include3dTypes)
    {
        switch (probeType)
        {
            case ProbeTypeDto.None:
                throw new ArgumentOutOfRangeException(nameof(probeType), probeType,
                    "ProbeType must be specified.");

            case ProbeTypeDto.DicArea:
                if (!_licenseManager.IsFeatureAvailable(Feature.TW_DIC_AREA) &&
                    !_licenseManager.IsFeatureAvailable(Feature.TW_CRACK_PATH_WITH_DIC))
                {
                    return new List<DicMapValueTypeDto>();
                }
                // The first argument repeats the inverted realtime-measurement check used for
                // slope above.
                var valueTypesMovement = DicAreaProbe.DicAreaMapValueTypes(
                    !_licenseManager.IsFeatureAvailable(Feature.REALTIMEMEASUREMENT), include3dTypes);

                var result = valueTypesMovement.Select(item => item.ConvertTo<DicMapValueTypeDto>());
                return result.ToList();

            default:
                throw new ArgumentOutOfRangeException(nameof(probeType), probeType, null);
        }
    }
}
