/*
 * Keeps the areas of interest, one rectangle per camera, together with display options: rotation,
 * coordinate system and secondary camera visibility, point mapping and line width. It is
 * serialized through data members, and a post-load hook fills in defaults. CreateWithAois copies
 * the display options onto a new set of AoIs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Cameras
{
    [DataContract(Name = "ImageSetup", Namespace = "")]
    [KnownType(typeof(CameraSetup))]
    public class ImageSetup
    {
        /// <summary>
        /// Stored through the private field. Data-contract loading does not run the constructor, so
        /// the non-empty check there applies only to objects created in code.
        /// </summary>
        [DataMember(Name = "AoIs", IsRequired = true)]
        private readonly Rectangle2I[] _aoIs;
        public IReadOnlyList<Rectangle2I> AoIs => _aoIs;

        [DataMember(Name = "CameraRotation")]
        public CameraRotation ImageRotation { get; set; }

        [DataMember(Name = "IsCoordinateSystemShown")]
        public bool IsCoordinateSystemShown { get; set; }

        [DataMember(Name = "AreOtherPairedCamerasShown")]
        public bool AreSecondaryCamerasShown { get; set; }

        [DataMember(Name = "ArePointsMappedToFirstCamera")]
        public bool ArePointsMappedToFirstCamera { get; set; }

        [DataMember(Name = "LineWidthMultiplier")]
        public int LineWidthMultiplier { get; set; }

        public ImageSetup(IEnumerable<Rectangle2I> aoIs)
        {
            if (aoIs == null)
                throw new ArgumentNullException(nameof(aoIs));
            var aoIArray = aoIs.ToArray();
            if (aoIArray.Length == 0)
                throw new ArgumentException($"At least one AOI must be set, got {aoIArray.Length}", nameof(aoIs));
            _aoIs = aoIArray;
        }

        public int CameraCount => AoIs.Count;

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            OnDeserializedImpl();
        }
        /// <summary>
        /// Derived types can override this. A LineWidthMultiplier that is absent from stored data
        /// loads as 0 and is raised to 1 here.
        /// </summary>
        protected virtual void OnDeserializedImpl()
        {
            if (LineWidthMultiplier == 0)
                LineWidthMultiplier = 1;
        }

        /// <summary>
        /// Always returns a plain ImageSetup. The new AoIs go through the constructor's null and
        /// empty checks.
        /// </summary>
        public ImageSetup CreateWithAois(IReadOnlyList<Rectangle2I> aois)
        {
            return new ImageSetup(aois)
            {
                ImageRotation = ImageRotation,
                IsCoordinateSystemShown = IsCoordinateSystemShown,
                AreSecondaryCamerasShown = AreSecondaryCamerasShown,
                ArePointsMappedToFirstCamera = ArePointsMappedToFirstCamera,
                LineWidthMultiplier = LineWidthMultiplier,
            };
        }
    }
}
