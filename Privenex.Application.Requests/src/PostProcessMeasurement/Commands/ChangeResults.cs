/*
 * Command marked as IMethodSpecificRequest carrying a results name for the method given by
 * MethodId; it includes no record name.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;
public class ChangeResults : IMethodSpecificRequest
{
    public ChangeResults(string methodId, string resultsName)
    {
        MethodId = methodId;
        ResultsName = resultsName;
    }

    public string MethodId { get; }

    public string ResultsName { get; }
}
