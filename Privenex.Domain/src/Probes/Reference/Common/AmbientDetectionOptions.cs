/*
 * Holds ambient-lighting detection options as a data contract, replacing a non-positive shutter
 * time with 100 ms after construction and again after deserialization.
 */
using System.Runtime.Serialization;

namespace Privenex.Domain.Probes.Reference.Common;

[DataContract(Name = "AmbientDetectionOptions", Namespace = "")]
public class AmbientDetectionOptions
{
    [DataMember(Name = "DetectByAmbientLighting")]
    public bool DetectByAmbientLighting { get; set; }

    [DataMember(Name = "AmbientDetectionShutterMs")]
    public double AmbientDetectionShutterMs { get; set; }


    public AmbientDetectionOptions()
    {
        PostInitialize();
    }


    /// <summary>
    /// Runs the same default after deserialization, which may bypass the constructor.
    /// </summary>
    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        PostInitialize();
    }

    private void PostInitialize()
    {
        if (AmbientDetectionShutterMs <= 0.0)
        {
            AmbientDetectionShutterMs = 100.0;
        }
    }
}
