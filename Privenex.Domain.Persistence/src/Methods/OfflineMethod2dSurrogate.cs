/*
 * Converts an OfflineMethod to and from a data-contract surrogate, with one provider for 2D method
 * configurations and one for 3D, plus the 3D stored contract itself. Serializing copies the
 * method's config, image setup, computation options, probes, value configs and record info into
 * the surrogate. Deserializing rebuilds the config first, then constructs the OfflineMethod around
 * the provider's record folder path, then applies computed and input values. A provider built with
 * a null folder path can serialize but throws on deserialize. The 3D contract's OnDeserialized
 * hook fills and upgrades the value lists before the provider reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using GalriNor.Tracking.Search.Stereo;
using Privenex.Domain.Measurement;

namespace Privenex.Domain.Persistence.Methods
{
    /// <summary>
    /// Writes only methods whose config is MethodConfig2D; every method it deserializes is bound to
    /// the folder path given at construction, which is taken from the provider and not from the
    /// surrogate.
    /// </summary>
    public class OfflineMethod2dSurrogateProvider : Method2dSurrogateProvider<OfflineMethod, OfflineMethod2dSurrogate>
    {
        /// <summary>
        /// Null is accepted here; it only makes GetDeserializedObject throw, so such a provider is
        /// usable for writing alone.
        /// </summary>
        private readonly string _recordFolderPath;

        public OfflineMethod2dSurrogateProvider(string recordFolderPath)
        {
            _recordFolderPath = recordFolderPath;
        }

        protected override OfflineMethod2dSurrogate GetObjectToSerialize(OfflineMethod offlineMethod)
        {
            // Any other config type, such as MethodConfig3D, raises ArgumentException instead of
            // being written under this 2D contract.
            if (!(offlineMethod.MethodConfig is MethodConfig2D methodConfig2D))
            {
                throw new ArgumentException("Only 2D method is supported.");
            }

            // Probes are copied into a new list via ToList so the surrogate does not share the
            // method's collection, while value configs are converted to their surrogate types by
            // the base class.
            return new OfflineMethod2dSurrogate
            {
                MethodConfig = GetMethodConfigToSerialize(methodConfig2D),
                ImageSetup = offlineMethod.ImageSetup,
                ComputationOptions = offlineMethod.MethodConfig.ComputationOptions,
                Probes = offlineMethod.Probes.ToList(),
                ComputedValues = GetComputedValueConfigsToSerialize(offlineMethod.ComputedValues),
                InputValues = GetInputValueConfigsToSerialize(offlineMethod.InputValues),
                RecordInfo = offlineMethod.RecordInfo,
            };
        }

        protected override OfflineMethod GetDeserializedObject(OfflineMethod2dSurrogate surrogate)
        {
            // Checked before anything is built, so a serialization-only provider fails without
            // doing partial work.
            if (_recordFolderPath == null)
            {
                throw new InvalidOperationException("Surrogate provider is intended for serialization of OfflineMethod only.");
            }

            // The null-forgiving operator asserts that the base conversion returns a config;
            // stored computation options replace its defaults only when the member was present in
            // the file.
            MethodConfig2D deserializedMethodConfig = GetDeserializedMethodConfig(surrogate.MethodConfig)!;
            if (surrogate.ComputationOptions is not null)
            {
                deserializedMethodConfig.SetComputationOptions(surrogate.ComputationOptions);
            }
            // A missing Probes member becomes an empty list, so the method never receives null
            // probes.
            List<Probe> probes = surrogate.Probes ?? new List<Probe>();
            // Record info falls back in order: the stored value, then LoadLegacyRecordInfo reading
            // from the record folder, then a default RecordInfo when both of those are null.
            RecordInfo recordInfo = surrogate.RecordInfo ?? LoadLegacyRecordInfo(_recordFolderPath) ?? new RecordInfo();

            var instance = new OfflineMethod(_recordFolderPath, deserializedMethodConfig, surrogate.ImageSetup, probes, recordInfo);

            // Value lists are applied after construction and only when present, so a null list
            // leaves the method with whatever its constructor set up.
            if (surrogate.ComputedValues is not null)
            {
                List<ComputedValueConfig> computedValues = GetDeserializedComputedValueConfigs(surrogate.ComputedValues);
                instance.SetComputedValues(computedValues);
            }

            if (surrogate.InputValues is not null)
            {
                List<Inputs.InputValueConfig> inputValues = GetDeserializedInputValueConfigs(surrogate.InputValues);
                instance.SetInputValues(inputValues);
            }

            return instance;
        }
    }

    /// <summary>
    /// Stored contract for 3D offline methods; CorrespondenceFinderOptions is kept as a member of
    /// its own beside the method config.
    /// </summary>
    [DataContract(Name = "OfflineMethod3D", Namespace = "")]
    public class OfflineMethod3dSurrogate : MethodSurrogate
    {
        [DataMember(Name = "MethodConfig", IsRequired = true)]
        public MethodConfig3dSurrogate MethodConfig { get; set; }

        [DataMember(Name = "ImageSetup", IsRequired = true)]
        public ImageSetup ImageSetup { get; set; }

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

        [DataMember(Name = "RecordInfo")]
        public RecordInfo RecordInfo { get; set; }

        /// <summary>
        /// Older files without InputValues get them derived from the computed values, and both
        /// lists are then upgraded to the current format on every load, including lists just
        /// derived.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (InputValues == null)
            {
                InputValues = CreateInputValuesFromComputedValues(ComputedValues);
            }

            UpdateInputAndComputedValueConfigsToCurrentVersion(InputValues, ComputedValues!);
        }
    }

    public class OfflineMethod3dSurrogateProvider : Method3dSurrogateProvider<OfflineMethod, OfflineMethod3dSurrogate>
    {
        private readonly string _recordFolderPath;

        public OfflineMethod3dSurrogateProvider(string recordFolderPath)
        {
            _recordFolderPath = recordFolderPath;
        }

        protected override OfflineMethod3dSurrogate GetObjectToSerialize(OfflineMethod offlineMethod)
        {
            if (!(offlineMethod.MethodConfig is MethodConfig3D methodConfig3D))
            {
                throw new ArgumentException("Only 3D method is supported.");
            }

            // Serialization refuses a 3D config without correspondence options, so every file this
            // provider writes carries them.
            if (methodConfig3D.CorrespondenceFinderOptions == null)
            {
                throw new NullReferenceException("CorrespondenceFinderOptions must be specified");
            }

            return new OfflineMethod3dSurrogate
            {
                MethodConfig = GetMethodConfigToSerialize(methodConfig3D),
                ImageSetup = offlineMethod.ImageSetup,
                ComputationOptions = offlineMethod.MethodConfig.ComputationOptions,
                CorrespondenceFinderOptions = methodConfig3D.CorrespondenceFinderOptions,
                Probes = offlineMethod.Probes.ToList(),
                ComputedValues = GetComputedValueConfigsToSerialize(offlineMethod.ComputedValues),
                InputValues = GetInputValueConfigsToSerialize(offlineMethod.InputValues),
                RecordInfo = offlineMethod.RecordInfo,
            };
        }

        protected override OfflineMethod GetDeserializedObject(OfflineMethod3dSurrogate surrogate)
        {
            if (_recordFolderPath == null)
            {
                throw new InvalidOperationException("Surrogate provider is intended for serialization of OfflineMethod only.");
            }

            // The config receives computation and correspondence options from the surrogate before
            // the method is constructed around it.
            MethodConfig3D deserializedMethodConfig = GetDeserializedMethodConfig(surrogate.MethodConfig)!;
            deserializedMethodConfig.SetComputationOptions(surrogate.ComputationOptions);
            deserializedMethodConfig.SetCorrespondenceFinderOptions(surrogate.CorrespondenceFinderOptions);

            List<Probe> probes = surrogate.Probes ?? new List<Probe>();
            // Same three-step record info fallback as the 2D provider: stored value, legacy folder
            // data, then a default.
            RecordInfo recordInfo = surrogate.RecordInfo ?? LoadLegacyRecordInfo(_recordFolderPath) ?? new RecordInfo();

            var instance = new OfflineMethod(_recordFolderPath, deserializedMethodConfig, surrogate.ImageSetup, probes, recordInfo);

            if (surrogate.ComputedValues is not null)
            {
                List<ComputedValueConfig> computedValues = GetDeserializedComputedValueConfigs(surrogate.ComputedValues);
                instance.SetComputedValues(computedValues);
            }

            if (surrogate.InputValues is not null)
            {
                List<Inputs.InputValueConfig> inputValues = GetDeserializedInputValueConfigs(surrogate.InputValues);
                instance.SetInputValues(inputValues);
            }

            return instance;
        }
    }
}
