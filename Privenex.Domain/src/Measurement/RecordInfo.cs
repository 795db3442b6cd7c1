using System;
using System.Runtime.Serialization;

namespace Privenex.Domain.Measurement
{
    [DataContract(Namespace = "", Name = "RecordInfo")]
    public class RecordInfo
    {
        [DataMember(IsRequired = false, Name = "ReferenceIndex")]
        public int ReferenceIndex { get; set; }
        [DataMember(IsRequired = false, Name = "EndIndex")]
        public int? EndIndex { get; set; }

        /// <summary>
        /// Number of frames in the record to step over between each computation. Default is 1.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"><see cref="ComputationStep"/> is less than 1.</exception>
        public int ComputationStep
        {
            get => _computationStep;
            set
            {
                // Zero or negative steps are rejected, since stepping over frames needs at least
                // one frame per step.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                _computationStep = value;
            }
        }

        /// <summary>
        /// The backing field, not the property, is the serialized member. Deserialization therefore
        /// writes it directly and bypasses the range check.
        /// </summary>
        [DataMember(IsRequired = false, Name = "ComputationStep")]
        private int _computationStep = 1;

        /// <summary>
        /// This runs before the members are read, so content without a ComputationStep element
        /// keeps 1 instead of the CLR default 0.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            // The previous default value 1 for ComputationStep will not be set when deserializing old content.
            ComputationStep = 1;
        }
    }
}
