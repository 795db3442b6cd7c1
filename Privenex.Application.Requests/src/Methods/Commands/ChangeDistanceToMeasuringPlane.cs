/*
 * Request, answered with a bool, that changes the measuring-plane distance and plane offset type
 * for one named record of a method, with a 2D/3D flag. All five values are stored as given.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ChangeDistanceToMeasuringPlane : IMethodSpecificRequest<bool>
{
	public ChangeDistanceToMeasuringPlane(string methodId, string recordName, bool is3D, decimal distanceToMeasuringPlane, PlaneOffsetTypeDto planeOffsetType)
	{
		MethodId = methodId;
		RecordName = recordName;
		Is3D = is3D;
		DistanceToMeasuringPlane = distanceToMeasuringPlane;
		PlaneOffsetType = planeOffsetType;
	}

	public string MethodId { get; }
	public string RecordName { get; }
	public bool Is3D { get; }
	/// <summary>
	/// A decimal keeps the entered distance exact; no range or sign check is made here.
	/// </summary>
	public decimal DistanceToMeasuringPlane { get; }
	public PlaneOffsetTypeDto PlaneOffsetType { get; }
}
