/*
 * Command marked as IMethodSpecificRequest that pairs a record name with the method given by
 * MethodId.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeRecord : IMethodSpecificRequest
{
    public ChangeRecord(string methodId, string recordName)
    {
        MethodId = methodId;
        RecordName = recordName;
    }

    public string MethodId { get; }

    public string RecordName { get; }
}
