using Privenex.Application.Requests.Common.Requests;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    /// <summary>
    /// Gets the name of the latest results folder of a record of an offline method.
    /// </summary>
    public class GetLatestResultsName : IMethodSpecificRequest<string>
    {
        public GetLatestResultsName(string methodId, string recordId, bool is3D)
        {
            MethodId = methodId;
            RecordId = recordId;
            Is3D = is3D;
        }

        public string MethodId { get; }

        public string RecordId { get; }

        public bool Is3D { get; }
    }
}
