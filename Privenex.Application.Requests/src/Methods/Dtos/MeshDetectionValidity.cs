/*
 * Reports the mesh detection outcome: Valid, the zero default, or a reason for failure.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public enum MeshDetectionValidity
{
    Valid,
    InvalidNoImage,
    InvalidNoPoints,
    InvalidNoCorrespondences,
    InvalidUnknown
}
