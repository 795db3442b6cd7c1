/*
 * Parameterless MediatR query whose response is the application data folder string.
 */
using MediatR;

namespace Privenex.Application.Requests.Settings.Queries {
    public class GetApplicationDataFolder :IRequest<string> {
    }
}
