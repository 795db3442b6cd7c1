/*
 * Reads and writes camera models as XML through CameraModelSurrogate. The entity's name is the
 * file name without its extension.
 */
using System.IO;
using GalriNor.Calibration.Intrinsics;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories.Services;
using GalriNor.Types.Utilities;

namespace Privenex.Domain.Persistence.Repositories.Services
{
    public class CameraModelSerializationService : ICameraModelSerializationService
    {
        public CameraModelEntity FromFile(string filePath)
        {
            // A missing file raises FileNotFoundException with the path, before any read is
            // attempted.
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Requested camera model not found.", filePath);
            }

            var cameraModelData = File.ReadAllText(filePath);
            var cameraModelSurrogate = StringTextSerializer.FromXmlString<CameraModelSurrogate>(cameraModelData);
            var cameraModel = cameraModelSurrogate.ToCameraModel(false, out var argsValid);
            // An invalid result from the conversion is rejected with an exception naming the
            // camera, instead of returning the model.
            if (!argsValid)
            {
                throw new System.InvalidOperationException("FocalLength for `" + cameraModel.CameraId + "` must be valid.");
            }

            // For example, "models/camA.xml" gives the entity name "camA".
            return new CameraModelEntity(Path.GetFileNameWithoutExtension(filePath), cameraModel);
        }

        public void ToFile(CameraModelEntity model, string filePath)
        {
            var cameraModelSurrogate = new CameraModelSurrogate(model.CameraModel);
            var cameraModelDataString = StringTextSerializer.ToXmlString(cameraModelSurrogate);

            // WriteAllText replaces any existing file at the path.
            File.WriteAllText(filePath, cameraModelDataString);
        }
    }
}
