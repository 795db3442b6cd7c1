/*
 * Exposes only a read-only IsBusy flag.
 */
namespace Privenex.Application.Requests.Common.Services
{
    public interface IUserInteractionService
    {
        bool IsBusy { get; }
    }
}
