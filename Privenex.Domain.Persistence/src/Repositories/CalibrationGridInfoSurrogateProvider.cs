/*
 * Swaps CalibrationGridInfo values for a CalibrationGridInfoSurrogate during data-contract
 * serialization and turns the surrogate back into a CalibrationGridInfo on read; every other type
 * passes through unchanged.
 */
using System;
using System.Runtime.Serialization;

using GalriNor.Calibration.Common.CalibrationSetup;

namespace Privenex.Domain.Persistence.Repositories
{
    internal class CalibrationGridInfoSurrogateProvider : ISerializationSurrogateProvider
    {
        public Type GetSurrogateType(Type type)
        {
            // IsAssignableFrom also matches types derived from CalibrationGridInfo, so they
            // serialize under the surrogate contract too.
            return typeof(CalibrationGridInfo).IsAssignableFrom(type) ? typeof(CalibrationGridInfoSurrogate) : type;
        }

        public object GetObjectToSerialize(object obj, Type targetType)
        {
            return obj is CalibrationGridInfo gridInfo ? new CalibrationGridInfoSurrogate(gridInfo) : obj;
        }

        public object GetDeserializedObject(object obj, Type targetType)
        {
            return obj is CalibrationGridInfoSurrogate gridInfoSurrogate ? gridInfoSurrogate.ToCalibrationGridInfo() : obj;
        }
    }
}
