/*
 * Settings for a scale check: a certified length and an image count, stored by data contract. When
 * deserialized, initializers are skipped, so missing elements yield 0.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Settings
{
    [DataContract(Name = "ScaleValidationOptions", Namespace = "")]
    public class ScaleValidationOptions
    {
        [DataMember(Name = "CertifiedLength")]
        public double CertifiedLength { get; set; } = 40.0;

        [DataMember(Name = "ImageCount")]
        public int ImageCount { get; set; } = 30;
    }
}
