/*
 * Maps a live-camera RealtimeMethod with a 2D config to and from its stored contract. The provider
 * copies config, camera setup, measurement config, computation options, probes and value lists
 * into the surrogate. On load, the surrogate's OnDeserialized hook first repairs and upgrades the
 * lists, then the provider rebuilds the config, constructs the RealtimeMethod and applies
 * computed, input and output values in that order, each only when present.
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

namespace Privenex.Domain.Persistence.Methods
{
    /// <summary>
    /// Saved contract for a flat live-camera method. The name "PrivenexMethod" and the member
    /// "Description" belong to the stored format.
    /// </summary>
    [DataContract(Name = "PrivenexMethod", Namespace = "")]
    public class RealtimeMethod2dSurrogate : MethodSurrogate
    {
        /// <summary>
        /// IsRequired makes the serializer fail on files without this member, whereas the optional
        /// members may arrive null and are handled in OnDeserialized or by the provider.
        /// </summary>
        [DataMember(Name = "Description", IsRequired = true)]
        public MethodConfig2dSurrogate MethodConfig { get; set; }

        [DataMember(Name = "CameraSetup", IsRequired = true)]
        public CameraSetup CameraSetup { get; set; }

        [DataMember(Name = "MeasurementConfig")]
        public RealtimeMeasurementConfig MeasurementConfig { get; set; }

        [DataMember(Name = "GlobalComputationOptions")]
        public GlobalComputationOptions ComputationOptions { get; set; }

        [DataMember(Name = "Probes")]
        public List<Probe> Probes { get; set; }

        [DataMember(Name = "ComputedValues")]
        public List<ComputedValueConfigSurrogate> ComputedValues { get; set; }

        [DataMember(Name = "InputValues")]
        public List<InputValueConfigSurrogate> InputValues { get; set; }

        [DataMember(Name = "OutputValues")]
        public List<OutputValueConfig> OutputValues { get; set; }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // Files without MeasurementConfig get a default one, so the provider never passes null
            // to the RealtimeMethod constructor.
            if (MeasurementConfig == null)
            {
                MeasurementConfig = new RealtimeMeasurementConfig();
            }

            // Input values are derived before InitializeFrameInfoConfigs replaces ComputedValues,
            // so they come from the computed values as read from the file.
            if (InputValues == null)
            {
                InputValues = CreateInputValuesFromComputedValues(ComputedValues);
            }

            // The returned list replaces the stored one, and the removal and upgrade steps below
            // work on that new list.
            ComputedValues = InitializeFrameInfoConfigs(ComputedValues);

            RemoveObsoleteComputedValueConfigs(ComputedValues);
            RemoveObsoleteOutputValueConfigs(OutputValues);

            UpdateInputAndComputedValueConfigsToCurrentVersion(InputValues, ComputedValues);
        }
    }

    public class RealtimeMethod2dSurrogateProvider : Method2dSurrogateProvider<RealtimeMethod, RealtimeMethod2dSurrogate>
    {
        /// <summary>
        /// Only MethodConfig2D is written; a 3D config raises ArgumentException here.
        /// </summary>
        protected override RealtimeMethod2dSurrogate GetObjectToSerialize(RealtimeMethod method)
        {
            if (!(method.MethodConfig is MethodConfig2D methodConfig2D))
            {
                throw new ArgumentException("Only 2D method is supported.");
            }

            // Output values are copied with ToList as stored types, while computed and input
            // values are converted to surrogate types by the base class.
            return new RealtimeMethod2dSurrogate
            {
                MethodConfig = GetMethodConfigToSerialize(methodConfig2D),
                CameraSetup = method.CameraSetup,
                MeasurementConfig = method.MeasurementConfig,
                ComputationOptions = method.MethodConfig.ComputationOptions,
                Probes = method.Probes.ToList(),
                ComputedValues = GetComputedValueConfigsToSerialize(method.ComputedValues),
                InputValues = GetInputValueConfigsToSerialize(method.InputValues),
                OutputValues = method.OutputValues.ToList(),
            };
        }

        protected override RealtimeMethod GetDeserializedObject(RealtimeMethod2dSurrogate surrogate)
        {
            MethodConfig2D deserializedMethodConfig = GetDeserializedMethodConfig(surrogate.MethodConfig)!;
            if (surrogate.ComputationOptions is not null)
            {
                deserializedMethodConfig.SetComputationOptions(surrogate.ComputationOptions);
            }

            List<Probe> probes = surrogate.Probes ?? new List<Probe>();

            // No record folder is involved here; the method is built from config, camera setup,
            // measurement config and probes alone.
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

            // Output values are stored as OutputValueConfig directly, so they go to
            // SetOutputValues without a conversion step.
            if (surrogate.OutputValues is not null)
            {
                instance.SetOutputValues(surrogate.OutputValues);
            }

            return instance;
        }
    }
}
