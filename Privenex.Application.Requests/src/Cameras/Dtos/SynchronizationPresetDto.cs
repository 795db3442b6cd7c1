/*
 * Lists the camera synchronization presets, each shown through a display name that is looked up by
 * key in the Strings resource.
 */
using Privenex.Application.Requests.Resources;
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Cameras.Dtos
{
    /// <summary>
    /// No member has an explicit value, so each takes its position counted from zero. Inserting a
    /// member anywhere but the end shifts the number of every member after it, which matters
    /// wherever these values are kept as numbers.
    /// </summary>
    public enum SynchronizationPresetDto
    {
        /// <summary>
        /// Because nameof ties each display name to a property on Strings, a resource key that is
        /// renamed or missing fails at compile time rather than at run time.
        /// </summary>
        [Display(Name = nameof(Strings.SynchronizationPreset_FlirOptoCoupled), ResourceType = typeof(Strings))]
        FlirOptoCoupled,
        [Display(Name = nameof(Strings.SynchronizationPreset_FlirGpio), ResourceType = typeof(Strings))]
        FlirGpio,
        [Display(Name = nameof(Strings.SynchronizationPreset_FlirBflyOptoCoupled), ResourceType = typeof(Strings))]
        FlirBflyOptoCoupled,
        [Display(Name = nameof(Strings.SynchronizationPreset_BaslerOptoCoupled), ResourceType = typeof(Strings))]
        BaslerOptoCoupled,
        [Display(Name = nameof(Strings.SynchronizationPreset_BaslerGpio), ResourceType = typeof(Strings))]
        BaslerGpio,
        [Display(Name = nameof(Strings.SynchronizationPreset_Basler2), ResourceType = typeof(Strings))]
        Basler2,
        [Display(Name = nameof(Strings.SynchronizationPreset_DahengOptoCoupled), ResourceType = typeof(Strings))]
        DahengOptoCoupled,
        [Display(Name = nameof(Strings.SynchronizationPreset_DahengGpio), ResourceType = typeof(Strings))]
        DahengGpio,
        [Display(Name = nameof(Strings.SynchronizationPreset_IdsPeakOptoCoupled), ResourceType = typeof(Strings))]
        IdsPeakOptoCoupled,
        [Display(Name = nameof(Strings.SynchronizationPreset_PelvevoHighSpeed), ResourceType = typeof(Strings))]
        PelvevoHighSpeed,
        [Display(Name = nameof(Strings.SynchronizationPreset_PhantomHighSpeed), ResourceType = typeof(Strings))]
        PhantomHighSpeed,
        [Display(Name = nameof(Strings.SynchronizationPreset_PhotronHighSpeed), ResourceType = typeof(Strings))]
        PhotronHighSpeed,
        /// <summary>
        /// Custom uses the key Strings.Custom rather than a key with the SynchronizationPreset_
        /// prefix that every other member uses.
        /// </summary>
        [Display(Name = nameof(Strings.Custom), ResourceType = typeof(Strings))]
        Custom
    }
}
