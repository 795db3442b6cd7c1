using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using System;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Provides the implementation of simple application-side converter service for method values.
    /// </summary>
    public class MethodValueConverterService : IMethodValueConverterService
    {
        // ------------------------------------------------------------------------
        // fields

        /// <summary>
        /// The source method instance.
        /// </summary>
        private readonly Method _method;

        // ------------------------------------------------------------------------
        // constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodValueConverterService"/> class.
        /// </summary>
        /// <param name="method">The method instance.</param>
        public MethodValueConverterService(Method method)
        {
            // params
            _method = method;
        }

        // ------------------------------------------------------------------------
        // IMethodValueConverterService implementation

        /// <inheritdoc />
        public double GetWidthCorrectionFactor(decimal sampleDiameter)
        {
            var calibration = _method.MethodConfig.Calibration;
            if (calibration == null) throw new InvalidOperationException("Calibration must be specified.");
            // The sample diameter is halved, so the converter receives a radius; a diameter of 10
            // is passed as 5.
            return MethodValueConverter.GetWidthCorrectionFactor(sampleDiameter * 0.5m, calibration);
        }

        /// <summary>
        /// Converts physical length to camera pixels.
        /// </summary>
        /// <param name="lengthPhysical">The physical length to convert.</param>
        /// <returns>Converted value, in pixels.</returns>
        public int ConvertLengthPhysicalToPx(double lengthPhysical)
        {
            var calibration = _method.MethodConfig.Calibration;
            if (calibration == null) throw new InvalidOperationException("Calibration must be specified.");
            return MethodValueConverter.ConvertLengthPhysicalToPx(calibration, lengthPhysical);
        }
    }
}
