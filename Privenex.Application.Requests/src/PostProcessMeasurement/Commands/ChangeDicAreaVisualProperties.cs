/*
 * MediatR command holding every visual setting of a DIC area probe, from the mapped value type and
 * scale range to the wireframe, contour, color-map and discrete-step options. The constructor is
 * private and every property has a private setter, so instances come only from the nested Builder.
 * Each Set call writes straight into one shared instance and returns the builder, so calls can be
 * chained in any order before Build.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeDicAreaVisualProperties : IRequest
{
    /// <summary>
    /// Nullable because the builder may never call SetProbeId; any property left unset keeps its
    /// type's default, such as zero for DiscreteScaleSteps and false for each flag.
    /// </summary>
    public string? ProbeId { get; private set; }

    public DicMapValueTypeDto MapValueType { get; private set; }

    public MapScaleRangeTypeDto ScaleRangeType { get; private set; }

    public double CustomMinValue { get; private set; }

    public double CustomMaxValue { get; private set; }

    public bool ShowWireframe { get; private set; }

    public bool ShowContours { get; private set; }

    public bool HideColorMap { get; private set; }

    public bool SourceUpdateNeeded { get; private set; }

    public DicAreaColorScaleTypeDto ColorScaleType { get; private set; }

    public int DiscreteScaleSteps { get; private set; }

    /// <summary>
    /// Private, so the nested Builder, which can reach private members of its enclosing class, is
    /// the only way to create an instance.
    /// </summary>
    private ChangeDicAreaVisualProperties() { }

   // --- BUILDER ---

    public class Builder
    {
        /// <summary>
        /// Created once per builder; Build hands out this same object, so a Set call made after
        /// Build still changes the command already returned, and two Build calls return one
        /// instance.
        /// </summary>
        private readonly ChangeDicAreaVisualProperties _instance = new();

        public Builder SetProbeId(string probeId)
        {
            _instance.ProbeId = probeId;
            return this;
        }

        public Builder SetMapValueType(DicMapValueTypeDto mapValueType)
        {
            _instance.MapValueType = mapValueType;
            return this;
        }

        public Builder SetScaleRangeType(MapScaleRangeTypeDto scaleRangeType)
        {
            _instance.ScaleRangeType = scaleRangeType;
            return this;
        }

        public Builder SetCustomMinValue(double customMinValue)
        {
            _instance.CustomMinValue = customMinValue;
            return this;
        }

        public Builder SetCustomMaxValue(double customMaxValue)
        {
            _instance.CustomMaxValue = customMaxValue;
            return this;
        }

        public Builder SetShowWireframe(bool showWireframe)
        {
            _instance.ShowWireframe = showWireframe;
            return this;
        }

        public Builder SetShowContours(bool showContours)
        {
            _instance.ShowContours = showContours;
            return this;
        }

        public Builder SetHideColorMap(bool hideColorMap)
        {
            _instance.HideColorMap = hideColorMap;
            return this;
        }

        public Builder SetSourceUpdateNeeded(bool sourceUpdateNeeded)
        {
            _instance.SourceUpdateNeeded = sourceUpdateNeeded;
            return this;
        }

        public Builder SetColorScaleType(DicAreaColorScaleTypeDto colorScaleType)
        {
            _instance.ColorScaleType = colorScaleType;
            return this;
        }

        public Builder SetDiscreteScaleSteps(int discreteScaleSteps)
        {
            _instance.DiscreteScaleSteps = discreteScaleSteps;
            return this;
        }


        public ChangeDicAreaVisualProperties Build() => _instance;

        
    }
}
