/*
 * Pairs a camera model with a name that serves as its entity Id; PreventSerialization is a
 * settable flag required by the entity interface.
 */
using Privenex.Domain.Common;
using GalriNor.Calibration.Intrinsics;

namespace Privenex.Domain.Calibrations
{
  public class CameraModelEntity : ISerializableEntity
  {
    public CameraModelEntity(string name, CameraModel cameraModel)
    {
      Id = name;
      CameraModel = cameraModel;
    }


    public string Id { get; }

    public bool PreventSerialization { get; set; }

    public CameraModel CameraModel { get; }
  }
}
