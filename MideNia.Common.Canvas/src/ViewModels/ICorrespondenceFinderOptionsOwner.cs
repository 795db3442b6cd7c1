/*
 * Bundles correspondence finder options with what they act on: the probes, the 3D coordinate
 * mapper, a hook that adjusts an options DTO during an update, and a canvas redraw.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Options;

namespace MideNia.Common.Canvas.ViewModels
{
    public interface ICorrespondenceFinderOptionsOwner
    {
        CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

        IDisplayCoordinatesMapperWithOptions3D Mapper3D { get; }

        IEnumerable<ITemplatedMarkerViewModel> GetAllProbes();

        void CustomizeOptionsOnUpdate(CorrespondenceFinderOptionsDto optionsDto);

        void RefreshCanvas();
    }
}
