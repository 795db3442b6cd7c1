/*
 * Holds the program-wide camera settings as one data-contract entity with a fixed Id. It covers
 * which camera types to initialize, whether to load the default user set, and the synchronization
 * and trigger options for master and secondary cameras. Camera types are normalized in one place,
 * the private setter. Both constructors and deserialization pass through that setter, so Ids is
 * never stored alongside Flir or W3Flir.
 */
using System.Runtime.Serialization;
using Privenex.Domain.Common;
using CameraLibrary.Common;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Cameras
{
    [DataContract(Name = "GlobalCameraSettings", Namespace = "")]
    public class GlobalCameraSettings : ISerializableEntity, IEntity, IGenericEntity<string>
    {
        /// <summary>
        /// Constant, so every instance shares one Id.
        /// </summary>
        public string Id => "GlobalCamera";

        public bool PreventSerialization { get; set; }

        CameraTypes _initializedCameraTypes;
        [DataMember(Name = "InitializedCameraTypes", IsRequired = true)]
        public CameraTypes InitializedCameraTypes
        {
            get => _initializedCameraTypes;
            private set
            {
                // Example: Flir | Ids is stored as Flir, and W3Flir | Ids as W3Flir. Ids alone, or
                // any combination without Ids, is stored unchanged.
                if ((value.HasFlag(CameraTypes.Flir) || value.HasFlag(CameraTypes.W3Flir)) && value.HasFlag(CameraTypes.Ids))
                {
                    _initializedCameraTypes = value.SetEnumFlagOff(CameraTypes.Ids);
                }
                else
                {
                    _initializedCameraTypes = value;
                }
            }
        }

        [DataMember(Name = "LoadDefaultUserSet")]
        public bool LoadDefaultUserSet { get; set; }

        [DataMember(Name = "SynchronizationMode")]
        public SynchronizationMode SynchronizationMode { get; set; }

        [DataMember(Name = "SynchronizationPreset")]
        public SynchronizationPreset SynchronizationPreset { get; set; }

        /// <summary>
        /// The stored name OutputPinNumber differs from the property name. Renaming the property
        /// leaves saved data readable, but changing the Name string does not.
        /// </summary>
        [DataMember(Name = "OutputPinNumber")]
        public int OutputPinPortNumber { get; set; }

        [DataMember(Name = "InvertOutputSignal")]
        public bool InvertOutputSignal { get; set; }

        [DataMember(Name = "InvertOutputHighSpeedTrigger")]
        public bool InvertOutputHighSpeedTrigger { get; set; }

        /// <summary>
        /// Nullable; the parameterless constructor sets it to null.
        /// </summary>
        [DataMember(Name = "MasterCameraId")]
        public string? MasterCameraId { get; set; }
        
        [DataMember(Name = "InputPinNumber")]
        public int InputPinPortNumber { get; set; }

        [DataMember(Name = "TriggerOnFallingEdge")]
        public bool TriggerOnFallingEdge { get; set; }

        [DataMember(Name = "InvertInputHighSpeedSignal")]
        public bool InvertInputHighSpeedSignal { get; set; }

        [DataMember(Name = "UseSwTriggerOnSecondaryCameras")]
        public bool UseSwTriggerOnSecondaryCameras { get; set; }

        public GlobalCameraSettings(
            CameraTypes initializedCameraTypes,
            bool loadDefaultUserSet,
            SynchronizationMode synchronizationMode,
            SynchronizationPreset synchronizationPreset,
            int outputPinNumber,
            bool invertOutputSignal,
            bool invertOutputHighSpeedTrigger,
            string? masterCameraId,
            int inputPinNumber,
            bool triggerOnFallingEdge,
            bool invertInputHighSpeedSignal,
            bool useSwTriggerOnSecondaryCameras)
        {
            // Goes through the private setter, so the Ids rule above applies to constructed
            // objects too.
            InitializedCameraTypes = initializedCameraTypes;
            LoadDefaultUserSet = loadDefaultUserSet;
            SynchronizationMode = synchronizationMode;
            SynchronizationPreset = synchronizationPreset;
            OutputPinPortNumber = outputPinNumber;
            InvertOutputSignal = invertOutputSignal;
            InvertOutputHighSpeedTrigger = invertOutputHighSpeedTrigger;
            MasterCameraId = masterCameraId;
            InputPinPortNumber = inputPinNumber;
            TriggerOnFallingEdge = triggerOnFallingEdge;
            InvertInputHighSpeedSignal = invertInputHighSpeedSignal;
            UseSwTriggerOnSecondaryCameras = useSwTriggerOnSecondaryCameras;
        }

        /// <summary>
        /// Defaults: master-secondary synchronization with the FlirOptoCoupled preset, loading of
        /// the default user set on, both pin numbers 0, and every inversion and trigger flag off.
        /// </summary>
        public GlobalCameraSettings() : this(
            (CameraTypes)2 | CameraTypes.Ids, true,
            SynchronizationMode.MasterSecondary,
            SynchronizationPreset.FlirOptoCoupled,
            0, false, false,
            null, 0, false, false, false)
        { }
    }
}
