/*
 * Represents a method run over a recorded image set stored in a working folder. The usual order
 * is: construct; Initialize, which opens the image accessor, clamps the record's indices to the
 * frame count and opens the input-values provider; optionally SetComputationRange while
 * ResultsInfo is still null; then InitializeDataStorage, which allocates one slot per frame.
 * GetComputedValues reads one frame by combining recorded input values with stored results.
 * EnumerateComputedIndices walks from the reference frame to the end frame by the step, forwards
 * or backwards. Release drops the accessor, provider and storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using CameraLibrary.Common.ImageSource.RandomAccess;
using GalriNor.Common;
using GalriNor.Tracking;
using Utils.Common;
using Utils.Common.Extensions;
using Privenex.Domain.Measurement;

namespace Privenex.Domain.Methods
{
    public class OfflineMethod : Method, IFrameIndexProvider
    {
        public string WorkingDirectory { get; }
        public string RecordName { get; }
        public RecordInfo RecordInfo { get; }

        public int ReferenceIndex => RecordInfo.ReferenceIndex;
        /// <summary>
        /// Returns -1 while RecordInfo.EndIndex is unset. Initialize always fills it.
        /// </summary>
        public int EndIndex => RecordInfo.EndIndex ?? -1;
        public int ComputationStep => RecordInfo.ComputationStep;

        /// <summary>
        /// The frame index reported through IFrameIndexProvider is the reference frame.
        /// </summary>
        int IFrameIndexProvider.FrameIndex => ReferenceIndex;

        public bool IsComputationDirectionSupported
        {
            get
            {
                // An end before the reference (for example reference 50, end 10) means a backward
                // run, which needs every probe to support it. With no probes, All returns true.
                if (EndIndex < ReferenceIndex)
                {
                    // Necesitamos saber si todas las sondas soportan computación hacia el pasado
                    return Probes.All(item => item.IsBackwardsComputationSupported);
                }

                return true;
            }
        }

        public IRecordedImagesAccessor ImagesAccessor { get; private set; }
        public ComputedDataStorage DataStorage { get; private set; }
        public ResultsInfo ResultsInfo { get; set; }

        private bool _isReleased;
        private IInputValuesProvider _inputValuesProvider;

        public OfflineMethod(string workingDirectory, IMethodConfig methodConfig, ImageSetup imageSetup, IReadOnlyCollection<Probe> probes, RecordInfo recordInfo)
            : base(methodConfig, imageSetup, probes)
        {
            this.WorkingDirectory = workingDirectory;
            // Path.GetFileName of a folder path such as "rec/run1" gives "run1".
            this.RecordName = Path.GetFileName(workingDirectory);
            this.RecordInfo = recordInfo;
        }

        /// <summary>
        /// Throws once Release has run. Calling it again replaces the accessor and disposes and
        /// recreates the provider.
        /// </summary>
        public void Initialize(IAppFilePaths appFilePaths, IRecordedImagesAccessorFactory imagesAccessorFactory, IInputValuesProviderFactory inputValuesProviderFactory, IOfflineImagePlayerRecorderSettingsFactory settingsFactory)
        {
            if (_isReleased)
            {
                throw new ObjectDisposedException(nameof(OfflineMethod));
            }

            InitializeImagesAccessor(imagesAccessorFactory, settingsFactory, RecordInfo);
            InitializeInputValuesProvider(appFilePaths, inputValuesProviderFactory);
        }

        /// <summary>
        /// Needs Initialize first so the frame count is known, and must run before ResultsInfo is
        /// assigned. With 100 frames, (20, 99) is accepted and (20, 100) throws. An end lower than
        /// the reference is allowed and produces a backward run.
        /// </summary>
        public void SetComputationRange(int referenceTimeIndex, int endTimeIndex)
        {
            if (ImagesAccessor == null)
            {
                throw new InvalidOperationException($"{nameof(ImagesAccessor)} must be set before setting computation range.");
            }

            if (RecordInfo == null)
            {
                throw new InvalidOperationException($"{nameof(RecordInfo)} must be set before setting computation range.");
            }

            if (ResultsInfo != null)
            {
                throw new InvalidOperationException($"{nameof(ResultsInfo)} must be set after setting computation range.");
            }

            if (referenceTimeIndex < 0 || referenceTimeIndex >= ImagesAccessor.FramesCount)
            {
                throw new ArgumentOutOfRangeException(nameof(referenceTimeIndex), $"Requested {nameof(referenceTimeIndex)} is '{referenceTimeIndex}' but the frame count is '{ImagesAccessor.FramesCount}'.");
            }
            if (endTimeIndex < 0 || endTimeIndex >= ImagesAccessor.FramesCount)
            {
                throw new ArgumentOutOfRangeException(nameof(endTimeIndex), $"Requested {nameof(endTimeIndex)} is '{endTimeIndex}' but the frame count is '{ImagesAccessor.FramesCount}'.");
            }

            RecordInfo.ReferenceIndex = referenceTimeIndex;
            RecordInfo.EndIndex = endTimeIndex;
        }

        /// <summary>
        /// Builds one tracked-probe template per probe, all sharing one UnifiedMinMaxValueProvider
        /// and one value converter. Every frame then gets its own deep copies, so frame slots never
        /// share probe objects. Memory grows with frames times probes.
        /// </summary>
        internal void InitializeDataStorage(ITrackedProbeFactory trackedProbeFactory)
        {
            if (trackedProbeFactory == null)
            {
                throw new ArgumentNullException(nameof(trackedProbeFactory));
            }

            if (ImagesAccessor == null)
            {
                throw new InvalidOperationException("ImageAccessor must be set.");
            }

            var unifiedMinMaxValueProvider = new UnifiedMinMaxValueProvider();

            var valueConverter = CreateValueConverter();
            var template = Probes.Select(p =>
                trackedProbeFactory.CreateTrackedProbe(p, 
                    MethodConfig.VibrographyOptions, 
                    false, 
                    false, 
                    unifiedMinMaxValueProvider, 
                    valueConverter))
                .ToList();

            var imagesCount = ImagesAccessor.FramesCount;
            var initData = new IReadOnlyList<IComputedProbe>[imagesCount];
            var initCustom = new IReadOnlyDictionary<ProbeValueId, ComputedValue>[imagesCount];
            // This array's elements stay null until SetData fills them. Until then,
            // GetSpectrumValues returns null and CopyDataTo from that slot throws.
            var initSpec = new IReadOnlyDictionary<ProbeValueId, (ProminentFrequencyInfo Info, System.Numerics.Complex[] Spectrum)?>[imagesCount];
            var customKeys = GetComputedCustomValueTypes();

            for (int i = 0; i < imagesCount; i++)
            {
                initData[i] = template.Select(o => o.CreateDeepCopy()).ToList();
                // Every custom key starts as ComputedValue(null). A repeated key would make
                // ToDictionary throw.
                initCustom[i] = customKeys.ToDictionary(k => k, v => new ComputedValue(null));
            }
            
            // The storage takes its expected counts from slot 0: the template count and the custom
            // key count.
            DataStorage = new ComputedDataStorage(initData, initCustom, initSpec);
        }

        /// <summary>
        /// After this call, GetComputedValues throws until InitializeDataStorage runs again.
        /// </summary>
        public void ClearDataStorage()
        {
            if (_isReleased)
            {
                throw new InvalidOperationException($"{nameof(OfflineMethod)} is already released.");
            }

            DataStorage = null;
        }

        /// <summary>
        /// Each input value type starts empty, and the provider fills it using the frame's image
        /// id. If there is no provider, the values stay empty. Data storage is not needed here.
        /// </summary>
        public IReadOnlyDictionary<ProbeValueId, ComputedValue> GetComputedInputValues(int timeIndex)
        {
            if (ImagesAccessor == null)
            {
                throw new InvalidOperationException("Image accessor must be assigned!");
            }

            var inputValueTypes = GetComputedInputValueTypes();
            var result = new Dictionary<ProbeValueId, ComputedValue>(inputValueTypes.Length);
            foreach (var inputValueType in inputValueTypes)
            {
                result[inputValueType] = new ComputedValue();
            }

            var info = ImagesAccessor.GetImageInfo(timeIndex);
            _inputValuesProvider?.UpdateLastValues(info.Id, result);

            return result;
        }

        /// <summary>
        /// Input values are filled first, then stored probe and custom values are written over
        /// them, so stored results win on shared keys.
        /// </summary>
        public IReadOnlyDictionary<ProbeValueId, ComputedValue> GetComputedValues(int timeIndex)
        {
            if (ImagesAccessor == null)
            {
                throw new InvalidOperationException("Image accessor must be assigned!");
            }

            if (DataStorage == null)
            {
                throw new InvalidOperationException("Data storage must be assigned!");
            }

            var valueTypes = GetComputedValueTypes();
            var result = new Dictionary<ProbeValueId, ComputedValue>(valueTypes.Length);
            foreach (var valueType in valueTypes)
            {
                result[valueType] = new ComputedValue();
            }

            var info = ImagesAccessor.GetImageInfo(timeIndex);
            _inputValuesProvider?.UpdateLastValues(info.Id, result);

            DataStorage.GetComputedValues(timeIndex, result);

            return result;
        }

        public override string GetResultsFolder(IAppFilePaths appFilePaths)
        {
            if (_isReleased)
            {
                throw new InvalidOperationException($"{nameof(OfflineMethod)} is already released.");
            }

            var workingDirectory = GetRecordedDataFolder() ?? throw new InvalidOperationException("Working directory must be set.");
            // Builds <working dir>/<ResultsFolderName>/"data <current time>", so calls at
            // different times give different folders.
            var fileName = $"data {DateTime.Now.ToCompactString(" ")}";
            return Path.Combine(workingDirectory, appFilePaths.ResultsFolderName, fileName);
        }

        protected override string GetRecordedDataFolder()
        {
            return WorkingDirectory;
        }

        /// <summary>
        /// Once ResultsInfo is set, its path replaces the base class default.
        /// </summary>
        public override string GetRecordedInputValuesFilePath(IAppFilePaths appFilePaths)
        {
            if (ResultsInfo == null)
            {
                return base.GetRecordedInputValuesFilePath(appFilePaths);
            }
            return ResultsInfo.InputValuesFilePath;
        }

        public override IValueConverter CreateValueConverter()
        {
            if (_isReleased)
            {
                throw new InvalidOperationException($"{nameof(OfflineMethod)} is already released.");
            }

            return new OfflineMethodValueConverter(this);
        }

        /// <summary>
        /// The body runs lazily on enumeration, so RecordInfo is read at that point. Reference 10,
        /// end 30, step 5 gives 10, 15, 20, 25, 30; reference 30, end 10 gives 30, 25, 20, 15, 10.
        /// </summary>
        public System.Collections.Generic.IEnumerable<int> EnumerateComputedIndices()
        {
            int step = EndIndex >= ReferenceIndex ? ComputationStep : -ComputationStep;
            // The end is included only if the step lands on it exactly: reference 10, end 28, step
            // 5 stops at 25.
            for (int i = ReferenceIndex; step > 0 ? i <= EndIndex : i >= EndIndex; i += step)
            {
                yield return i;
            }
        }

        private void InitializeImagesAccessor(IRecordedImagesAccessorFactory imagesAccessorFactory, IOfflineImagePlayerRecorderSettingsFactory settingsFactory, RecordInfo recordInfo)
        {
            if (imagesAccessorFactory == null) throw new ArgumentNullException(nameof(imagesAccessorFactory));
            if (settingsFactory == null) throw new ArgumentNullException(nameof(settingsFactory));

            var offSettings = settingsFactory.Create(WorkingDirectory);
            ImagesAccessor = imagesAccessorFactory.Create(ImageSetup.CameraCount, offSettings);

            // With 100 frames, reference 120 and no end become reference 0 and end 99. The end is
            // never set below the reference. ReferenceIndex reads RecordInfo, the same object
            // Initialize passes in.
            var actualFramesCount = ImagesAccessor.FramesCount;
            // Ajustar RecordInfo si estaba fuera de rango
            if (recordInfo.ReferenceIndex < 0 || recordInfo.ReferenceIndex >= actualFramesCount)
            {
                recordInfo.ReferenceIndex = 0;
            }
            if (!recordInfo.EndIndex.HasValue || 
                recordInfo.EndIndex.Value < 0 || 
                recordInfo.EndIndex.Value >= actualFramesCount)
            {
                recordInfo.EndIndex = Math.Max(ReferenceIndex, actualFramesCount - 1);
            }
        }

        /// <summary>
        /// Any earlier provider is disposed first. A null path or a null result from TryCreate
        /// leaves input values empty.
        /// </summary>
        private void InitializeInputValuesProvider(IAppFilePaths appFilePaths, IInputValuesProviderFactory inputValuesProviderFactory)
        {
            if (inputValuesProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(inputValuesProviderFactory));
            }

            // Disponer proveedor anterior si existía
            _inputValuesProvider?.Dispose();
            _inputValuesProvider = null;
            var inputValuesPath = GetRecordedInputValuesFilePath(appFilePaths);
            if (inputValuesPath == null) return;

            _inputValuesProvider = inputValuesProviderFactory.TryCreate(GetComputedInputValueTypes(), inputValuesPath);
        }

        /// <summary>
        /// Repeated calls do nothing. ClearDataStorage must run before the flag is set, because it
        /// throws once the method is released. Afterwards, Initialize, GetResultsFolder and
        /// CreateValueConverter throw.
        /// </summary>
        public void Release()
        {
            if (_isReleased)
            {
                return;
            }

            ImagesAccessor = null;

            _inputValuesProvider?.Dispose();
            _inputValuesProvider = null;

            ClearDataStorage();

            _isReleased = true;
        }
    }
}
