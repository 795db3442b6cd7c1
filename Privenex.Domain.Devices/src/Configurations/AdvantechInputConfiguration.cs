/*
 * Holds the settings for an analog input with a profile file path, a sampling rate and a sample
 * count, stored as a data contract. The same default step runs after construction and after
 * deserialization, so a zero or negative rate or count never remains.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Devices.Configurations;

[DataContractAttribute(Name = "AdvantechInputConfiguration", Namespace = "")]
public class AdvantechInputConfiguration : AnalogInputConfiguration
{
    public override string Id => "Analog Input";
        
    [DataMember(Name = "ProfileFilePath")]
    public string ProfileFilePath { get; set; }

    [DataMember(Name = "SamplingRateHz")]
    public double SamplingRateHz { get; set; }

    [DataMember(Name = "SampleCount")]
    public int SampleCount { get; set; }

    public AdvantechInputConfiguration()
    {
        PostInitialize();
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        PostInitialize();
    }

    /// <summary>
    /// A value of zero or below is replaced. For example, a rate of 0 or -5 becomes 1000 and a
    /// count of 0 becomes 10. Positive values are kept as they are.
    /// </summary>
    private void PostInitialize()
    {
        if (SamplingRateHz <= 0)
        {
            SamplingRateHz = 1000;
        }

        if (SampleCount <= 0)
        {
            SampleCount = 10;
        }
    }
}
