/*
 * Maps a live-camera RealtimeMethod with a 3D config to and from its stored contract, which adds
 * CorrespondenceFinderOptions beside the 2D fields. Serialization copies the config, camera and
 * measurement setup, options, probes and value lists into the surrogate. On load, OnDeserialized
 * rebuilds frame-info computed values, drops obsolete computed and output configs and upgrades the
 * input and computed lists. The provider then rebuilds the config, applies each option only when
 * stored, constructs the RealtimeMethod and sets computed, input and output values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Privenex.Domain.Measurement;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Inputs;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using Privenex.Domain.Outputs;
using GalriNor.Tracking.Search.Stereo;

namespace Privenex.Domain.Persistence.Methods
{
    /// <summary>
    /// Stored contract for the 3D live method; member names such as Description are part of the
    /// stored format and stay fixed even if property names change.
    /// </summary>
    [DataContract(Name = "PrivenexMethod3D", Namespace = "")]
    public class RealtimeMethod3dSurrogate : MethodSurrogate
    {
        [DataMember(Name = "Description", IsRequired = true)]
        public MethodConfig3dSurrogate MethodConfig { get; set; }

        [DataMember(Name = "CameraSetup", IsRequired = true)]
        public CameraSetup CameraSetup { get; set; }

        /// <summary>
        /// Required here, so the serializer rejects files without it instead of substituting a
        /// default.
        /// </summary>
        [DataMember(Name = "MeasurementConfig", IsRequired = true)]
        public RealtimeMeasurementConfig MeasurementConfig { get; set; }

        [DataMember(Name = "GlobalComputationOptions")]
        public GlobalComputationOptions ComputationOptions { get; set; }

        [DataMember(Name = "CorrespondenceFinderOptions")]
        public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; set; }

        [DataMember(Name = "Probes")]
        public List<Probe> Probes { get; set; }

        [DataMember(Name = "ComputedValues")]
        public List<ComputedValueConfigSurrogate> ComputedValues { get; set; }

        [DataMember(Name = "InputValues")]
        public List<InputValueConfigSurrogate> InputValues { get; set; }

        [DataMember(Name = "OutputValues")]
        public List<OutputValueConfig> OutputValues { get; set; }

        /// <summary>
        /// This hook derives no input values, so a null InputValues stays null here and the
        /// provider later skips SetInputValues.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            ComputedValues = InitializeFrameInfoConfigs(ComputedValues);

            // Removal runs on the list returned by InitializeFrameInfoConfigs, and the upgrade
            // below sees the list after removal.
            RemoveObsoleteComputedValueConfigs(ComputedValues);
            RemoveObsoleteOutputValueConfigs(OutputValues);

            UpdateInputAndComputedValueConfigsToCurrentVersion(InputValues, ComputedValues);
        }
    }

    public class RealtimeMethod3dSurrogateProvider : Method3dSurrogateProvider<RealtimeMethod, RealtimeMethod3dSurrogate>
    {
        protected override RealtimeMethod3dSurrogate GetObjectToSerialize(RealtimeMethod method)
        {
            // Only MethodConfig3D is accepted, and that typed config also supplies the
            // CorrespondenceFinderOptions written beside it.
            if (!(method.MethodConfig is MethodConfig3D methodConfig3D))
            {
                throw new ArgumentException("Only 3D method is supported.");
            }

            return new RealtimeMethod3dSurrogate
            {
                MethodConfig = GetMethodConfigToSerialize(methodConfig3D),
                CameraSetup = method.CameraSetup,
                MeasurementConfig = method.MeasurementConfig,
                ComputationOptions = method.MethodConfig.ComputationOptions,
                CorrespondenceFinderOptions = methodConfig3D.CorrespondenceFinderOptions,
                Probes = method.Probes.ToList(),
                ComputedValues = GetComputedValueConfigsToSerialize(method.ComputedValues),
                InputValues = GetInputValueConfigsToSerialize(method.InputValues),
                OutputValues = method.OutputValues.ToList(),
            };
        }

        protected override RealtimeMethod GetDeserializedObject(RealtimeMethod3dSurrogate surrogate)
        {
            // Each option is applied only when present in the file, so an absent one leaves the
            // value the config was rebuilt with.
            MethodConfig3D deserializedMethodConfig = GetDeserializedMethodConfig(surrogate.MethodConfig)!;
            if (surrogate.ComputationOptions is not null)
            {
                deserializedMethodConfig.SetComputationOptions(surrogate.ComputationOptions);
            }
            if (surrogate.CorrespondenceFinderOptions is not null)
            {
                deserializedMethodConfig.SetCorrespondenceFinderOptions(surrogate.CorrespondenceFinderOptions);
            }

            List<Probe> probes = surrogate.Probes ?? new List<Probe>();

            // Construction follows the option steps, so the method receives the config with its
            // stored options already applied.
            var instance = new RealtimeMethod(deserializedMethodConfig, surrogate.CameraSetup, surrogate.MeasurementConfig, probes);

            if (surrogate.ComputedValues is not null)
            {
                List<ComputedValueConfig> computedValues = GetDeserializedComputedValueConfigs(surrogate.ComputedValues);
                instance.SetComputedValues(computedValues);
            }

            if (surrogate.InputValues is not null)
            {
                List<InputValueConfig> inputValues = GetDeserializedInputValueConfigs(surrogate.InputValues);
                instance.SetInputValues(inputValues);
            }

            // Output values are applied last and only when stored.
            if (surrogate.OutputValues is not null)
            {
                instance.SetOutputValues(surrogate.OutputValues);
            }

            return instance;
        }
    }
}
