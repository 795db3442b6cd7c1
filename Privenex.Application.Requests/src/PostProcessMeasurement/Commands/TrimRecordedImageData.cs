using Privenex.Application.Requests.Common.Requests;

using MediatR;

using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    /// <summary>
    /// Request to trim the recorded image data of the specified offline method.
    /// </summary>
    public class TrimRecordedImageData : IMethodSpecificRequest
    {
        /// <summary>
        /// Instantiates the request instance.
        /// </summary>
        public TrimRecordedImageData(string methodId, bool keepNotComputedRangeAsIs, IProgressDialog progressDialog)
        {
            // Nothing is null-checked; ProgressDialog may be null.
            MethodId = methodId;
            IsKeepNotComputedRangeAsIs = keepNotComputedRangeAsIs;
            ProgressDialog = progressDialog;
        }

        /// <inheritdoc/>
        public string MethodId { get; }

        /// <summary>
        /// Gets a value identifying if the data outside the computation range should be kept as is. Otherwise the data outside the computng range is removed.
        /// </summary>
        public bool IsKeepNotComputedRangeAsIs { get; }

        /// <summary>
        /// The progress dialog.
        /// </summary>
        public IProgressDialog ProgressDialog { get; }
    }
}
