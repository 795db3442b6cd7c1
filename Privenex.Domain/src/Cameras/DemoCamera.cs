/*
 * Describes a simulated camera that plays images from a folder. It keeps the folder, file mask,
 * play style and cache size, and stores them through the data contract.
 */
using System;
using System.Runtime.Serialization;
using Privenex.Domain.Common;
using CameraLibrary.Common.Devices;

namespace Privenex.Domain.Cameras
{
    [DataContract(Name = "DemoCamera", Namespace = "")]
    public class DemoCamera : ISerializableEntity, IEntity, IGenericEntity<string>
    {
        /// <summary>
        /// Not a data member, so it is not written with the other fields. Its internal setter lets
        /// code in this assembly set it after loading.
        /// </summary>
        public string Id { get; internal set; }

        [DataMember(Name = "ImageFolder", IsRequired = true)]
        public string ImageFolder { get; private set; }

        [DataMember(Name = "ImageFileMask", IsRequired = true)]
        public string ImageFileMask { get; private set; }

        [DataMember(Name = "PlayStyle", IsRequired = false)]
        public CameraImagesPlayStyle PlayStyle { get; private set; }

        [DataMember(Name = "CachedImageCount", IsRequired = false)]
        public int CachedImageCount { get; private set; }

        public bool PreventSerialization { get; set; }

        /// <summary>
        /// ID, folder and mask must be non-null; play style and cache count are taken as given.
        /// </summary>
        public DemoCamera(string uniqueCameraId, string imageFolder, string imageFileMask, CameraImagesPlayStyle playStyle, int cachedImageCount)
        {
            Id = uniqueCameraId ?? throw new ArgumentNullException(nameof(uniqueCameraId));
            ImageFolder = imageFolder ?? throw new ArgumentNullException(nameof(imageFolder));
            ImageFileMask = imageFileMask ?? throw new ArgumentNullException(nameof(imageFileMask));
            PlayStyle = playStyle;
            CachedImageCount = cachedImageCount;
        }

        public override string ToString()
            => $"[{Id}] ({ImageFileMask}) '{ImageFolder}' {PlayStyle} CachedImageCount={CachedImageCount}";
    }
}
