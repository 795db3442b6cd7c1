/*
 * Reports the index of the last image processed for the open offline measurement. The answer
 * depends on the method computer held by IDomainApp. With no computer, it returns the method's
 * reference index; with an offline computer, it returns that computer's LastComputedImageIndex;
 * any other kind of computer throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetLastComputedImageIndexHandler : IQueueableRequestHandler<GetLastComputedImageIndex, int>
   {
      private readonly IDomainApp _app;

      public GetLastComputedImageIndexHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<int> Handle(GetLastComputedImageIndex request, CancellationToken cancellationToken)
      {
         if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            throw new InvalidOperationException("Offline measurement must be open.");

         // The computer is read once into a local, so the null test and the type test below see
         // the same instance.
         IMethodComputer computer = _app.MethodComputer;

         if (computer is null)
            return Task.FromResult(method.ReferenceIndex); // Returned before or after measurement.

         // A computer that doesn't implement IOfflineMethodComputer means some other computation
         // is running, so this throws rather than guessing an index.
         if (!(computer is IOfflineMethodComputer offlineComputer))
            throw new InvalidOperationException("Offline measurement is not running.");
        
         return Task.FromResult(offlineComputer.LastComputedImageIndex);
      }
   }
}
