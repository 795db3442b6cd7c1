using MediatR;

namespace Privenex.Application.Requests.Common.Requests
{
    /// <summary>
    /// A request without a reply that relates to a specific method.
    /// </summary>
    public interface IMethodSpecificRequest : IRequest, IIsMethodSpecific
    {
    }

    /// <summary>
    /// A request with a reply of type <typeparamref name="TResponse"/> that relates to a specific method.
    /// </summary>
    public interface IMethodSpecificRequest<out TResponse> : IRequest<TResponse>, IIsMethodSpecific
    {
    }
}
