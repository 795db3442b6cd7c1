/*
 * MediatR request with no result to open a method by name; the name must not be null. The plane
 * distance and offset type are optional and default to null, which keeps a value that was not
 * given apart from a zero distance.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public class OpenMethodCommand : IRequest
{
	public OpenMethodCommand(string methodName, bool is3dMethod, decimal? distanceToMeasuringPlane = null, PlaneOffsetTypeDto? planeOffsetType = null)
	{
		MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
		Is3dMethod = is3dMethod;
		DistanceToMeasuringPlane = distanceToMeasuringPlane;
		PlaneOffsetType = planeOffsetType;
	}

	public string MethodName { get; }
	public bool Is3dMethod { get; }
	public decimal? DistanceToMeasuringPlane { get; }
	public PlaneOffsetTypeDto? PlaneOffsetType { get; }
}
