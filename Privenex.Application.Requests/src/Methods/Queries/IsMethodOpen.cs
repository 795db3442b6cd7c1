/*
 * Parameterless query answering whether a method is open.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class IsMethodOpen : IRequest<bool>
    {
        public IsMethodOpen() { }
    }
}
