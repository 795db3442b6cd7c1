/*
 * Parameterless query answering whether a real-time method is open.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class IsRealtimeMethodOpen : IRequest<bool>
    {
        public IsRealtimeMethodOpen() { }
    }
}
