/*
 * Mutable, unvalidated set of global camera and synchronization settings carried by
 * SetGlobalCameraSettings and GetGlobalCameraSettings. Unset properties keep their type defaults,
 * so port numbers are 0, flags are false and MasterCameraId is null.
 */
using Privenex.Application.Requests.Cameras.Dtos;

namespace Privenex.Application.Requests.Settings.Dtos {
    public class GlobalCameraSettingsDto {
        public CameraTypesDto CameraTypes { get; set; }
        public bool LoadDefaultUserSet { get; set; }
        public SynchronizationModeDto SynchronizationMode { get; set; }
        public SynchronizationPresetDto SynchronizationPreset { get; set; }
        public int OutputPinPortNumber { get; set; }
        public bool InvertOutputSignal { get; set; }
        public bool InvertOutputHighSpeedTrigger { get; set; }
        public string MasterCameraId { get; set; }
        public int InputPinPortNumber { get; set; }
        public bool TriggerOnFallingEdge { get; set; }
        public bool InvertInputHighSpeedSignal { get; set; }
        public bool UseSwTriggerOnSecondaryCameras { get; set; }
    }
}
