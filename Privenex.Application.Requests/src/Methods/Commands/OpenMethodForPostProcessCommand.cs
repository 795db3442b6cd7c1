/*
 * MediatR request to open a method for post-processing; the method name is required, while the
 * initial record name is not checked and may be null.
 */
using MediatR;
using System;

namespace Privenex.Application.Requests.Methods.Commands;

public class OpenMethodForPostProcessCommand : IRequest
{
	public OpenMethodForPostProcessCommand(string methodName, string initialRecordName, bool is3D)
	{
		MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
		InitialRecordName = initialRecordName;
		Is3D = is3D;
	}

	public string MethodName { get; }
	public string InitialRecordName { get; }
	public bool Is3D { get; }
}
