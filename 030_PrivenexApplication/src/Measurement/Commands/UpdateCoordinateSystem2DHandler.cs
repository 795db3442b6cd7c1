using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Measurement;
using MediatR;

namespace Privenex.Application.Measurement.Commands
{
    /// <summary>
    /// Holds only the app; it has no Handle method of its own.
    /// </summary>
    public class UpdateCoordinateSystem2DHandler : IRequestHandler<UpdateCoordinateSystem2D>
    {
        private readonly IDomainApp _app;

        public UpdateCoordinateSystem2DHandler(IDomainApp app)
        {
            _app = app;
        }
    }
}
