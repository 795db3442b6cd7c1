/*
 * Reports two flags and checks nothing else: whether a method is open (Method is set) and whether
 * a measurement is running (MethodComputer is set). Neither check throws, so the query answers in
 * any state.
 */
using Privenex.Application.Requests.Api.Dtos;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Queries
{
    public class PrivenexGetStatusHandler :
        IApiQueryHandler<PrivenexGetStatus, PrivenexStatus>
    {
        private readonly IDomainApp _app;

        public PrivenexGetStatusHandler(IDomainApp app)
        {
            this._app = app;
        }

        public Task<PrivenexStatus> Handle(PrivenexGetStatus request, CancellationToken cancellationToken)
        {
            return Task.FromResult(
                new PrivenexStatus(this._app.Method != null, this._app.MethodComputer != null)
           );
        }
    }
}
