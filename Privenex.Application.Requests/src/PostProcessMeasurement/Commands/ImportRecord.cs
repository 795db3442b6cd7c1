/*
 * Method-specific command for importing images as a record. It carries the method id, a reference
 * record name, the recording frame rate, a 3D flag, a progress dialog and an ImportImageParameters
 * bundle. That bundle groups how the images are found and laid out: a file mask, the folders to
 * scan, whether to move the files, their sort order, and the AOI offsets with an AOI mode.
 */
using Privenex.Application.Requests.Common.Requests;
using GalriNor.Types.Geometry;
using MediatR;
using System.Collections.Generic;
using Utils.Common.Extensions;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ImportRecord : IMethodSpecificRequest
{
    public ImportRecord(string methodId, string referenceRecordName, ImportImageParameters imageParameters, IProgressDialog progress, double recordingFps, bool is3D)
    {
        MethodId = methodId;
        ReferenceRecordName = referenceRecordName;
        ImageParameters = imageParameters;
        Progress = progress;
        RecordingFps = recordingFps;
        Is3D = is3D;
    }

    public string MethodId { get; }

    public string ReferenceRecordName { get; }

    public ImportImageParameters ImageParameters { get; }

    public IProgressDialog Progress { get; }

    public bool Is3D { get; }

    public double RecordingFps { get; }

}

/// <summary>
/// The lists are stored as the passed references, so later changes the caller makes to those lists
/// remain visible here.
/// </summary>
public class ImportImageParameters
{
    public ImportImageParameters(string imageMask, IReadOnlyList<string> imageFolders, bool moveImages, FileSortOrder fileSortOrder, IReadOnlyList<Point2I> aoiOffsets, RecordAoiMode aoiMode)
    {
        ImageMask = imageMask;
        ImageFolders = imageFolders;
        MoveImages = moveImages;
        FileSortOrder = fileSortOrder;
        AoiOffsets = aoiOffsets;
        AoiMode = aoiMode;
    }

    public string ImageMask { get; }

    public bool MoveImages { get; }

    public IReadOnlyList<string> ImageFolders { get; }

    public IReadOnlyList<Point2I> AoiOffsets { get; }

    public RecordAoiMode AoiMode { get; }

    public FileSortOrder FileSortOrder { get; }
}
