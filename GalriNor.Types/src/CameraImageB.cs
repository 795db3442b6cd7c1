/*
 * Pairs an ImageB with a non-negative id and timestamp for data-contract serialization, and
 * forwards reference counting to that image.
 */
namespace GalriNor.Types {
  using System;
  using JetBrains.Annotations;
  using System.Runtime.Serialization;

  [DataContract(Name = "CameraImageB", Namespace = "")]
  public sealed class CameraImageB : IReferenceCountable<CameraImageB>, IDisposable {
    [DataMember(Name = "Id", IsRequired = true)]
    public int Id { get; private set; }

    [DataMember(Name = "TimeStampSec", IsRequired = true)]
    public double TimeStampSec { get; private set; }

    [DataMember(Name = "ImageB", IsRequired = true)]
    public ImageB Image { get; private set; }

    public CameraImageB(int id, double timeStampSec, ImageB image) {
      if (id < 0) {
        throw new ArgumentOutOfRangeException(nameof(id));
      }

      if (timeStampSec < 0.0) {
        throw new ArgumentOutOfRangeException(nameof(timeStampSec));
      }

      this.Id = id;
      this.TimeStampSec = timeStampSec;
      this.Image = image ?? throw new ArgumentNullException(nameof(image));

      // Each CameraImageB takes one reference on the image when it is constructed, and its Dispose
      // releases that reference; Retain adds further ones.
      Retain();
    }

    /// <summary>
    /// Uses the id as the timestamp, so id 7 gives TimeStampSec 7.0.
    /// </summary>
    public CameraImageB(int id, ImageB image) : this(id, id, image) {
    }

    [UsedImplicitly]
    private CameraImageB() {
    }

    public CameraImageB Retain() {
      this.Image.Retain();
      return this;
    }

    public void Dispose() {
      this.Image.Dispose();
    }

    public override string ToString() => $"[{this.Id}@{this.TimeStampSec}] {this.Image}";
  }
}
