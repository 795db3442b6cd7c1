/*
 * Command to save video, with an optional frame rate, a codec name and a destination, all of which
 * can also be set after construction.
 */
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSaveVideo")]
    public class PrivenexSaveVideo : IRequest
    {
        /// <summary>
        /// Fps is nullable, so a sender may leave the frame rate out.
        /// </summary>
        [DataMember(Name = "fps")]
        public int? Fps { get; set; }

        /// <summary>
        /// Codec as string, e.g. "MJPG"
        /// </summary>
        [DataMember(Name = "codec")]
        public string Codec { get; set; }

        [DataMember(Name = "destination")]
        public string Destination { get; set; }

        private PrivenexSaveVideo()
        {
        }

        public PrivenexSaveVideo(int? fps, string codec, string destination)
        {
            Fps = fps;
            Codec = codec;
            Destination = destination;
        }

        public override string ToString()
        {
            // Fields are separated by spaces, and a null Fps prints as nothing, e.g. "Fps=
            // Codec=MJPG Destination=out.avi".
            return $"{nameof(Fps)}={Fps} {nameof(Codec)}={Codec} {nameof(Destination)}={Destination}";
        }
    }
}
