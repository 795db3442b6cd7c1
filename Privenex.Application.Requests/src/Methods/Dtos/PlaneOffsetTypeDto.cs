/*
 * Names which measurement defines a plane offset; FlatSpecimenThickness is the zero default.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public enum PlaneOffsetTypeDto
{
    FlatSpecimenThickness,
    RoundSpecimenDiameter,
    DistanceToMeasuringPlane
}
