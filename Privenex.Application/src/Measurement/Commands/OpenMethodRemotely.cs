/*
 * A separate request type with no members of its own; it passes the method name, 3D flag, optional
 * measuring-plane distance and plane offset type to the base open command, and both optional
 * values default to null.
 */
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Measurement.Commands
{
    public class OpenMethodRemotely : OpenMethodCommand
    {
        public OpenMethodRemotely(string methodName, bool is3dMethod, decimal? distanceToMeasuringPlane = null, PlaneOffsetTypeDto? planeOffsetType = null) : base(methodName, is3dMethod,distanceToMeasuringPlane,planeOffsetType)
        {
        }

    }
}
