/*
 * Returns the record name and working directory of the currently open offline method as a
 * FileInfoDto. The method is found through the request and the shared IDomainApp.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetCurrentRecordInfoHandler : IQueueableRequestHandler<GetCurrentRecordInfo, FileInfoDto>
   {
      private readonly IDomainApp _app;

      public GetCurrentRecordInfoHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<FileInfoDto> Handle(GetCurrentRecordInfo request, CancellationToken cancellationToken)
      {
         // Unlike the computed-value queries, having no open method is an error here rather than a
         // null result.
         if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            throw new InvalidOperationException("Offline method must be open.");

         var dto = new FileInfoDto(method.RecordName, method.WorkingDirectory);
         return Task.FromResult(dto);
      }
   }
}
