/*
 * Holds the settings for an analog output with a profile file path and an analog range, written
 * under the data contract name "AdvantechConfiguration".
 */
using System.Runtime.Serialization;
using Automation.BDaq;

namespace Privenex.Domain.Devices.Configurations;

[DataContractAttribute(Name = "AdvantechConfiguration", Namespace = "")]
public class AdvantechOutputConfiguration : AnalogOutputConfiguration
{
    public override string Id => "Advantech DAQ";

    [DataMember(Name = "ProfileFilePath")]
    public string ProfileFilePath { get; set; }

    /// <summary>
    /// The data contract serializer creates the object without running the property initializer.
    /// Setting the default here, before members are read, means a stored AnalogRange overwrites it
    /// and a missing one leaves the default.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        this.AnalogRange = DefaultAnalogRange;
    }

    [DataMember(Name = "AnalogRange")] 
    public ValueRange AnalogRange { get; set; } = DefaultAnalogRange;

    private const ValueRange DefaultAnalogRange = unchecked((ValueRange)(-1));
}
