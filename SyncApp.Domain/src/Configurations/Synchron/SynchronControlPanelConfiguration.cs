/*
 * Holds the control-panel settings for data-contract serialization, with defaults set by the
 * initializers. For example, the camera rate defaults to 50 fps, frequency to 25.0 Hz and time to
 * 60.0 s.
 */
using System.Runtime.Serialization;
using SyncApp.Domain.Commands.Synchron.Parameters;

namespace SyncApp.Domain.Configurations.Synchron;

[DataContract( Name = nameof( SynchronControlPanelConfiguration ) )]
public class SynchronControlPanelConfiguration {
    /// <summary>
    /// This property has no initializer, so it starts as the enum value zero.
    /// </summary>
    [DataMember( Name = nameof( FunctionMode ) )]
    public SynchronFunctionMode FunctionMode { get; set; }

    [DataMember( Name = nameof( KeepTriggeringOnFrequencyOverflow ) )]
    public bool KeepTriggeringOnFrequencyOverflow { get; set; }

    [DataMember( Name = nameof( VoltageRange ) )]
    public SynchronVoltageRange VoltageRange { get; set; } = SynchronVoltageRange.Bip10Volts;

    [DataMember( Name = nameof( CameraFps ) )]
    public int CameraFps { get; set; } = 50;

    /// <summary>
    /// PeakNth, ValleyNth and PeakValleyNth each default to 1. Nothing here checks ranges, so zero
    /// or negative values are stored as given.
    /// </summary>
    [DataMember( Name = nameof( PeakNth ) )]
    public int PeakNth { get; set; } = 1;

    [DataMember( Name = nameof( ValleyNth ) )]
    public int ValleyNth { get; set; } = 1;

    [DataMember( Name = nameof( PeakValleyNth ) )]
    public int PeakValleyNth { get; set; } = 1;

    [DataMember( Name = nameof( StrobePointsPerPeriod ) )]
    public int StrobePointsPerPeriod { get; set; } = 20;
    
    [DataMember( Name = nameof( FrequencyHz ) )]
    public double FrequencyHz { get; set; } = 25.0;
    
    [DataMember( Name = nameof( TimeS ) )]
    public double TimeS { get; set; } = 60.0;
    
    /// <summary>
    /// The three zero-crossing counters also default to 1, with no range checks.
    /// </summary>
    [DataMember( Name = nameof( ZeroCrossingRisingNth ) )]
    public int ZeroCrossingRisingNth { get; set; } = 1;
    
    [DataMember( Name = nameof( ZeroCrossingFallingNth ) )]
    public int ZeroCrossingFallingNth { get; set; } = 1;
    
    [DataMember( Name = nameof( ZeroCrossingBothNth ) )]
    public int ZeroCrossingBothNth { get; set; } = 1;
}
