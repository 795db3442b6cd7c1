/*
 * Accuracy classes with localized display names from Strings; Unknown is 0, so a default value
 * reads as Unknown.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum Iso9513Class
    {
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.Iso9513Class_Unknown))]
        Unknown = 0,

        /// <summary>
        /// Values 1 to 4 are explicit, so each class keeps its integer if the members are
        /// reordered.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.Iso9513Class_Class0Dot2))]
        Class0Dot2 = 1,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.Iso9513Class_Class0Dot5))]
        Class0Dot5 = 2,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.Iso9513Class_Class1))]
        Class1 = 3,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.Iso9513Class_Class2))]
        Class2 = 4,
    }
}
