/*
 * Creates a DetachableCoordinateSystemViewModel for one camera pair and template side, then loads
 * it from a DTO built from the origin and the X-axis and XY-plane end points. The optional start
 * points are not assigned here, and every required point starts out unadjusted.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;

namespace MideNia.Calibration.ViewModels.Markers
{
    public class DetachableCoordinateSystemViewModelFactory : IDetachableCoordinateSystemViewModelFactory
    {
        public DetachableCoordinateSystemViewModel Create(Point3D pt0, Point3D ptX, Point3D ptXy, 
            IDisplayCoordinatesMapper mapper, int cameraPairIndex, int templateSide)
        {
            DetachableCoordinateSystemViewModel result = new DetachableCoordinateSystemViewModel(mapper, cameraPairIndex, templateSide);
            DetachableCoordinateSystemDto dto = new DetachableCoordinateSystemDto
            {
                Pt0 = pt0,
                EndPtX = ptX,
                EndPtXy = ptXy
            };
            result.SetFromDto(dto);
            return result;
        }
    }
}
