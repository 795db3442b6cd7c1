/*
 * Creates a Caliper3dViewModel for one camera pair and template side, then loads the line through
 * SetFromDto, so both world ends are stored and projected with neither end marked adjusted.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Geometry.Lines;

namespace MideNia.Calibration.ViewModels.Markers
{
    public class Caliper3dViewModelFactory : ICaliper3dViewModelFactory
    {
        public Caliper3dViewModel Create(Line3D line, GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper, 
            int cameraPairIndex, int templateSide)
        {
            Caliper3dViewModel result = new Caliper3dViewModel(mapper, cameraPairIndex, templateSide);
            result.SetFromDto(line);
            return result;
        }
    }
}
