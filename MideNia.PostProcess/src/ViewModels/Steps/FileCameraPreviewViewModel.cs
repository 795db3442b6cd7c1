/*
 * Preview for a camera whose image comes from a file: the file's name fills both name arguments of
 * the base, its full path the third, and the image is assigned after base construction.
 */
using System.IO;
using System.Windows.Media.Imaging;
using MideNia.Common.Camera.ViewModels;
using GalriNor.Types;
using GalriNor.Types.Geometry;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public class FileCameraPreviewViewModel : CameraPreviewViewModelBase
    {
        public FileCameraPreviewViewModel(FileInfo fileInfo, WriteableBitmap? image, Size2I resolution)
            : base(fileInfo.Name, fileInfo.Name, fileInfo.FullName, resolution)
        {
            Image = image;
        }

        public override string ResolutionInfo => $"{Resolution}px";

        public override bool NonTrackable => false;
    }
}
