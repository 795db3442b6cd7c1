/*
 * MediatR request with no result that names a source method and record, a 2D/3D flag and an
 * ImportProbesModeDto for importing probes and settings; none of these is validated.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ImportProbesAndSettingsFromMethod : IRequest
{
	public ImportProbesAndSettingsFromMethod(string methodName, string recordName, bool is3D, ImportProbesModeDto mode)
	{
		MethodName = methodName;
		RecordName = recordName;
		Is3D = is3D;
		Mode = mode;
	}

	public string MethodName { get; }
	public string RecordName { get; }
	public bool Is3D { get; }
	public ImportProbesModeDto Mode { get; }
}
