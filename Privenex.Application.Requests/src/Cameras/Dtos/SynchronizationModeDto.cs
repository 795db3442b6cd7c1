/*
 * Lists two synchronization modes. Their display names come from the Strings resource, and since
 * they have no explicit values they are numbered 0 and 1 in order.
 */
using Privenex.Application.Requests.Resources;
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Cameras.Dtos
{
    public enum SynchronizationModeDto
    {
        [Display(Name = nameof(Strings.SynchronizationMode_MasterSecondary), ResourceType = typeof(Strings))]
        MasterSecondary,
        [Display(Name = nameof(Strings.SynchronizationMode_ExternalTrigger), ResourceType = typeof(Strings))]
        ExternalTrigger
    }
}
