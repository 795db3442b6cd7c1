namespace Privenex.Domain.Devices.LightControl
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Privenex.Domain.Common;

    /// <summary>
    /// Serializable settings for the light control configurations.
    /// </summary>
    [DataContract(Name = "LightControlSettings", Namespace = "http://schemas.datacontract.org/2004/07/Privenex.Domain.Outputs.LightControl")]
    public class LightControlSettings : ISerializableEntity
    {
        [DataMember(Name = "Configurations")]
        public List<LightControlConfiguration> Configurations { get; set; } = new List<LightControlConfiguration>();

        /// <summary>
        /// Sets the same defaults as deserialization, so new and loaded settings follow the same
        /// rules.
        /// </summary>
        public LightControlSettings()
        {
            // Ensure initialization for deserialization and direct instantiation.
            OnDeserialized(default);
        }

        public string Id => nameof(LightControlSettings);

        public bool PreventSerialization { get; set; }

        /// <summary>
        /// Light switching on occurs simultaneously with the opening of the loader/locker shutter.
        /// Manual shutter opening takes longer than light switching (in range ~100 - 200ms).
        /// If light was switched on together with manual shutter opening, camera acquisition wouldn't start immediately when shutter is opened, and imidiate shutter closing would cause motion blur.
        /// </summary>
        [DataMember(Name = "WaitBeforeStartMs")]
        public int WaitBeforeStartWithManualShutterMs { get; set; } = 200;

        /// <summary>
        /// With automatic shutter system, the light has minimal switching delay compared to shutter opening time (500 - 2000ms).
        /// If light switches on during shutter movement, motion blur can still occur.
        /// </summary>
        [DataMember(Name = "WaitBeforeStartWithAutoShutterMs")]
        public int WaitBeforeStartWithAutoShutterMs { get; set; } = 1000;

        /// <summary>
        /// The data contract serializer skips both constructors and initializers, so the missing
        /// list and zero waits are repaired here after loading.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Ensure initialization for old serialized data.
            Configurations ??= new List<LightControlConfiguration>();

            // A stored value of zero or less is reset to the default, so the configured wait is
            // always positive.
            if (WaitBeforeStartWithManualShutterMs <= 0) WaitBeforeStartWithManualShutterMs = 200;
            if (WaitBeforeStartWithAutoShutterMs <= 0) WaitBeforeStartWithAutoShutterMs = 1000;
        }
    }
}
