using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
    /// <summary>
    /// Notification that a calibration parameters of the open method were changed.
    /// </summary>
    public class CalibrationParametersChanged : INotification
    {
        /// <summary>
        /// Either flag being true means coordinate systems need resolving again; the id is not
        /// null-checked.
        /// </summary>
        public CalibrationParametersChanged(string methodId, bool correspondenceFindingModeReset, bool probesReset)
        {
            MethodId = methodId;
            CorrespondenceFindingModeReset = correspondenceFindingModeReset;
            ProbesReset = probesReset;
        }

        /// <summary>
        /// Gets the ID of the method that have changed.
        /// </summary>
        public string MethodId { get; }

        /// <summary>
        /// Gets a value indicating if the correspodence finding mode was reset, thus the coordinate systems need resolving.
        /// </summary>
        public bool CorrespondenceFindingModeReset { get; }

        /// <summary>
        /// Gets a value indicating if the probes were reset, thus the coordinate systems need resolving.
        /// </summary>
        public bool ProbesReset { get; }

    }
}
