using MediatR;

namespace Privenex.Application.Requests.Devices.Notifications
{
    /// <summary>
    /// A notification that the light state has changed.
    /// </summary>
    public class LightStateChangedNotification : INotification
    {
        /// <summary>
        /// Carries the new state: true or false.
        /// </summary>
        public LightStateChangedNotification(bool value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the new light state.
        /// </summary>
        public bool Value { get; }
    }
}
