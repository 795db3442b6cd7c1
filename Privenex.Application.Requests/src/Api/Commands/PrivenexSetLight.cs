using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSetLight")]
    public class PrivenexSetLight : IRequest
    {
        /// <summary>
        /// The wire name is "on", so clients send true to turn the light on.
        /// </summary>
        [DataMember(Name = "on")]
        public bool OnNotOff  { get; set; }
        
        /// <summary>
        /// Parameterless constructor kept for the serializer.
        /// </summary>
        private PrivenexSetLight() { }

        /// <summary>
        /// Turn on or off illumination.
        /// </summary>
        /// <param name="onNotOff">
        /// If true, then turn on light, turn off otherwise.
        /// </param>
        public PrivenexSetLight(bool onNotOff)
        {
            OnNotOff = onNotOff;
        }

        public override string ToString()
        {
            // Prints "OnNotOff=True" or "OnNotOff=False".
            return $"{nameof(OnNotOff)}={OnNotOff}";
        }
    }
}
