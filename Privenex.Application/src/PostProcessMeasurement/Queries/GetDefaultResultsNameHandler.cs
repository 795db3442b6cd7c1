/*
 * Derives a default results name for the open offline method from the last part of its results
 * folder path. GetResultsFolder builds that path with the injected application file paths.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetDefaultResultsNameHandler : IQueueableRequestHandler<GetDefaultResultsName, string>
   {
      private readonly IDomainApp _app;
      private readonly IAppFilePaths _appFilePaths;

      public GetDefaultResultsNameHandler(IDomainApp app, IAppFilePaths appFilePaths)
      {
         _app = app;
         _appFilePaths = appFilePaths;
      }

      /// <summary>
      /// Throws when no offline method is open, so callers must open one first.
      /// </summary>
      public Task<string> Handle(GetDefaultResultsName request, CancellationToken cancellationToken)
      {
         if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            throw new InvalidOperationException("Offline method is not open.");

         var resultsPath = method.GetResultsFolder(_appFilePaths);
         // Path.GetFileName keeps only the text after the last directory separator. A path ending
         // in a separator would therefore give an empty string.
         var resultsName = Path.GetFileName(resultsPath); // Also handles directory paths like "<methodName>/<recordName>

         return Task.FromResult(resultsName);
      }
   }
}
