/*
 * Declares a service that lists the supported video codecs and writes a record to a video file,
 * with cancellation and progress reporting.
 */
using System.Collections.Generic;
using System.Threading;
using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Measurement.Services
{
    public interface IRawVideoWriterService
    {
        IReadOnlyList<string> GetSupportedCodecs();

        void SaveRecordToVideo(string videoFilePath, string workingDirectory, string fourCc, int cameraCount, int fps,
            CancellationToken cancellationToken, IProgressDialog progress);
    }
}
