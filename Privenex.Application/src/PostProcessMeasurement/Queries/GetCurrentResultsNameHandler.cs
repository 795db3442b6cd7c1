/*
 * Returns the results name of the open offline method, found through the request and the shared
 * IDomainApp.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetCurrentResultsNameHandler : IQueueableRequestHandler<GetCurrentResultsName, string>
   {
      private readonly IDomainApp _app;

      public GetCurrentResultsNameHandler(IDomainApp app)
      {
         _app = app;
      }

      /// <summary>
      /// Throws when no offline method is open.
      /// </summary>
      public Task<string> Handle(GetCurrentResultsName request, CancellationToken cancellationToken)
      {
         if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            throw new InvalidOperationException("Offline method must be open.");

         // A method without ResultsInfo yields null. A null string therefore means no results info
         // is set, not a failure.
         return Task.FromResult(method.ResultsInfo?.ResultsName);
      }
   }
}
