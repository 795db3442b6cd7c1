/*
 * Checks two round-trips. Settings holding a point and 2D and 3D transforms must pass through XML
 * with the linear-algebra surrogate provider. The zip archiver must write and read a map of entry
 * names to text unchanged, keeping folder paths and leaving the stream open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;
using GalriNor.Types.Utilities;
using Xunit;

namespace GalriNor.Types.Tests;

public class SerializationTests
{
    /// <summary>
    /// An empty namespace keeps the XML element names free of a namespace URI.
    /// </summary>
    [DataContract(Namespace = "")]
    public class Settings
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public Point3D Origin { get; set; }
        [DataMember] public AffineTransform2D Affine { get; set; }
        [DataMember] public PerspectiveTransform2D Perspective { get; set; }
        [DataMember] public RigidTransform3D Pose { get; set; }
    }

    [Fact]
    public void StringTextSerializer_RoundTripsSettingsWithTransforms()
    {
        // The angle brackets in Name check that text is escaped and restored.
        var settings = new Settings
        {
            Name = "cam <1>",
            Origin = new Point3D(1, -2.5, 3),
            Affine = AffineTransform2D.FromCoeffs(1, 2, 3, 4, 5, 6),
            Perspective = PerspectiveTransform2D.Perspective(0.25, 0.5),
            Pose = RigidTransform3D.Translation(1, 2, 3) * RigidTransform3D.RotationDeg(Axis3D.Y, 30),
        };
        // The transforms go through the surrogate provider. "Matrix2x3" in the output shows the
        // affine transform is written in its surrogate form.
        var xml = StringTextSerializer.ToXmlString(settings, surrogateProvider: LinAlgSurrogateProvider.Instance);
        Assert.Contains("Matrix2x3", xml);
        var back = StringTextSerializer.FromXmlString<Settings>(xml, surrogateProvider: LinAlgSurrogateProvider.Instance);
        Assert.Equal(settings.Name, back.Name);
        Assert.Equal(settings.Origin, back.Origin);
        // A tolerance of 0 demands exact doubles after the round-trip.
        Assert.True(back.Affine.AlmostEqual(settings.Affine, 0));
        Assert.True(back.Perspective.AlmostEqual(settings.Perspective, 0));
        Assert.True(back.Pose.AlmostEqual(settings.Pose, 0));
        // Both a null object and a null second argument must be refused.
        Assert.Throws<ArgumentNullException>(() => StringTextSerializer.ToXmlString<Settings>(null));
        Assert.Throws<ArgumentNullException>(() => StringTextSerializer.FromXmlString<Settings>("<Settings/>", null));
    }

    [Fact]
    public void ZipArchiver_KeepsFolderPathsOfEntries()
    {
        var files = new Dictionary<string, string> { ["a/data.xml"] = "1", ["b/data.xml"] = "2" };
        using var stream = new MemoryStream();
        ZipArchiver.Write(files, stream);
        // Writing leaves the position at the end, so it is rewound before reading.
        stream.Position = 0;
        // Both entries are named data.xml, and only their folders keep them distinct.
        Assert.Equal(files, ZipArchiver.Read(stream));
    }

    [Fact]
    public void ZipArchiver_RoundTripsTextFilesAndKeepsStreamOpen()
    {
        // ü checks that non-ASCII text survives the encoding.
        var files = new Dictionary<string, string> { ["a.txt"] = "alpha", ["b.xml"] = "<b>ü</b>" };
        using var stream = new MemoryStream();
        ZipArchiver.Write(files, stream);
        // The stream must still be writable, so Write leaves it open.
        Assert.True(stream.CanWrite);
        stream.Position = 0;
        Assert.Equal(files, ZipArchiver.Read(stream));
        Assert.ThrowsAny<ArgumentException>(() => ZipArchiver.Write(null, stream));
    }
}
