/*
 * Loads a camera model from an XML file into a CameraModelEntity named after the file, and
 * serializes an entity's camera model back to XML text. Reading checks the file exists, reads it
 * whole, then deserializes it as a SingleCameraModel.
 */
using System.IO;

using GalriNor.Types.Utilities;
using GalriNor.Calibration.Intrinsics;

namespace Privenex.Domain.Calibrations;

public static class CameraModelEntitySerializer
{
    public static CameraModelEntity FromXmlString(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Requested camera model not found.", filePath);
        }

        using (var reader = new StreamReader(filePath))
        {
            string xml = reader.ReadToEnd();
            // The entity name is the bare file name, so "cal/left.xml" gives "left".
            string filename = Path.GetFileNameWithoutExtension(filePath);
            var cameraModel = StringTextSerializer.FromXmlString<SingleCameraModel>(xml);

            return new CameraModelEntity(filename, cameraModel);
        }
    }

    public static string ToXmlString(CameraModelEntity model)
    {
        return StringTextSerializer.ToXmlString(model.CameraModel, typeof(SingleCameraModel));
    }
}
