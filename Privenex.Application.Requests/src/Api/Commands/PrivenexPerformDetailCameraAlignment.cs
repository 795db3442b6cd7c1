using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexPerformDetailCameraAlignment")]
    public class PrivenexPerformDetailCameraAlignment : IRequest
    {
        /// <summary>
        /// Perform the camera alignment with a calibration that is assigned to a specific method.
        /// Name of the method with which the calibration is associated:
        /// 
        /// autodetect: use stored calibration for the requested method and camera IDs
        /// streaming: "0.1mm/pix" - 0.1mm, "0.4mm/pix" - 0.4mm, "0.7mm/pix" - 0.7mm
        /// offline:   "0.1mm/pix" - 0.1mm, "0.4mm/pix" - 0.4mm, "0.7mm/pix" - 0.7mm
        ///
        /// </summary>
        [DataMember(Name = "calibrationName")]
        public string CalibrationName { get; set; } = string.Empty;
        /// <summary>
        /// Parameterless constructor for the serializer; an incoming message without the name keeps
        /// the empty-string default.
        /// </summary>
        private PrivenexPerformDetailCameraAlignment() { }

        /// <summary>
        /// A null argument is stored as given and replaces the empty-string default.
        /// </summary>
        public PrivenexPerformDetailCameraAlignment(string calibrationName)
        {
            CalibrationName = calibrationName;
        }
    }
}
