/*
 * Holds the settings of one measuring method. The non-generic base makes the method name the
 * entity Id. The generic layer adds the calibration name, the measuring-plane distance with its
 * offset type, and computation and display options. The calibration object is not passed in: it
 * stays null until code in this assembly assigns it through the internal setter, and until then
 * the helpers that read from it return null.
 */
using System;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Graphs;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Vectors;
using Privenex.Domain.Vibrography;
using GalriNor.Calibration.Pose;

namespace Privenex.Domain.Methods
{
    public abstract class MethodConfig<T> : MethodConfig, IMethodConfig
        where T : class, ICalibration
    {
        public ObjectPose IncrementalCoordinateSystem { get; set; } = ObjectPose.Identity;

        protected MethodConfig(string methodName, string calibrationName,
            decimal distanceToMeasuringPlane, PlaneOffsetType planeOffsetType,
            string methodNotes)
            : base(methodName)
        {
            // Only the calibration name is checked here; the base constructor checks the method
            // name, and the notes may be null.
            CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));

            DistanceToMeasuringPlane = distanceToMeasuringPlane;
            PlaneOffsetType = planeOffsetType;

            MethodNotes = methodNotes;

            // Display and graph settings start from their defaults, while ComputationOptions stays
            // null until SetComputationOptions is called.
            VectorOptions = VectorDisplayOptions.CreateWithDefaults();
            VibrographyOptions = VibrographyOptions.CreateWithDefaults();
            AdjustableGraphConfig = new AdjustableGraphConfig();
        }

        public string CalibrationName { get; set; }
        public T Calibration { get; internal set; }
        ICalibration IMethodConfig.Calibration => Calibration;

        public decimal DistanceToMeasuringPlane { get; private set; }
        public PlaneOffsetType PlaneOffsetType { get; private set; }
        public GlobalComputationOptions ComputationOptions { get; private set; }

        public VectorDisplayOptions VectorOptions { get; set; }
        public VibrographyOptions VibrographyOptions { get; set; }
        public AdjustableGraphConfig AdjustableGraphConfig { get; set; }

        public string MethodNotes { get; set; }
        public bool IsResultsSavingActive { get; set; }

        public CalibrationInfoBase GetCalibrationInfo()
        {
            return Calibration?.GetCalibrationInfo();
        }

        public string GetLengthUnitName()
        {
            return Calibration?.GetLengthUnitName();
        }

        public void ChangeDistanceToMeasuringPlane(decimal distanceToMeasuringPlane, PlaneOffsetType preferredPlaneOffsetType)
        {
            DistanceToMeasuringPlane = distanceToMeasuringPlane;

            // The offset type changes only when neither the current nor the preferred type is
            // DistanceToMeasuringPlane, so once that type is set it is kept, and this method can't
            // select it. The distance itself is updated in every case.
            if (PlaneOffsetType != PlaneOffsetType.DistanceToMeasuringPlane
                && preferredPlaneOffsetType != PlaneOffsetType.DistanceToMeasuringPlane)
                PlaneOffsetType = preferredPlaneOffsetType;
        }

        public void SetComputationOptions(GlobalComputationOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // A thread count of 0 keeps the earlier setting: it takes the count from the options
            // already held, or -1 when none were set yet. The passed object itself is changed.
            if (options.ThreadCountToUse == 0)
                options.ThreadCountToUse = ComputationOptions?.ThreadCountToUse ?? -1;

            ComputationOptions = options;
        }
    }

    public abstract class MethodConfig : IEntity
    {
        protected MethodConfig(string methodName)
        {
            // The method name doubles as the entity Id, so it can't be null.
            Id = methodName ?? throw new ArgumentNullException(nameof(methodName));
        }

        public string Id { get; internal set; }
    }
}
