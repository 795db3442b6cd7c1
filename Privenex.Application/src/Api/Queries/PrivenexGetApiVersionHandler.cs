using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;

namespace Privenex.Application.Api.Queries
{
    /// <summary>
    /// Reports the API version as the pair of constants below. When commands are added, update the
    /// minor version and the list.
    /// </summary>
    public class PrivenexGetApiVersionHandler :
        IApiQueryHandler<PrivenexGetApiVersion, PrivenexApiVersion>
    {
        /// <summary>
        /// Current major version of the Privenex API.
        /// </summary>
        /// <remarks>
        /// 1.0:
        ///   GetVersion
        /// 1.1:
        ///   GetVersion
        ///   GetStatus
        /// 1.2:
        ///   GetVersion
        ///   GetStatus
        ///   StartMeasurement/StopMeasurement
        /// 1.3:
        ///   GetVersion
        ///   GetStatus
        ///   StartMeasurement/StopMeasurement
        ///   GetValues
        /// 1.4:
        ///   GetVersion
        ///   GetStatus
        ///   StartMeasurement/StopMeasurement
        ///   GetValues
        ///   GetMethodInfo
        /// </remarks>
        private const int PrivenexApiMajorVersion = 1;

        /// <summary>
        /// Current minor version of the Privenex API.
        /// </summary>
        private const int PrivenexApiMinorVersion = 4;

        public Task<PrivenexApiVersion> Handle(PrivenexGetApiVersion request, CancellationToken cancellationToken)
        {
            return Task.FromResult(new PrivenexApiVersion(PrivenexApiMajorVersion, PrivenexApiMinorVersion));
        }
    }
}
