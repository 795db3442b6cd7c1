/*
 * Parameterless command with no result that starts a results import.
 */
using MediatR;


namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class StartResultsImport : IRequest
    {
        public StartResultsImport()
        {

        }
    }
}
