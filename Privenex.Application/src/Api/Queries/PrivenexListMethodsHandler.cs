/*
 * Lists the names of stored methods of one kind for the API, taking them from
 * MethodRepositoryHelper and copying them into a new PrivenexMethodList.
 */
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;
using System;
using System.Threading;
using System.Threading.Tasks;
using MethodType = Privenex.Application.Requests.Api.Queries.MethodListType;

namespace Privenex.Application.Api.Queries
{
    public class PrivenexListMethodsHandler :
        IApiQueryHandler<PrivenexListMethods, PrivenexMethodList>
    {
        private readonly MethodRepositoryHelper _methodRepositoryHelper;

        public PrivenexListMethodsHandler(MethodRepositoryHelper methodRepositoryHelper)
        {
            this._methodRepositoryHelper = methodRepositoryHelper ?? throw new ArgumentNullException(nameof(methodRepositoryHelper));
        }

        public Task<PrivenexMethodList> Handle(PrivenexListMethods request, CancellationToken ct)
        {
            var output = new PrivenexMethodList();
            // Only Realtime selects realtime method names; every other ListType value gives
            // offline method names.
            var names = request.ListType == MethodType.Realtime
                ? this._methodRepositoryHelper.GetRealtimeMethodNames()
                : this._methodRepositoryHelper.GetOfflineMethodNames();
            // Names are copied one by one in the order the helper returns them; an empty source
            // gives an empty list, not an error.
            foreach (var nameItem in names)
            {
                output.MethodNames.Add(nameItem);
            }
            return Task.FromResult(output);
        }
    }
}
