/*
 * Pairs an ImageB with a non-negative id and timestamp and forwards reference counting to that
 * image. The constructor calls Retain once, Retain can be called again to add more, and each
 * Dispose forwards to Image.Dispose. Data-contract serialization uses the private parameterless
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace GalriNor.Types.Grid
{
    [DataContract(Name = nameof(CameraImageB), Namespace = "")]
    public sealed class CameraImageB : IReferenceCountable<CameraImageB>, IDisposable
    {
        [DataMember(Name = nameof(Id), IsRequired = true)]
        public int Id { get; private set; }

        [DataMember(Name = nameof(TimeStampSec), IsRequired = true)]
        public double TimeStampSec { get; private set; }

        [DataMember(Name = nameof(ImageB), IsRequired = true)]
        public ImageB Image { get; private set; }

        public CameraImageB(int id, double timeStampSec, [NotNull] ImageB image)
        {
            if (id < 0) {
                throw new ArgumentOutOfRangeException(nameof(id));
            }

            if (timeStampSec < 0) {
                throw new ArgumentOutOfRangeException(nameof(timeStampSec));
            }

            Id = id;
            TimeStampSec = timeStampSec;
            Image = image ?? throw new ArgumentNullException(nameof(image));
            Retain();
        }

        /// <summary>
        /// The timestamp is taken from the id, so id 7 gives TimeStampSec 7.0.
        /// </summary>
        public CameraImageB(int id, [NotNull] ImageB image) : this(id: id, timeStampSec: id, image: image) { }

        /// <summary>
        /// Leaves Image null and makes no Retain call, so construction through here skips the count
        /// taken by the public constructors.
        /// </summary>
        [UsedImplicitly]
        private CameraImageB() { }

        /// <summary>
        /// Returns this so a retain can be chained onto other calls.
        /// </summary>
        public CameraImageB Retain()
        {
            Image.Retain();
            return this;
        }

        public void Dispose() => Image.Dispose();

        public override string ToString() => $"[{Id}@{TimeStampSec}] {Image}";
    }
}
