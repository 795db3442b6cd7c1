/*
 * Immutable MediatR notification carrying a detected reference probe and a flag for whether
 * existing probes should be removed; both values are fixed at construction.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace MideNia.Common.Scripts.Notifications
{
    public class NewProbeDetectedNotification : INotification
    {
        public NewProbeDetectedNotification(ReferenceProbeDto referenceProbe, bool removeExistingProbes)
        {
            ReferenceProbe = referenceProbe;
            RemoveExistingProbes = removeExistingProbes;
        }

        public ReferenceProbeDto ReferenceProbe { get; }
        public bool RemoveExistingProbes { get; }
    }

}
