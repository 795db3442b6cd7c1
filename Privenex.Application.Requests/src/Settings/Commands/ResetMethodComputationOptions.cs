/*
 * MediatR command with no parameters and no response value.
 */
using MediatR;

namespace Privenex.Application.Requests.Settings.Commands
{
    public class ResetMethodComputationOptions : IRequest
    {
    }
}
