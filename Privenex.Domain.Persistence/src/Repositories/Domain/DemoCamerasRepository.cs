/*
 * Stores demo cameras as XML files with the "democam" extension in a DemoCameras folder, and on
 * load sets each camera's Id to the file name it was loaded from.
 */
namespace Privenex.Domain.Persistence.Repositories.Domain
{
    using Privenex.Domain.Cameras;
    using Privenex.Domain.Common;

    internal class DemoCamerasRepository : XmlFileRepository<DemoCamera>
    {
        private const string DemoCamerasFolderName = "DemoCameras";
        private const string DemoCameraFileExtension = "democam";

        public DemoCamerasRepository(IAppFilePaths appFilePaths)
            : base(appFilePaths.DataFolder, DemoCamerasFolderName, DemoCameraFileExtension, XmlFileSerializer.Default)
        {
        }

        public override DemoCamera Load(string name)
        {
            var dmCam = base.Load(name);
            // The Id is not taken from the file contents. The name the camera was loaded under
            // always wins.
            dmCam.Id = name;
            return dmCam;
        }
    }
}
