// Stand-in for CameraLibrary, which no registry here serves: writes the image list of one camera of a record (file, frame index, time stamp), one line per image.
using System.Globalization;
using System.IO;
using System.Text;
using CameraLibrary.Common.ImageSource.PlayerRecorder;

namespace CameraLibrary.Common.Utilities
{
    public interface ICameraImageInfoWriter
    {
        void AddCameraImageInfo(string imageFileName, int frameIndex, double timeStampSec, object metadata);

        void SaveAll();
    }

    public interface ICameraImageInfoWriterFactory
    {
        ICameraImageInfoWriter Create(int cameraId, IImagePlayerRecorderSettings settings);
    }

    public class CameraImageInfoWriterFactory : ICameraImageInfoWriterFactory
    {
        public ICameraImageInfoWriter Create(int cameraId, IImagePlayerRecorderSettings settings) =>
            new CameraImageInfoWriter(RecordedImages.ImageList(settings.WorkingDirectoryPath, cameraId));
    }

    /// <summary>Collects "frame&lt;TAB&gt;time&lt;TAB&gt;file" lines for the camera's image list.</summary>
    public class CameraImageInfoWriter : ICameraImageInfoWriter
    {
        private readonly string _filePath;

        public CameraImageInfoWriter(string filePath) => _filePath = filePath;

        private readonly StringBuilder _lines = new StringBuilder();

        public void AddCameraImageInfo(string imageFileName, int frameIndex, double timeStampSec, object metadata) =>
            _lines.Append($"{frameIndex}\t{timeStampSec.ToString(CultureInfo.InvariantCulture)}\t{imageFileName}\n");

        /// <summary>Adds the lines collected since the last save to the image list.</summary>
        public void SaveAll()
        {
            File.AppendAllText(_filePath, _lines.ToString());
            _lines.Clear();
        }
    }
}
