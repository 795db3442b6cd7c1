/*
 * Immutable choice of which vector type to display and its multiplier.
 */
namespace Privenex.Domain.Vectors
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Both members are required, so deserializing data that lacks either one throws.
    /// </summary>
    [DataContract(Name = "VectorDisplayOptions", Namespace = "")]
    public class VectorDisplayOptions
    {
        private const double DefaultVectorMultiplier = 1;

        public VectorDisplayOptions(DisplayedVectorType displayedVectorType, double vectorMultiplier)
        {
            this.DisplayedVectorType = displayedVectorType;
            this.VectorMultiplier = vectorMultiplier;
        }

        [DataMember(Name = nameof(DisplayedVectorType), IsRequired = true)]
        public DisplayedVectorType DisplayedVectorType { get; private set; }

        [DataMember(Name = nameof(VectorMultiplier), IsRequired = true)]
        public double VectorMultiplier { get; private set; }

        /// <summary>
        /// The defaults are DisplayedVectorType.None with a multiplier of 1.
        /// </summary>
        public static VectorDisplayOptions CreateWithDefaults()
            => new VectorDisplayOptions(DisplayedVectorType.None, DefaultVectorMultiplier);
    }
}
