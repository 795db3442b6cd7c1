/*
 * Accuracy classes, each with a localized display name taken from the Strings resource; Unknown is
 * 0, so a default value reads as Unknown.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum AstmE8310AClass
    {
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.AstmE8310AClass_Unknown))]
        Unknown = 0,

        /// <summary>
        /// Explicit numbers 1 to 6 fix each class's integer value, so reordering members leaves
        /// their values unchanged.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.AstmE8310AClass_A))]
        A = 1,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.AstmE8310AClass_B1))]
        B1 = 2,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.AstmE8310AClass_B2))]
        B2 = 3,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.AstmE8310AClass_C))]
        C = 4,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.AstmE8310AClass_D))]
        D = 5,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.AstmE8310AClass_E))]
        E = 6,
    }
}
