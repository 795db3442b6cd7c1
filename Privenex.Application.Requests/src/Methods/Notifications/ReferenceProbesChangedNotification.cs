/*
 * Notification naming a method and its changed reference probes; the mutable id list starts empty
 * and is filled after construction.
 */
using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Notifications
{
    public class ReferenceProbesChangedNotification : INotification
    {
        public string MethodId { get; }

        public List<string> ProbeIds { get; } = new List<string>();

        public ReferenceProbesChangedNotification(string methodId)
        {
            MethodId = methodId;
        }

        /// <summary>
        /// For method "m" with probes "a" and "b" this yields "m: a, b"; with no probes it yields
        /// "m: ".
        /// </summary>
        public override string ToString()
            => MethodId + ": " + string.Join(", ", ProbeIds);
    }

}
